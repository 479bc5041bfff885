/*
 * Declares the user32 functions used for single-instance wake-up and DPI setup, plus two
 * double-buffered panel types. AppForm builds its calendar, section bars and list cards from
 * DbPanel.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>user32 调用（单实例唤起、DPI）。仅 Windows 有效；Mono 下调用会抛出，由调用方吞掉。</summary>
    internal static class Native
    {
        [DllImport("user32.dll")]
        public static extern bool SetProcessDPIAware();

        /// <summary>
        /// The W entry point with CharSet.Unicode passes the caption as UTF-16. AppForm's caption
        /// is Chinese, so a lookup by window name needs wide characters.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowW(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool PostMessageW(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);
    }

    /// <summary>双缓冲面板，绘制时不闪烁。</summary>
    internal class DbPanel : Panel
    {
        /// <summary>
        /// ResizeRedraw repaints the whole panel on resize. The cards and bars measure their
        /// drawing from Width as they paint.
        /// </summary>
        public DbPanel() { DoubleBuffered = true; ResizeRedraw = true; }
    }

    /// <summary>双缓冲流式布局面板（滚动器的内容）。</summary>
    internal class DbFlow : FlowLayoutPanel
    {
        public DbFlow() { DoubleBuffered = true; }
    }
}
