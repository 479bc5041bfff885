using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Web.Script.Serialization;

namespace JiJianRiLi
{
    /// <summary>一条日程。Date 为 yyyy-MM-dd，Time 为 HH:mm；Reminded 表示已提醒过。</summary>
    internal sealed class Schedule
    {
        public string Id { get; set; }
        public string Title { get; set; }
        public string Date { get; set; }
        public string Time { get; set; }
        public string Category { get; set; }
        public int AdvanceMinutes { get; set; }
        public string Note { get; set; }
        public bool Reminded { get; set; }

        /// <summary>
        /// Due once its date and time less AdvanceMinutes is reached and it has not reminded yet.
        /// An entry whose date or time does not parse is never due.
        /// </summary>
        public bool IsDue(DateTime now)
        {
            DateTime at;
            if (Reminded || !DateTime.TryParseExact(Date + " " + Time, "yyyy-MM-dd HH:mm",
                    System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out at))
                return false;
            return now >= at.AddMinutes(-AdvanceMinutes);
        }
    }

    /// <summary>日程分类。</summary>
    internal static class Cats
    {
        public static readonly string[] List = { "工作", "生活", "学习", "其他" };
    }

    /// <summary>设置：主题、透明度、PushPlus token 与推送地址。</summary>
    internal sealed class Config
    {
        public string Theme { get; set; } = ThemeSet.Names[0];
        public double Opacity { get; set; } = 1.0;
        public string PushplusToken { get; set; } = "";
        public string PushplusUrl { get; set; } = "http://www.pushplus.plus/send";
    }

    /// <summary>保存到数据文件的全部内容。便签即其文字。</summary>
    internal sealed class AppData
    {
        public Config Config { get; set; } = new Config();
        public List<Schedule> Schedules { get; set; } = new List<Schedule>();
        public List<string> Memos { get; set; } = new List<string>();
    }

    /// <summary>本地存储：程序目录下的 data.json，崩溃日志 crash.log 在其旁边。</summary>
    internal static class Store
    {
        /// <summary>The folder of both files; the program's own folder unless a test points it elsewhere.</summary>
        public static string Dir = AppDomain.CurrentDomain.BaseDirectory;
        public static string DataFile { get { return Path.Combine(Dir, "data.json"); } }
        public static string CrashFile { get { return Path.Combine(Dir, "crash.log"); } }

        /// <summary>A missing or unreadable file gives empty data; the failure is logged.</summary>
        public static AppData Load()
        {
            try
            {
                if (File.Exists(DataFile))
                    return new JavaScriptSerializer().Deserialize<AppData>(File.ReadAllText(DataFile, Encoding.UTF8)) ?? new AppData();
            }
            catch (Exception ex) { Program.Trace("load failed: " + ex.Message); }
            return new AppData();
        }

        public static void Save(AppData data)
        {
            File.WriteAllText(DataFile, new JavaScriptSerializer().Serialize(data), Encoding.UTF8);
        }
    }
}
