/*
 * Lets the user change theme, window opacity and the push-notification token. Theme and opacity
 * changes are applied to the main window immediately through SetThemeLive and SetOpacityLive as
 * the controls move. Saving copies the live values and the token into app.Data.Config and persists
 * them with Store.Save. Any other way of closing restores the theme and opacity captured when the
 * dialog opened.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>设置弹窗 —— 皮肤选择，即时预览，保存后应用到全局。顶部 ✕ 或 Esc 关闭。</summary>
    sealed class SettingsDialog : Form
    {
        readonly AppForm app;
        /// <summary>
        /// Snapshot taken before any live preview, used to undo the preview if the dialog closes
        /// without saving.
        /// </summary>
        readonly string oldTheme;
        readonly double oldOpacity;
        /// <summary>
        /// Set only by the save button; FormClosing reads it to decide whether to revert.
        /// </summary>
        bool saved;

        public SettingsDialog(AppForm app)
        {
            this.app = app;
            oldTheme = app.ThemeName;
            oldOpacity = app.UiOpacity;
            Theme t = app.T;
            Text = "设置";
            BackColor = t.CBg;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            Font = app.FDlgUi;
            ClientSize = new Size(370, 210);

            Panel body = new Panel { Dock = DockStyle.Fill, BackColor = t.CBg };
            Controls.Add(body);

            Label lTheme = new Label { Text = "主题", ForeColor = t.CTextSub, BackColor = t.CBg, TextAlign = ContentAlignment.MiddleRight, Location = new Point(6, 10), Size = new Size(60, 20), Font = app.FDlgUi };
            ComboBox cb = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList, FlatStyle = FlatStyle.Flat,
                BackColor = t.CCard, ForeColor = t.CText, Font = app.FDlgUi,
                Location = new Point(76, 8), Width = 160
            };
            cb.Items.AddRange(ThemeSet.Names);
            cb.SelectedItem = app.ThemeName;
            cb.SelectedIndexChanged += (a, e) => { app.SetThemeLive(cb.SelectedItem?.ToString() ?? ""); };

            // 透明度滑块（40% ~ 100%）
            Label lOp = new Label { Text = "透明度", ForeColor = t.CTextSub, BackColor = t.CBg, TextAlign = ContentAlignment.MiddleRight, Location = new Point(6, 46), Size = new Size(60, 20), Font = app.FDlgUi };
            TrackBar track = new TrackBar
            {
                Minimum = 40, Maximum = 100, Value = (int)Math.Round(app.UiOpacity * 100),
                TickFrequency = 10, LargeChange = 10, SmallChange = 5,
                Location = new Point(72, 36), Width = 190, AutoSize = false, Height = 34
            };
            Label pct = new Label { Text = ((int)Math.Round(app.UiOpacity * 100)) + "%", ForeColor = t.CText, BackColor = t.CBg, AutoSize = true, Location = new Point(272, 44), Font = app.FDlgUi };
            track.Scroll += (a, e) => { pct.Text = track.Value + "%"; app.SetOpacityLive(track.Value / 100.0); };

            Label lTok = new Label { Text = "PushPlus", ForeColor = t.CTextSub, BackColor = t.CBg, TextAlign = ContentAlignment.MiddleRight, Location = new Point(6, 84), Size = new Size(60, 20), Font = app.FDlgUi };
            TextBox eTok = new TextBox { BackColor = t.CCard, ForeColor = t.CText, BorderStyle = BorderStyle.FixedSingle, Font = app.FDlgUi, Location = new Point(76, 82), Width = 260, Text = app.Data.Config.PushplusToken ?? "" };
            Label lTokHint = new Label { Text = "微信推送 token，留空则仅弹窗提醒", ForeColor = t.CTextSub, BackColor = t.CBg, Font = app.FDlgSmall, AutoSize = true, Location = new Point(76, 108) };

            Button btnSave = new Button { Text = "保存", BackColor = t.CAccent, ForeColor = Color.White, FlatStyle = FlatStyle.Flat, Font = app.FDlgUi, Size = new Size(80, 30), Location = new Point(ClientSize.Width - 16 - 80 - 10 - 80, 146) };
            btnSave.FlatAppearance.BorderColor = t.CAccent;
            Button btnCancel = new Button { Text = "取消", BackColor = t.CCard, ForeColor = t.CText, FlatStyle = FlatStyle.Flat, Font = app.FDlgUi, Size = new Size(80, 30), Location = new Point(ClientSize.Width - 16 - 80, 146) };
            btnCancel.FlatAppearance.BorderColor = t.CDivider;

            body.Controls.AddRange(new Control[] { lTheme, cb, lOp, track, pct, lTok, eTok, lTokHint, btnSave, btnCancel });

            btnSave.Click += (a, e) =>
            {
                // Reads the values from app rather than from the controls, because the live
                // setters already applied them there.
                app.Data.Config.Theme = app.ThemeName;
                app.Data.Config.Opacity = app.UiOpacity;
                app.Data.Config.PushplusToken = eTok.Text.Trim();
                Store.Save(app.Data);
                saved = true; Close();
            };
            btnCancel.Click += (a, e) => { Close(); };
            // Cancel, Esc and the title-bar close all pass through here, so each of them undoes
            // the preview; the token box needs no undo because it is written only on save.
            FormClosing += (a, e) =>
            {
                if (!saved) { app.SetThemeLive(oldTheme); app.SetOpacityLive(oldOpacity); }
            };
            KeyDown += (a, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }
    }
}
