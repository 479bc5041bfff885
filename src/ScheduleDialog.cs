/*
 * Builds the add/edit form for one schedule entry and validates the input before writing it. The
 * constructor picks default date and time, lays out label and input rows with local helpers that
 * advance a shared row counter, and hangs date and time picker icons beside their boxes. Saving
 * trims and checks title, date, time and the future-time rule, then either updates the passed
 * Schedule in place or appends a new one to app.Data.Schedules. The dialog returns OK only after a
 * successful save; it does not write anything to disk itself.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>添加 / 编辑一条日程。sched == null 表示新建。顶部 ✕ 或 Esc 关闭。</summary>
    sealed class ScheduleDialog : Form
    {
        readonly AppForm app;
        /// <summary>
        /// Null means a new entry; otherwise this object is edited in place when the user saves.
        /// </summary>
        readonly Schedule sched;
        TextBox eTitle, eDate, eTime, eNote;
        ComboBox cCat, cAdv;

        public ScheduleDialog(AppForm app, Schedule sched, string prefillDate, string prefillTime)
        {
            this.app = app; this.sched = sched;
            Theme t = app.T;
            Text = sched != null ? "编辑日程" : "新建日程";
            BackColor = t.CBg;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            Font = app.FDlgUi;
            ClientSize = new Size(348, 380);

            string date, time;
            if (sched != null) { date = sched.Date; time = sched.Time; }
            else
            {
                // The default for a new entry is ten minutes from now, so at 23:55 it rolls to
                // 00:05 on the next day.
                DateTime now = DateTime.Now, def = now.AddMinutes(10);
                string today = now.ToString("yyyy-MM-dd");
                if (prefillDate != null)
                {   // 日历格子点 / 弹窗快速添加 预填的日期
                    date = prefillDate;
                    time = prefillTime ?? "09:00";
                }
                else if (string.CompareOrdinal(app.SelectedDate, today) > 0)
                {   // 查看未来日期的日程时点 + 添加 -> 默认该选中日期，而非 今天+10分钟
                    date = app.SelectedDate; time = "09:00";
                }
                else
                {
                    date = def.ToString("yyyy-MM-dd");
                    time = def.ToString("HH:mm");
                }
            }

            Panel body = new Panel { Dock = DockStyle.Fill, BackColor = t.CBg, Padding = new Padding(16, 12, 16, 12) };
            Controls.Add(body);

            // rowi is the current layout row, 32 pixels tall; Txt and Cb advance it, Lab does not,
            // so each Lab call must come just before its input.
            int rowi = 0, labelW = 66;
            Label Lab(string text)
            {
                Label l = new Label
                {
                    Text = text, Font = app.FDlgUi, ForeColor = t.CTextSub, BackColor = t.CBg,
                    TextAlign = ContentAlignment.MiddleRight, Location = new Point(0, rowi * 32 + 5), Size = new Size(labelW, 20)
                };
                body.Controls.Add(l);
                return l;
            }
            TextBox Txt(string init, int w)
            {
                TextBox tb = new TextBox
                {
                    Font = app.FDlgUi, BackColor = t.CCard, ForeColor = t.CText,
                    BorderStyle = BorderStyle.FixedSingle, Text = init ?? "",
                    Location = new Point(labelW + 10, rowi * 32 + 3), Width = w
                };
                body.Controls.Add(tb);
                rowi++;
                return tb;
            }
            ComboBox Cb(string[] vals, string init)
            {
                ComboBox cb = new ComboBox
                {
                    Font = app.FDlgUi, DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat,
                    BackColor = t.CCard, ForeColor = t.CText, Location = new Point(labelW + 10, rowi * 32 + 3), Width = 120
                };
                cb.Items.AddRange(vals);
                cb.SelectedItem = init;
                body.Controls.Add(cb);
                rowi++;
                return cb;
            }
            // 日期/时间行右侧的日历/时钟小图标，跟随输入框定位
            Label PickIcon(string glyph, TextBox target)
            {
                Label icon = new Label
                {
                    Text = glyph, Font = app.FDlgEmoji, ForeColor = t.CTextSub,
                    BackColor = t.CBg, AutoSize = true, Cursor = Cursors.Hand
                };
                icon.MouseEnter += (a, b) => { icon.ForeColor = t.CAccent; };
                icon.MouseLeave += (a, b) => { icon.ForeColor = t.CTextSub; };
                body.Controls.Add(icon);
                EventHandler place = (a, b) => { icon.Location = new Point(target.Right + 8, target.Top - 1); };
                target.LocationChanged += place; target.SizeChanged += place; place(null, null);
                return icon;
            }

            Lab("标题"); eTitle = Txt(sched != null ? sched.Title : "", 220);
            Lab("日期");
            eDate = Txt(date, 150);
            Lab("时间");
            eTime = Txt(time, 90);
            // If the stored category is not among the items, nothing is selected and saving writes
            // an empty category.
            Lab("分类"); cCat = Cb(Cats.List, sched != null ? sched.Category : "工作");
            Lab("提前提醒");
            cAdv = Cb(new[] { "0", "5", "10", "15", "30", "60", "120" }, sched != null ? sched.AdvanceMinutes.ToString() : "5");
            Lab("备注");
            eNote = new TextBox
            {
                Multiline = true, AcceptsReturn = true, WordWrap = true,
                BorderStyle = BorderStyle.FixedSingle, Font = app.FDlgUi,
                BackColor = t.CCard, ForeColor = t.CText,
                Location = new Point(labelW + 10, rowi * 32 + 3), Size = new Size(240, 66)
            };
            if (sched != null && !string.IsNullOrEmpty(sched.Note)) eNote.Text = sched.Note;
            body.Controls.Add(eNote);
            // The multiline note box spans three 32-pixel rows, so rowi ends at 8 and the buttons
            // go below it.
            rowi += 3;

            Label iconDate = PickIcon("📅", eDate);
            Label iconTime = PickIcon("🕐", eTime);
            // The picker starts from the current box text and overwrites it only when the picker
            // closes with OK.
            iconDate.Click += (a, b) =>
            {
                using (DatePickerDialog dp = new DatePickerDialog(app, eDate.Text))
                    if (dp.ShowDialog(this) == DialogResult.OK) eDate.Text = dp.Picked;
            };
            iconTime.Click += (a, b) =>
            {
                using (TimePickerDialog tp = new TimePickerDialog(app, eTime.Text))
                    if (tp.ShowDialog(this) == DialogResult.OK) eTime.Text = tp.Picked;
            };

            // The save button sits one button width plus a 10-pixel gap left of cancel: 348 - 16 -
            // 80 - 10 - 80 = 162.
            Button btnSave = new Button
            {
                Text = "保存", BackColor = t.CAccent, ForeColor = Color.White, FlatStyle = FlatStyle.Flat,
                Font = app.FDlgUi, Size = new Size(80, 30), Location = new Point(ClientSize.Width - 16 - 80 - 10 - 80, rowi * 32 + 8)
            };
            btnSave.FlatAppearance.BorderColor = t.CAccent;
            Button btnCancel = new Button
            {
                Text = "取消", BackColor = t.CCard, ForeColor = t.CText, FlatStyle = FlatStyle.Flat,
                Font = app.FDlgUi, Size = new Size(80, 30), DialogResult = DialogResult.Cancel,
                Location = new Point(ClientSize.Width - 16 - 80, rowi * 32 + 8)
            };
            btnCancel.FlatAppearance.BorderColor = t.CDivider;
            body.Controls.Add(btnSave); body.Controls.Add(btnCancel);
            // The height is recomputed from the final row count: 8 * 32 + 62 = 318.
            ClientSize = new Size(348, rowi * 32 + 62);

            btnSave.Click += (a, b) =>
            {
                // Checks run in order title, date, time, future time; the first failure shows a
                // message and keeps the dialog open with the input as typed.
                string title = eTitle.Text.Trim();
                if (title.Length == 0) { MessageBox.Show(this, "标题不能为空", "输入错误"); return; }
                DateTime d, tt;
                if (!DateTime.TryParseExact(eDate.Text.Trim(), "yyyy-MM-dd", null, DateTimeStyles.None, out d))
                { MessageBox.Show(this, "日期格式应为 YYYY-MM-DD", "输入错误"); return; }
                if (!AppForm.TryParseHm(eTime.Text.Trim(), out tt))
                { MessageBox.Show(this, "时间格式应为 HH:MM", "输入错误"); return; }
                // Reformatting normalizes the stored strings to yyyy-MM-dd and HH:mm whatever
                // spacing the user typed.
                string ndate = d.ToString("yyyy-MM-dd"), ntime = tt.ToString("HH:mm");
                // The must-be-in-the-future rule applies only to new entries or when date or time
                // changed, so an entry already in the past can still have its title, category or
                // note edited.
                if (sched == null || sched.Date != ndate || sched.Time != ntime)
                {
                    if (DateTime.Parse(ndate + " " + ntime) <= DateTime.Now)
                    { MessageBox.Show(this, "只能添加晚于当前时间的日程", "输入错误"); return; }
                }
                // A missing or unparsable reminder lead falls back to 5 minutes.
                int adv; if (!int.TryParse(cAdv.SelectedItem?.ToString() ?? "", out adv)) adv = 5;
                // Trailing line breaks are trimmed so an Enter pressed at the end of the note is
                // not stored.
                string note = eNote.Text.TrimEnd('\n', '\r');
                if (sched != null)
                {
                    // Computed before the fields are overwritten, because it compares the old
                    // date, time and lead with the new ones.
                    bool advChanged = sched.Date != ndate || sched.Time != ntime || sched.AdvanceMinutes != adv;
                    sched.Title = title; sched.Date = ndate; sched.Time = ntime;
                    sched.Category = cCat.SelectedItem?.ToString() ?? ""; sched.AdvanceMinutes = adv; sched.Note = note;
                    if (advChanged) sched.Reminded = false;   // 改了时间/提前量 -> 重新提醒
                }
                else
                {
                    app.Data.Schedules.Add(new Schedule
                    {
                        Id = Guid.NewGuid().ToString("N").Substring(0, 8),
                        Title = title, Date = ndate, Time = ntime,
                        Category = cCat.SelectedItem?.ToString() ?? "", AdvanceMinutes = adv, Note = note
                    });
                }
                DialogResult = DialogResult.OK; Close();
            };
            KeyDown += (a, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        /// <summary>
        /// Focus is set after the form is shown, since setting it during construction would not
        /// place the caret in the title box.
        /// </summary>
        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            eTitle.Focus();
        }
    }
}
