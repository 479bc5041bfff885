/*
 * Starts the application: installs crash logging for unhandled exceptions, requests DPI awareness,
 * then enforces a single running instance with a named mutex before running AppForm. A second
 * launch opens no window; it tries to bring the existing one forward and exits. Trace and LogCrash
 * both append UTF-8 text to Store.CrashFile and swallow their own errors, so logging cannot raise
 * new exceptions.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace JiJianRiLi
{
    internal static class Program
    {
        /// <summary>
        /// Each call appends one line prefixed with a millisecond time of day, e.g. "14:03:07.215
        /// msg".
        /// </summary>
        public static void Trace(string msg)
        {
            try { File.AppendAllText(Store.CrashFile,
                    DateTime.Now.ToString("HH:mm:ss.fff") + " " + msg + Environment.NewLine,
                    Encoding.UTF8); }
            catch (Exception) { }
        }

        private static void LogCrash(string tag, Exception ex)
        {
            try { File.AppendAllText(Store.CrashFile,
                    "==== " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " [" + tag + "] ====" + Environment.NewLine
                    + (ex != null ? ex.ToString() : "null exception") + Environment.NewLine,
                    Encoding.UTF8); }
            catch (Exception) { }
        }

        [STAThread]
        static void Main()
        {
            // Handlers are attached first so that failures during startup are still logged;
            // ThreadException covers exceptions on the UI thread.
            AppDomain.CurrentDomain.UnhandledException +=
                delegate(object s, UnhandledExceptionEventArgs e)
                { LogCrash("AppDomain", e.ExceptionObject as Exception); };
            Application.ThreadException +=
                delegate(object s, System.Threading.ThreadExceptionEventArgs e)
                { LogCrash("Thread", e.Exception); };

            try { Native.SetProcessDPIAware(); } catch (Exception) { }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            bool created;
            // Passing true asks for initial ownership; created comes back false when a mutex of
            // this name already exists, meaning another instance is running.
            using (System.Threading.Mutex mtx =
                new System.Threading.Mutex(true, @"极简日历_单实例_9F2A", out created))
            {
                if (!created)
                {
                    // The earlier instance is located by window title; if none is found, this
                    // launch just exits.
                    IntPtr prev = Native.FindWindowW(null, "极简日历");
                    if (prev != IntPtr.Zero)
                    {
                        Native.ShowWindow(prev, 5);
                        Native.SetForegroundWindow(prev);
                        Native.PostMessageW(prev, 0x8001u,
                            IntPtr.Zero, IntPtr.Zero);
                    }
                    return;
                }
                Application.Run(new AppForm());
                // Keeps the mutex referenced until Run returns, so the single-instance guard lasts
                // the whole session.
                GC.KeepAlive(mtx);
            }
        }
    }
}
