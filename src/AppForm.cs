using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>
    /// 主窗口：月历（◀ ▶ 今 切换月份，点日期选中）、选中日的日程、便签；⚙ 设置，ⓘ 关于；
    /// Ctrl+滚轮 缩放界面；定时检查日程提醒。
    /// </summary>
    sealed class AppForm : Form
    {
        public Theme T { get; private set; }
        public string ThemeName { get; private set; }
        public double UiOpacity { get; private set; }
        public AppData Data { get; private set; }
        /// <summary>选中的日期，yyyy-MM-dd。</summary>
        public string SelectedDate { get; private set; }

        // The dialogs' fonts stay fixed; zoom changes only the main window's FUi, FSmall and FHead.
        public readonly Font FDlgUi = new Font("Microsoft YaHei UI", 9f);
        public readonly Font FDlgTitle = new Font("Microsoft YaHei UI", 14f, FontStyle.Bold);
        public readonly Font FDlgSmall = new Font("Microsoft YaHei UI", 8f);
        public readonly Font FDlgHead = new Font("Microsoft YaHei UI", 10.5f, FontStyle.Bold);
        public readonly Font FDlgEmoji = new Font("Segoe UI Emoji", 11f);
        public Font FUi, FSmall, FHead;

        public float Zoom { get; private set; } = 1f;
        public const float ZoomMin = 0.8f, ZoomMax = 1.5f;

        // Layout at zoom 1, in pixels: calendar header, weekday row, grid row, section bar, memo part, entry row.
        const int HeadH = 36, DowH = 22, RowH = 32, BarH = 30, MemoH = 180, ItemH = 34;
        const TextFormatFlags Center = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
        const TextFormatFlags LeftText = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
        static readonly string[] HeadGlyphs = { "◀", "▶", "今", "⚙", "ⓘ" };

        int vy, vm;                 // 显示的年月
        int editMemo = -1;          // 正在编辑的便签；等于 Memos.Count 表示新便签
        TextBox memoBox;
        readonly DbPanel cal, schedHead, memoHead;
        readonly Panel memoPart;
        readonly Scroller schedList, memoList;
        readonly System.Windows.Forms.Timer remindTimer = new System.Windows.Forms.Timer { Interval = 10000 };

        public AppForm()
        {
            Data = Store.Load();
            T = ThemeSet.Get(Data.Config.Theme);
            ThemeName = T.Name;
            SetOpacityLive(Data.Config.Opacity);
            DateTime now = DateTime.Now;
            vy = now.Year; vm = now.Month;
            SelectedDate = now.ToString("yyyy-MM-dd");
            MakeFonts();

            // Program.Main finds a running instance by this exact caption.
            Text = "极简日历";
            BackColor = T.CBg;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(300, 640);

            // Docking runs from the last added control: the calendar takes the top, the memos the
            // bottom, and the schedule list fills what is left.
            Panel schedPart = new Panel { Dock = DockStyle.Fill };
            schedList = new Scroller(schedPart, T);
            schedHead = Bar(schedPart, () => "日程 · " + SelectedDate, () => AddSchedule(null));
            memoPart = new Panel { Dock = DockStyle.Bottom };
            memoList = new Scroller(memoPart, T);
            memoHead = Bar(memoPart, () => "便签", AddMemo);
            cal = new DbPanel { Dock = DockStyle.Top, BackColor = T.CBg };
            Controls.Add(schedPart); Controls.Add(memoPart); Controls.Add(cal);

            cal.Paint += (a, e) => PaintCal(e.Graphics);
            cal.MouseClick += (a, e) => CalClick(e.Location);
            // A double-click on a day opens a new entry for it; elsewhere it counts as a second click.
            cal.MouseDoubleClick += (a, e) =>
            {
                string d = DayAt(e.Location);
                if (d != null) AddSchedule(d); else CalClick(e.Location);
            };
            schedList.Host.Resize += (a, e) => FitRows(schedList);
            memoList.Host.Resize += (a, e) => FitRows(memoList);
            LayoutParts();
            // Scroller counts only visible rows, so the lists are filled once the window shows.
            Shown += (a, e) => { RefreshSchedules(); RefreshMemos(); };

            remindTimer.Tick += (a, e) => CheckReminders();
            remindTimer.Start();
            Disposed += (a, e) => remindTimer.Dispose();
        }

        /// <summary>Hours without a leading zero are accepted: "9:05" and "09:05" both parse.</summary>
        public static bool TryParseHm(string s, out DateTime t)
        {
            return DateTime.TryParseExact(s, "H:mm", CultureInfo.InvariantCulture, DateTimeStyles.None, out t);
        }

        public void SetThemeLive(string name)
        {
            T = ThemeSet.Get(name);
            ThemeName = T.Name;
            BackColor = T.CBg;
            // A new BackColor repaints each part, which reads T as it paints.
            foreach (Control c in new Control[] { cal, schedHead, memoHead }) c.BackColor = T.CBg;
            schedList.ApplyTheme(T);
            memoList.ApplyTheme(T);
            RefreshSchedules();
            RefreshMemos();
        }

        public void SetOpacityLive(double v)
        {
            UiOpacity = v;
            Opacity = v;
        }

        /// <summary>第二个实例发来 0x8001（见 Program.Main）：显示、还原并激活本窗口。</summary>
        protected override void WndProc(ref Message m)
        {
            if (m.Msg == 0x8001)
            {
                Show();
                if (WindowState == FormWindowState.Minimized) WindowState = FormWindowState.Normal;
                Activate();
            }
            base.WndProc(ref m);
        }

        int S(int px) { return (int)Math.Round(px * Zoom); }

        void MakeFonts()
        {
            FUi = new Font("Microsoft YaHei UI", 9.5f * Zoom);
            FSmall = new Font("Microsoft YaHei UI", 8.5f * Zoom);
            FHead = new Font("Microsoft YaHei UI", 11f * Zoom, FontStyle.Bold);
        }

        void LayoutParts()
        {
            cal.Height = S(HeadH + DowH + 6 * RowH);
            schedHead.Height = memoHead.Height = S(BarH);
            memoPart.Height = S(MemoH);
        }

        /// <summary>
        /// One Ctrl+wheel step: 0.1 larger or smaller, held within ZoomMin..ZoomMax. The window
        /// grows or shrinks with it so the grid keeps its room.
        /// </summary>
        internal void ZoomStep(int dir)
        {
            float z = Math.Max(ZoomMin, Math.Min(ZoomMax, (float)Math.Round(Zoom + dir * 0.1f, 1)));
            if (z == Zoom) return;
            float k = z / Zoom;
            Zoom = z;
            MakeFonts();
            ClientSize = new Size((int)Math.Round(ClientSize.Width * k), (int)Math.Round(ClientSize.Height * k));
            LayoutParts();
            memoHead.Invalidate();
            RefreshSchedules();
            RefreshMemos();
        }

        /// <summary>
        /// The wheel scrolls the list under the pointer, 3 lines a notch; with Ctrl held it zooms.
        /// It is handled on the form: Mono sends it to the focused form, and Windows passes a
        /// wheel that a child leaves unhandled up to its parent.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            // Zoom rebuilds the rows, so it runs after the event that may come from one of them.
            if ((ModifierKeys & Keys.Control) != 0) { BeginInvoke((Action)(() => ZoomStep(e.Delta > 0 ? 1 : -1))); return; }
            foreach (Scroller sc in new[] { schedList, memoList })
                if (sc.Host.ClientRectangle.Contains(sc.Host.PointToClient(MousePosition))) sc.ScrollLines(-e.Delta / 40);
        }

        // ---------- 月历 ----------

        /// <summary>Header buttons in HeadGlyphs order: ◀ ▶ on the left beside the month, 今 ⚙ ⓘ on the right.</summary>
        internal Rectangle HeadRect(int i)
        {
            int b = S(30), h = S(HeadH);
            if (i == 0) return new Rectangle(S(4), 0, b, h);
            if (i == 1) return new Rectangle(S(4) + b + S(96), 0, b, h);
            return new Rectangle(cal.ClientSize.Width - S(4) - (HeadGlyphs.Length - i) * b, 0, b, h);
        }

        /// <summary>The cell of a day of the shown month, Monday first; painting and clicks both use it.</summary>
        internal Rectangle DayRect(int day)
        {
            int startCol = ((int)new DateTime(vy, vm, 1).DayOfWeek + 6) % 7;
            int idx = startCol + day - 1, cw = cal.ClientSize.Width / 7;
            return new Rectangle(idx % 7 * cw, S(HeadH + DowH) + idx / 7 * S(RowH), cw, S(RowH));
        }

        string DayStr(int day) { return string.Format("{0:0000}-{1:00}-{2:00}", vy, vm, day); }

        string DayAt(Point p)
        {
            for (int day = 1; day <= DateTime.DaysInMonth(vy, vm); day++)
                if (DayRect(day).Contains(p)) return DayStr(day);
            return null;
        }

        void PaintCal(Graphics g)
        {
            g.SmoothingMode = SmoothingMode.AntiAlias;
            g.Clear(T.CBg);
            for (int i = 0; i < HeadGlyphs.Length; i++)
                TextRenderer.DrawText(g, HeadGlyphs[i], FHead, HeadRect(i), i < 2 ? T.CTextSub : T.CText, Center);
            Rectangle r0 = HeadRect(0);
            TextRenderer.DrawText(g, vy + "年" + vm + "月", FHead, new Rectangle(r0.Right, 0, S(96), r0.Height), T.CText, Center);

            string[] dow = { "一", "二", "三", "四", "五", "六", "日" };
            int cw = cal.ClientSize.Width / 7;
            for (int i = 0; i < 7; i++)
                TextRenderer.DrawText(g, dow[i], FSmall, new Rectangle(i * cw, S(HeadH), cw, S(DowH)),
                    i >= 5 ? T.CWeekend : T.CTextSub, Center);

            HashSet<string> busy = new HashSet<string>(Data.Schedules.ConvertAll(s => s.Date));
            string today = DateTime.Now.ToString("yyyy-MM-dd");
            for (int day = 1; day <= DateTime.DaysInMonth(vy, vm); day++)
            {
                Rectangle cell = DayRect(day);
                string ds = DayStr(day);
                // Saturday (6) and Sunday (0) are the days whose DayOfWeek divides by 6.
                bool isSel = ds == SelectedDate, isToday = ds == today, weekend = (int)new DateTime(vy, vm, day).DayOfWeek % 6 == 0;
                if (isSel || isToday)
                    using (GraphicsPath p = Scroller.RoundRect(cell.X + 3, cell.Y + 2, cell.Right - 3, cell.Bottom - 2, S(6)))
                    using (SolidBrush bg = new SolidBrush(isSel ? T.CAccent : T.CToday))
                        g.FillPath(bg, p);
                Color fg = (isSel || isToday) ? Color.White : weekend ? T.CWeekend : T.CText;
                TextRenderer.DrawText(g, day.ToString(), FUi, cell, fg, Center);
                // A dot under the number marks a day that holds entries.
                if (busy.Contains(ds))
                    using (SolidBrush dot = new SolidBrush((isSel || isToday) ? Color.White : T.CAccent))
                        g.FillEllipse(dot, cell.X + cell.Width / 2 - S(2), cell.Bottom - S(8), S(4), S(4));
            }
        }

        internal void CalClick(Point p)
        {
            for (int i = 0; i < HeadGlyphs.Length; i++)
                if (HeadRect(i).Contains(p))
                {
                    if (i < 2) Nav(i == 0 ? -1 : 1);
                    else if (i == 2) ShowDay(DateTime.Now.ToString("yyyy-MM-dd"));
                    else if (i == 3) using (SettingsDialog d = new SettingsDialog(this)) d.ShowDialog(this);
                    else using (AboutDialog d = new AboutDialog(this)) d.ShowDialog(this);
                    return;
                }
            string day = DayAt(p);
            if (day != null) { SelectedDate = day; RefreshSchedules(); }
        }

        /// <summary>Month stepping wraps the year, as in the date picker.</summary>
        void Nav(int d)
        {
            vm += d;
            if (vm < 1) { vm = 12; vy--; }
            if (vm > 12) { vm = 1; vy++; }
            cal.Invalidate();
        }

        /// <summary>Selects a yyyy-MM-dd day and shows its month.</summary>
        void ShowDay(string date)
        {
            DateTime d = DateTime.ParseExact(date, "yyyy-MM-dd", CultureInfo.InvariantCulture);
            vy = d.Year; vm = d.Month;
            SelectedDate = date;
            RefreshSchedules();
        }

        // ---------- 列表（日程、便签） ----------

        /// <summary>A section bar: its caption on the left and ＋ on the right.</summary>
        DbPanel Bar(Control parent, Func<string> caption, Action plus)
        {
            DbPanel bar = new DbPanel { Dock = DockStyle.Top, BackColor = T.CBg };
            Func<Rectangle> plusRect = () => new Rectangle(bar.Width - S(34), 0, S(30), bar.Height);
            bar.Paint += (a, e) =>
            {
                using (Pen p = new Pen(T.CDivider)) e.Graphics.DrawLine(p, S(8), 0, bar.Width - S(8), 0);
                TextRenderer.DrawText(e.Graphics, caption(), FHead, new Rectangle(S(8), 0, bar.Width - S(48), bar.Height), T.CText, LeftText);
                TextRenderer.DrawText(e.Graphics, "＋", FHead, plusRect(), T.CAccent, Center);
            };
            bar.MouseClick += (a, e) => { if (plusRect().Contains(e.Location)) BeginInvoke(plus); };
            parent.Controls.Add(bar);
            return bar;
        }

        /// <summary>A rounded card row of the list; the rows are rebuilt whenever the list changes.</summary>
        DbPanel Card(int height, Action<Graphics, DbPanel> paint)
        {
            DbPanel row = new DbPanel { Height = height, BackColor = T.CBg, Margin = new Padding(S(6), S(2), 0, S(2)) };
            row.Paint += (a, e) =>
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                using (GraphicsPath p = Scroller.RoundRect(0, 0, row.Width - 1, row.Height - 1, S(6)))
                using (SolidBrush b = new SolidBrush(T.CCard))
                    e.Graphics.FillPath(b, p);
                paint(e.Graphics, row);
            };
            return row;
        }

        /// <summary>Puts new rows into a list; the old ones are disposed.</summary>
        void Fill(Scroller sc, List<Control> rows)
        {
            // A focused row that goes leaves focus nowhere, and under Mono the wheel follows focus.
            bool hadFocus = sc.Content.ContainsFocus;
            sc.Content.SuspendLayout();
            while (sc.Content.Controls.Count > 0) sc.Content.Controls[0].Dispose();
            if (hadFocus) Focus();
            sc.Content.Controls.AddRange(rows.ToArray());
            sc.Content.ResumeLayout();
            FitRows(sc);
        }

        /// <summary>Rows span the list's width; the scroller then recomputes its range.</summary>
        void FitRows(Scroller sc)
        {
            sc.Update();
            foreach (Control c in sc.Content.Controls) c.Width = sc.Content.Width - S(12);
            sc.Update();
        }

        void RefreshSchedules()
        {
            cal.Invalidate();
            schedHead.Invalidate();
            List<Schedule> day = Data.Schedules.FindAll(s => s.Date == SelectedDate);
            day.Sort((a, b) => string.CompareOrdinal(a.Time, b.Time));
            Fill(schedList, day.ConvertAll(s => ScheduleRow(s)));
        }

        /// <summary>时间 · 标题 · 分类 · ×。点 × 删除，点其他处编辑。</summary>
        Control ScheduleRow(Schedule s)
        {
            Func<DbPanel, Rectangle> xRect = r => new Rectangle(r.Width - S(30), 0, S(30), r.Height);
            DbPanel row = Card(S(ItemH), (g, r) =>
            {
                TextRenderer.DrawText(g, s.Time, FUi, new Rectangle(S(8), 0, S(50), r.Height), T.CAccent, LeftText);
                TextRenderer.DrawText(g, s.Title, FUi, new Rectangle(S(60), 0, r.Width - S(136), r.Height), T.CText, LeftText);
                TextRenderer.DrawText(g, s.Category, FSmall, new Rectangle(r.Width - S(76), 0, S(46), r.Height), T.CTextSub, Center);
                TextRenderer.DrawText(g, "×", FHead, xRect(r), T.CTextSub, Center);
            });
            row.Cursor = Cursors.Hand;
            // Both paths rebuild the list, so they run after the click that came from this row.
            row.MouseClick += (a, e) =>
            {
                if (xRect(row).Contains(e.Location)) BeginInvoke((Action)(() => DeleteSchedule(s)));
                else BeginInvoke((Action)(() => EditSchedule(s)));
            };
            return row;
        }

        internal void AddSchedule(string prefillDate)
        {
            using (ScheduleDialog dlg = new ScheduleDialog(this, null, prefillDate, null))
                if (dlg.ShowDialog(this) == DialogResult.OK) Saved(Data.Schedules[Data.Schedules.Count - 1]);
        }

        internal void EditSchedule(Schedule s)
        {
            using (ScheduleDialog dlg = new ScheduleDialog(this, s, null, null))
                if (dlg.ShowDialog(this) == DialogResult.OK) Saved(s);
        }

        /// <summary>Saves the data and shows the day of the entry just saved.</summary>
        void Saved(Schedule s)
        {
            Store.Save(Data);
            ShowDay(s.Date);
        }

        internal void DeleteSchedule(Schedule s)
        {
            Data.Schedules.Remove(s);
            Store.Save(Data);
            RefreshSchedules();
        }

        void RefreshMemos()
        {
            // Text typed in an open editor survives a rebuild (theme or zoom change).
            string pending = memoBox != null ? memoBox.Text : null;
            memoBox = null;
            List<Control> rows = new List<Control>();
            for (int i = 0; i <= Data.Memos.Count; i++)
                if (i == editMemo) rows.Add(MemoEditor(pending ?? (i < Data.Memos.Count ? Data.Memos[i] : "")));
                else if (i < Data.Memos.Count) rows.Add(MemoRow(i));
            Fill(memoList, rows);
        }

        /// <summary>A memo card as tall as its wrapped text; a double-click edits it in place.</summary>
        Control MemoRow(int i)
        {
            string text = Data.Memos[i];
            TextFormatFlags wrap = TextFormatFlags.WordBreak | TextFormatFlags.Left | TextFormatFlags.Top;
            DbPanel row = Card(S(28), (g, r) =>
                TextRenderer.DrawText(g, text, FUi, new Rectangle(S(8), S(5), r.Width - S(16), r.Height - S(5)), T.CText, wrap));
            row.Resize += (a, e) =>
            {
                Size need = TextRenderer.MeasureText(text, FUi, new Size(Math.Max(1, row.Width - S(16)), 0), wrap);
                row.Height = Math.Max(S(28), need.Height + S(10));
            };
            row.MouseDoubleClick += (a, e) => BeginInvoke((Action)(() => EditMemo(i)));
            return row;
        }

        Control MemoEditor(string text)
        {
            DbPanel row = new DbPanel { Height = S(66), BackColor = T.CBg, Margin = new Padding(S(6), S(2), 0, S(2)) };
            memoBox = new TextBox
            {
                Multiline = true, AcceptsReturn = true, WordWrap = true, Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.FixedSingle, Font = FUi, BackColor = T.CCard, ForeColor = T.CText, Text = text
            };
            Label ok = new Label
            {
                Text = "✓", Font = FHead, ForeColor = T.CAccent, BackColor = T.CBg, Dock = DockStyle.Right,
                Width = S(30), TextAlign = ContentAlignment.MiddleCenter, Cursor = Cursors.Hand
            };
            ok.Click += (a, e) => BeginInvoke((Action)SaveMemo);
            row.Controls.Add(memoBox);
            row.Controls.Add(ok);
            return row;
        }

        /// <summary>＋：a new memo is an editor past the last one, scrolled into view.</summary>
        internal void AddMemo()
        {
            EditMemo(Data.Memos.Count);
            memoList.ScrollLines(1000);
        }

        void EditMemo(int i)
        {
            memoBox = null;
            editMemo = i;
            RefreshMemos();
            memoBox.Focus();
        }

        /// <summary>✓：存入便签并保存数据。存空文字即删去该便签。</summary>
        internal void SaveMemo()
        {
            string text = memoBox.Text.Trim();
            if (editMemo >= Data.Memos.Count) { if (text.Length > 0) Data.Memos.Add(text); }
            else if (text.Length > 0) Data.Memos[editMemo] = text;
            else Data.Memos.RemoveAt(editMemo);
            editMemo = -1;
            memoBox = null;
            Store.Save(Data);
            RefreshMemos();
        }

        // ---------- 提醒 ----------

        /// <summary>
        /// Every due entry is marked Reminded and saved before its pop-up shows, so it reminds
        /// once. The push runs off the UI thread, and the pop-up after the tick returns: a tick
        /// that waited on an open pop-up would hold back later reminders (Mono's timer does not
        /// tick again while its handler runs).
        /// </summary>
        void CheckReminders()
        {
            DateTime now = DateTime.Now;
            List<Schedule> due = Data.Schedules.FindAll(s => s.IsDue(now));
            if (due.Count == 0) return;
            foreach (Schedule s in due) s.Reminded = true;
            Store.Save(Data);
            string token = Data.Config.PushplusToken, url = Data.Config.PushplusUrl;
            foreach (Schedule s in due)
            {
                string msg = s.Date + " " + s.Time + "  " + s.Title + (string.IsNullOrEmpty(s.Note) ? "" : "\n" + s.Note);
                if (!string.IsNullOrEmpty(token))
                    ThreadPool.QueueUserWorkItem(_ => PushPlus.Send(url, token, "日程提醒：" + s.Title, msg));
                BeginInvoke((Action)(() => MessageBox.Show(this, msg, "日程提醒")));
            }
        }
    }
}
