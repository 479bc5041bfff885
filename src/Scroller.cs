/*
 * Scrolls a content panel inside a clipping host by moving its Top to minus a pixel offset, with
 * an 8-pixel bar drawn at the right edge. Update is the one place that sizes the content, clamps
 * the offset, places the content and shows or hides the bar. Line steps, bar drags and host
 * resizes all change the offset and then call Update. The bar's paint handler reads the same
 * offset to draw the thumb.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace JiJianRiLi
{
    /// <summary>弹窗内容滚动器：鼠标滚轮 + 右侧细滚动条。
    /// 仅负责布局偏移与滚动条绘制/拖动，不包含业务。</summary>
    internal sealed class Scroller
    {
        public readonly DbPanel Host;            // 视口（裁切）
        public readonly FlowLayoutPanel Content; // 可滚动内容
        DbPanel bar;                             // 滚动条
        Theme theme;
        /// <summary>
        /// offset is how many pixels the content is shifted up; dragY0 and dragOff0 hold the mouse
        /// Y and offset taken at MouseDown, so each move is measured from where the drag began.
        /// </summary>
        int offset, dragY0, dragOff0;
        bool dragging;

        public Scroller(Control parent, Theme t)
        {
            theme = t;
            Host = new DbPanel { Dock = DockStyle.Fill, BackColor = t.CBg };
            Content = new DbFlow
            {
                FlowDirection = FlowDirection.TopDown,
                WrapContents = false, AutoSize = false, BackColor = t.CBg,
                Padding = new Padding(0)
            };
            bar = new DbPanel { Width = 8, Visible = false, BackColor = t.CBg };
            Host.Controls.Add(Content);
            Host.Controls.Add(bar);
            parent.Controls.Add(Host);

            bar.Paint += (s, e) => DrawThumb(e.Graphics);
            bar.MouseDown += BarDown;
            bar.MouseMove += BarMove;
            bar.MouseUp += (s, e) => { dragging = false; };
            Host.Resize += (s, e) => Update();
        }

        public void ApplyTheme(Theme t)
        {
            theme = t;
            Host.BackColor = t.CBg;
            Content.BackColor = t.CBg;
            bar.BackColor = t.CBg;
            bar.Invalidate();
        }

        /// <summary>
        /// The extra pixel stops a one-pixel overflow from showing a bar.
        /// </summary>
        public bool CanScroll { get { return Content.Height > Host.ClientSize.Height + 1; } }

        /// <summary>窗口尺寸/内容变化后调用：重算布局并刷新滚动条。</summary>
        public void Update()
        {
            int vh = Host.ClientSize.Height;
            // Leaves the 8-pixel bar strip free, but never narrower than 60.
            Content.Width = Math.Max(60, Host.ClientSize.Width - 8);
            // 让内容 FLP 的布局高度覆盖最后一个可见子项
            int realH = 0;
            foreach (Control c in Content.Controls)
                if (c.Visible) realH = Math.Max(realH, c.Bottom);
            if (Content.Height != realH) Content.Height = realH;
            if (!CanScroll) offset = 0;
            // Example: content 500, viewport 300 gives maxOff 200, so an offset of 250 clamps to
            // 200.
            int maxOff = Math.Max(0, Content.Height - vh);
            if (offset > maxOff) offset = maxOff;
            if (offset < 0) offset = 0;
            Content.Left = 0; Content.Top = -offset;

            bool sc = CanScroll;
            bar.Visible = sc;
            bar.SetBounds(Host.ClientSize.Width - 8, 0, 8, Host.ClientSize.Height);
            bar.BringToFront();
            bar.Invalidate();
        }

        public void ScrollLines(int lines)
        {
            if (!CanScroll) return;
            // Each line is 12 pixels; negative counts scroll up, and Update clamps the result.
            offset += lines * 12;
            Update();
        }

        /// <summary>
        /// Draws on the paint event's own Graphics: the bar is double-buffered, so drawing through
        /// CreateGraphics would be covered by the buffer as it is shown.
        /// </summary>
        void DrawThumb(Graphics g)
        {
            if (!CanScroll) return;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            g.Clear(theme.CBg);
            // Example: offset 100, content 500, viewport 300, bar 300 gives y1 60 and y2 240.
            float frac = (float)offset / Content.Height;
            float frac2 = (float)(offset + Host.ClientSize.Height) / Content.Height;
            float H = bar.ClientSize.Height;
            // Below 20 pixels the bar is only cleared, with no thumb.
            if (H <= 20) return;
            float y1 = Math.Max(1f, frac * H);
            // The thumb is kept at least 26 pixels tall but ends before the bar's last pixel.
            float y2 = Math.Min(H - 1, Math.Max(y1 + 26f, frac2 * H));
            using (var b = new SolidBrush(theme.CTextSub))
            using (var p = RoundRect(1f, y1, 5f, y2, 2f))
                g.FillPath(b, p);
        }

        void BarDown(object s, MouseEventArgs e) { dragging = true; dragY0 = e.Y; dragOff0 = offset; }

        void BarMove(object s, MouseEventArgs e)
        {
            if (!dragging || !CanScroll) return;
            int H = Math.Max(1, bar.ClientSize.Height);
            // Bar pixels map to content pixels: a 30-pixel drag on a 300-pixel bar over 500-pixel
            // content moves the offset by 50.
            offset = (int)(dragOff0 + (double)(e.Y - dragY0) / H * Content.Height);
            Update();
        }

        public static System.Drawing.Drawing2D.GraphicsPath RoundRect(float x1, float y1, float x2, float y2, float r)
        {
            // The radius is capped at half the shorter side and floored at 1.
            r = Math.Max(1f, Math.Min(r, Math.Min(Math.Abs(x2 - x1) / 2f, Math.Abs(y2 - y1) / 2f)));
            var gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.AddArc(x1, y1, r * 2, r * 2, 180, 90);
            gp.AddArc(x2 - r * 2, y1, r * 2, r * 2, 270, 90);
            gp.AddArc(x2 - r * 2, y2 - r * 2, r * 2, r * 2, 0, 90);
            gp.AddArc(x1, y2 - r * 2, r * 2, r * 2, 90, 90);
            gp.CloseFigure();
            return gp;
        }
    }
}
