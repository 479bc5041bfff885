/*
 * Provides two small modal pickers that the schedule editor opens to fill its date and time boxes.
 * The date picker keeps a displayed year and month, paints a Monday-first month grid on a
 * double-buffered panel, and maps a mouse click back to the same grid geometry to pick a day or
 * step the month. The time picker fills a list with every five-minute slot of the day and returns
 * the chosen one. Both store the choice in the public Picked field, set DialogResult to OK and
 * close, so the caller must check for OK before reading Picked.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>
    /// 自定义日历选择弹窗 —— 代替日程弹窗里的日期输入框。
    /// 顶部 ◀ ▶ 切换月份，点某天即返回 YYYY-MM-DD；Esc 关闭。
    /// </summary>
    sealed class DatePickerDialog : Form
    {
        /// <summary>
        /// Set by PickAt to the clicked day as yyyy-MM-dd just before the dialog closes with OK;
        /// DrawGrid also compares each cell's date string against it for the accent highlight.
        /// </summary>
        public string Picked;
        readonly AppForm app;
        /// <summary>
        /// Nav keeps pm within 1..12 by carrying into py, so new DateTime(py, pm, 1) stays valid.
        /// </summary>
        int py, pm;                       // 当前显示的年月

        public DatePickerDialog(AppForm app, string current)
        {
            this.app = app;
            Theme t = app.T;
            Text = "选择日期";
            BackColor = t.CBg;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            ClientSize = new Size(252, 250);

            DateTime cur;
            // Empty or unparsable text opens the current month instead of failing.
            if (!DateTime.TryParse(current, out cur)) cur = DateTime.Now;
            py = cur.Year; pm = cur.Month;

            DbPanel grid = new DbPanel { Dock = DockStyle.Fill, BackColor = t.CBg };
            Controls.Add(grid);
            // Painting and hit-testing use the same constants (header height 30, gridTop 54, row
            // pitch 27, cw = (width - 20) / 7), so a layout change must be made in both DrawGrid
            // and PickAt.
            grid.Paint += (a, e) => { DrawGrid(e.Graphics); };
            grid.MouseClick += (a, e) => { PickAt(e.Location); };
            KeyDown += (a, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        void DrawGrid(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Theme t = app.T;
            g.Clear(t.CBg);
            int w = ClientSize.Width - 20;
            TextRenderer.DrawText(g, "◀", app.FDlgUi, new Rectangle(4, 4, 24, 22), t.CTextSub,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(g, py + "年" + pm + "月", app.FDlgHead, new Rectangle(30, 4, w - 60, 22), t.CText,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            TextRenderer.DrawText(g, "▶", app.FDlgUi, new Rectangle(w - 24, 4, 24, 22), t.CTextSub,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            string[] dow = { "一", "二", "三", "四", "五", "六", "日" };
            // With the 252-pixel client width, w = 232 and cw = 33, so seven columns span 231
            // pixels.
            int cw = w / 7, gridTop = 54;
            for (int i = 0; i < 7; i++)
                TextRenderer.DrawText(g, dow[i], app.FDlgSmall, new Rectangle(i * cw, 28, cw, 20),
                    i >= 5 ? t.CWeekend : t.CTextSub, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);

            DateTime first = new DateTime(py, pm, 1);
            // DayOfWeek counts Sunday as 0, so adding 6 mod 7 moves Monday to column 0 and Sunday
            // to column 6; a month starting on Wednesday (3) gets startCol 2.
            int startCol = ((int)first.DayOfWeek + 6) % 7;       // 周一起始列
            int days = DateTime.DaysInMonth(py, pm);
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            for (int day = 1; day <= days; day++)
            {
                // Continuing that example, day 10 gives idx 11, so row 1 and col 4.
                int idx = startCol + day - 1, row = idx / 7, col = idx % 7;
                Rectangle cell = new Rectangle(col * cw + 1, gridTop + row * 27, cw - 2, 25);
                string ds = string.Format("{0:0000}-{1:00}-{2:00}", py, pm, day);
                bool isToday = ds == today, isPicked = ds == Picked;
                if (isPicked || isToday)
                    using (GraphicsPath p = Scroller.RoundRect(cell.X + 2, cell.Y + 1, cell.Right - 2, cell.Bottom - 1, 6))
                    using (SolidBrush bg = new SolidBrush(isPicked ? t.CAccent : t.CToday))
                        g.FillPath(bg, p);
                Color fg = (isPicked || isToday) ? Color.White : t.CText;
                TextRenderer.DrawText(g, day.ToString(), app.FDlgSmall, cell, fg,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
            }
        }

        /// <summary>
        /// d is -1 or +1; stepping back from January (pm 0) wraps to December of the previous year.
        /// Invalidate(true) also repaints the child grid panel that does the drawing.
        /// </summary>
        void Nav(int d)
        {
            pm += d;
            if (pm < 1) { pm = 12; py--; }
            if (pm > 12) { pm = 1; py++; }
            Invalidate(true);
        }

        void PickAt(Point p)
        {
            int w = ClientSize.Width - 20;
            // The top 30 pixels are the header: the left 30 pixels step back a month, the right 30
            // step forward, and the title between them ignores clicks.
            if (p.Y <= 30)
            {
                if (p.X <= 30) Nav(-1);
                else if (p.X >= w - 30) Nav(1);
                return;
            }
            int gridTop = 54;
            if (p.Y < gridTop) return;
            int cw = w / 7;
            // With cw 33, a click at (100, 90) gives row (90 - 54) / 27 = 1 and col 100 / 33 = 3,
            // so idx 10 and day = 11 - startCol.
            int row = (p.Y - gridTop) / 27, col = p.X / cw;
            if (row < 0 || col < 0 || col > 6) return;
            int idx = row * 7 + col;
            DateTime first = new DateTime(py, pm, 1);
            int startCol = ((int)first.DayOfWeek + 6) % 7;
            int day = idx - startCol + 1;
            // Blank cells before day 1 and after the month's last day yield days outside the month
            // and are ignored.
            if (day < 1 || day > DateTime.DaysInMonth(py, pm)) return;
            Picked = string.Format("{0:0000}-{1:00}-{2:00}", py, pm, day);
            DialogResult = DialogResult.OK;
            Close();
        }
    }

    /// <summary>时间选择弹窗 —— 时间行，刻度 5 分钟，点某时间即返回 HH:MM；Esc 关闭。</summary>
    sealed class TimePickerDialog : Form
    {
        /// <summary>
        /// Holds an HH:mm string taken from the list, set only when the user confirms a row.
        /// </summary>
        public string Picked;
        readonly ListBox lb;
        /// <summary>
        /// Indexed in parallel with the list box items, so SelectedIndex can read back the string
        /// directly.
        /// </summary>
        readonly List<string> times = new List<string>();

        public TimePickerDialog(AppForm app, string current)
        {
            Theme t = app.T;
            Text = "选择时间";
            BackColor = t.CBg;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            ClientSize = new Size(92, 310);

            lb = new ListBox
            {
                Dock = DockStyle.Fill, BackColor = t.CCard, ForeColor = t.CText,
                BorderStyle = BorderStyle.FixedSingle, Font = app.FDlgUi, IntegralHeight = false
            };
            // 24 hours times 12 steps gives 288 entries, from 00:00 to 23:55.
            for (int h = 0; h < 24; h++)
                for (int m = 0; m < 60; m += 5)
                    times.Add(string.Format("{0:00}:{1:00}", h, m));
            lb.Items.AddRange(times.ToArray());
            Controls.Add(lb);

            // Only an exact match in HH:mm form on a five-minute step preselects a row; any other
            // text leaves nothing selected.
            int idx = times.IndexOf(current);
            if (idx >= 0) lb.SelectedIndex = idx;

            lb.MouseClick += (a, e) => { Pick(); };
            lb.KeyDown += (a, e) =>
            {
                // Return confirms the highlighted row, so keyboard users can arrow through the
                // list and pick without the mouse.
                if (e.KeyCode == Keys.Return) Pick();
                else if (e.KeyCode == Keys.Escape) Close();
            };
            KeyDown += (a, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        void Pick()
        {
            // A click on empty list space with nothing selected does nothing and keeps the dialog
            // open.
            if (lb.SelectedIndex < 0) return;
            Picked = times[lb.SelectedIndex];
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
