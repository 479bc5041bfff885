/*
 * Builds a fixed-size about box whose colors and fonts come from the passed AppForm, so it follows
 * the app's current theme. The constructor places labels, a link label and a picture box at
 * hard-coded positions on a single panel that fills the form, and wires Escape to close. The
 * picture's bitmap comes from DecodeQr, which decodes the embedded base64 constant. If decoding
 * fails, the picture box is left empty.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JiJianRiLi
{
    internal sealed class AboutDialog : Form
    {
        /// <summary>
        /// Positions are fixed pixel coordinates inside the 324×244 client area, so changing fonts
        /// or text may require moving neighbouring controls by hand.
        /// </summary>
        public AboutDialog(AppForm app)
        {
            Theme T = app.T;
            Text = "关于";
            BackColor = T.CBg;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false; MinimizeBox = false;
            StartPosition = FormStartPosition.CenterParent;
            // KeyPreview lets the form's own KeyDown handler see Escape even while a child control
            // has focus; without it the handler at the end of the constructor would rarely fire.
            KeyPreview = true;
            Font = app.FDlgUi;
            ClientSize = new Size(324, 244);

            // One panel docked to fill holds every control, so its background and the form's
            // always match.
            Panel pnl = new Panel { Dock = DockStyle.Fill, BackColor = T.CBg };
            Controls.Add(pnl);

            Label lblTitle = new Label { Text = "极简日历", Font = app.FDlgTitle, ForeColor = T.CText, BackColor = T.CBg,
                AutoSize = true, Location = new Point(20, 12) };
            // The white background stays regardless of theme so the image keeps its contrast; Zoom
            // scales the decoded image into 100×98 while keeping its aspect ratio.
            PictureBox qr = new PictureBox
            {
                Image = DecodeQr(),
                SizeMode = PictureBoxSizeMode.Zoom,
                BackColor = Color.White,
                Location = new Point(208, 40),
                Size = new Size(100, 98)
            };
            Label lblQr = new Label { Text = "微信扫码", Font = app.FDlgSmall, ForeColor = T.CTextSub, BackColor = T.CBg,
                AutoSize = true, Location = new Point(238, 141) };
            Label lblHelp = new Label
            {
                Text = "·  ◀ ▶ 今 切换月份，点日期选中\n" +
                       "·  日程：＋ 新建 · 点击改 · × 删\n" +
                       "·  便签：＋ 新建 · 双击改 · ✓ 存\n" +
                       "·  ⚙ 主题 / 透明度 / 微信推送\n" +
                       "·  Ctrl+滚轮 缩放界面",
                Font = app.FDlgUi, ForeColor = T.CTextSub, BackColor = T.CBg,
                AutoSize = true, Location = new Point(20, 46)
            };
            LinkLabel lblAuthor = new LinkLabel
            {
                Text = "作者：Belrodex.example", Font = app.FDlgUi,
                ForeColor = T.CText, BackColor = T.CBg,
                LinkColor = T.CAccent, ActiveLinkColor = T.CToday,
                LinkBehavior = LinkBehavior.HoverUnderline,
                AutoSize = true, Location = new Point(20, 124)
            };
            // The link starts after the three-character label prefix, so only the remainder is
            // clickable; with the current 19-character text the area starts at index 3 with length
            // 16.
            lblAuthor.LinkArea = new LinkArea(3, lblAuthor.Text.Length - 3);
            lblAuthor.LinkClicked += delegate
            {
                // Any failure to open the address, such as no handler being registered, is
                // swallowed so clicking never crashes the dialog.
                try { System.Diagnostics.Process.Start("https://belrodex.example"); } catch (Exception) { }
            };
            Label lblThanks = new Label { Text = "鸣谢：melrinix.example", Font = app.FDlgUi, ForeColor = T.CText, BackColor = T.CBg,
                AutoSize = true, Location = new Point(20, 146) };
            Label lblVer = new Label { Text = "版本：V 1.0.0", Font = app.FDlgUi, ForeColor = T.CText, BackColor = T.CBg,
                AutoSize = true, Location = new Point(20, 168) };
            Label lblDonate = new Label { Text = "支持作者：为爱发电，微信随喜（纯自愿，不影响使用）", Font = app.FDlgUi,
                ForeColor = T.CText, BackColor = T.CBg, AutoSize = true, Location = new Point(20, 194) };
            Label lblUpdate = new Label { Text = "数据仅存本地，不弹更新打扰；如需升级，请访问作者网站。", Font = app.FDlgUi,
                ForeColor = T.CText, BackColor = T.CBg, AutoSize = true, Location = new Point(20, 216) };
            // Controls go onto the panel rather than the form, so the fill-docked panel does not
            // cover them.
            pnl.Controls.AddRange(new Control[] { lblTitle, lblHelp, lblAuthor, lblThanks, lblVer, qr, lblQr, lblDonate, lblUpdate });

            KeyDown += (s, e) => { if (e.KeyCode == Keys.Escape) Close(); };
        }

        /// <summary>
        /// Decodes QrB64 into a Bitmap through an in-memory stream; any decoding or image-format
        /// error yields null, which the picture box accepts and shows as blank.
        /// </summary>
        private static Bitmap DecodeQr()
        {
            try
            {
                byte[] bytes = Convert.FromBase64String(QrB64);
                using (System.IO.MemoryStream ms = new System.IO.MemoryStream(bytes))
                    return new Bitmap(ms);
            }
            catch (Exception) { return null; }
        }

        private const string QrB64 =
            "iVBORw0KGgoAAAANSUhEUgAAAMgAAADBAQAAAACiLML7AAADLUlEQVR42u2YsW7kNhCGfx4FcCvT6TeigjxBug0ggwu4cF4jb+DrZOAAqThg3W1ex0AO0XoN7FMEIb0JUobCNVyA4p/ikvJcyKsgxalRMYBm9P8zn0YUxGeuN/gS+a8iYAawUl0AllARYF4CaDkxj2FCc3vp3e/yYUO+OTrLOMP7UKyBnwKA72/EAgEYRfeaPOqu06Vw8oGDKFnNoHXx6bbl5eUjdmtAD9VyHrcF+9OdwG+V5KGD13SS09XxokBz648OT1ALQ1PtxOL86ggCJ32Pq2eZdoMaLiA5izoUV+tmMI/mV7FWQgexK0bRTfa0lj8vEPQjoUSHjzv7oZhhTulsr7pbLdzSHroWMM6S5NnzMEluttrTwXITBs9+Og9YYVyfOlyZb/nQnS4vgHl4gCf50P04PIoEJSLAYhZaMsukImgybASYhZNJTXMBzCbJvgFNXmLVEsIfX6H1S572WKktnWCysQF55H5y79Bc874ZhhJjgXsF+Gq8mzg/L1bte9iotSvlPradzuVystYvRr6+5r16O3zj3bg+RX8p3Lhups8pgAakd0CjQigBO8OcZpNsVB1MluzRhMGZJOO5e0eQ8pd36Ua0Bn/0xXd68VeVK/lDM91TG6HhzJEHEkM2qT57xxcA3z0tgPCVGwUapVk9FzZuZtieanvglg6mXzUqDG5pUzN9e3o/rk/dIBwAvDXAnx+u9QyTlWvJeBvKEvawob4wzvZzcMfveyhqV8IytsjlspabqbRkrmXfbiF8AtAE+mQZ56Blqu0mEIIJQMil3PfqNVWTDPRHxkaR/si+5SyMV+yQy6U9dMDA434WdTz3UXX0PtUrIOi8tP3Ejv+ktYq3wTPJvo24KCXPz3iQDpZRa5HNnh20cJhc9ctU7utVS+0AqNiGUAKym64OGRtoZskDqYds0tSnvfhFF0LcLNrhWbin050Aq3Fdq/NzJxsmyxBKc2QPReFMwkS3C4CiTouIoxuF6uIwVs+FjDP8IZeoVy1DWQIqKpKcwYV/8qgAZlhG6MHBTt3S/tWaNA5QXauz4CzcyQAsiWycJAmUkPuJjBdfzoT+B5G/AcmiI9A2rmhfAAAAAElFTkSuQmCC";
    }
}
