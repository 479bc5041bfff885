using System;
using System.Drawing;

namespace JiJianRiLi
{
    /// <summary>一套配色。CBg 底色、CCard 输入框/卡片、CText 正文、CTextSub 次要文字、
    /// CAccent 选中/按钮、CToday 今天、CWeekend 周末、CDivider 分隔线。</summary>
    internal sealed class Theme
    {
        public string Name;
        public Color CBg, CCard, CText, CTextSub, CAccent, CToday, CWeekend, CDivider;
    }

    /// <summary>内置主题，按名字查找。</summary>
    internal static class ThemeSet
    {
        /// <summary>Colours come in the order of the fields: CBg CCard CText CTextSub CAccent CToday CWeekend CDivider.</summary>
        static Theme Make(string name, params string[] c)
        {
            Color[] k = Array.ConvertAll(c, ColorTranslator.FromHtml);
            return new Theme { Name = name, CBg = k[0], CCard = k[1], CText = k[2], CTextSub = k[3],
                               CAccent = k[4], CToday = k[5], CWeekend = k[6], CDivider = k[7] };
        }

        static readonly Theme[] All =
        {
            Make("简白", "#F7F7F5", "#FFFFFF", "#2B2B2B", "#8A8A8A",
                 "#3B82F6", "#F59E0B", "#E0584F", "#E2E2DE"),
            Make("暗夜", "#1E1F22", "#2B2D31", "#E6E6E6", "#9A9CA0",
                 "#5B8CFF", "#D97706", "#F07167", "#3A3C41"),
            Make("薄荷", "#EEF7F2", "#FFFFFF", "#20352B", "#6E8A7C",
                 "#2E9E6B", "#E08A1E", "#D9534F", "#D3E6DB"),
            Make("墨蓝", "#16213A", "#1F2D4D", "#E3E9F5", "#8E9BB8",
                 "#4FA3FF", "#E0A526", "#FF7B72", "#2C3C60"),
        };

        public static readonly string[] Names = Array.ConvertAll(All, t => t.Name);

        /// <summary>An unknown name gives the first theme, so a stale config still starts.</summary>
        public static Theme Get(string name)
        {
            return Array.Find(All, t => t.Name == name) ?? All[0];
        }
    }
}
