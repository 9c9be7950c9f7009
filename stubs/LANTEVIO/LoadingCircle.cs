// Stand-in for LANTEVIO.Controls' LoadingCircle, which no package registry serves: only what TeltaDex calls, built on Windows Forms (a Control whose Timer turns a ring of spokes).
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LANTEVIO.Controls
{
    public class LoadingCircle : Control
    {
        // Custom draws flat-ended spokes; IE7 draws round-ended ones.
        public enum StylePresets { Custom, IE7 }

        private readonly Timer _timer = new Timer();
        private int _position;

        public LoadingCircle()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor | ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint
                | ControlStyles.UserPaint | ControlStyles.ResizeRedraw, true);
            _timer.Interval = 100;
            _timer.Tick += (sender, e) => { _position = (_position + 1) % Math.Max(1, NumberSpoke); Invalidate(); };
        }

        public Color Color { get; set; } = Color.DarkGray;
        public int InnerCircleRadius { get; set; } = 5;
        public int OuterCircleRadius { get; set; } = 10;
        public int NumberSpoke { get; set; } = 12;
        public int SpokeThickness { get; set; } = 2;
        public StylePresets StylePreset { get; set; }

        public int RotationSpeed
        {
            get { return _timer.Interval; }
            set { _timer.Interval = value; }
        }

        public bool Active
        {
            get { return _timer.Enabled; }
            set { _timer.Enabled = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (NumberSpoke < 1) return;
            var g = e.Graphics;
            g.SmoothingMode = SmoothingMode.AntiAlias;
            var center = new PointF(Width / 2f, Height / 2f);
            var cap = StylePreset == StylePresets.IE7 ? LineCap.Round : LineCap.Flat;
            for (int i = 0; i < NumberSpoke; i++)
            {
                // The spoke at the current position is solid; the ones behind it fade out.
                int age = (_position - i + NumberSpoke) % NumberSpoke;
                int alpha = Active ? 255 - 255 * age / NumberSpoke : 60;
                double angle = 2 * Math.PI * i / NumberSpoke;
                float cos = (float)Math.Cos(angle), sin = (float)Math.Sin(angle);
                using (var pen = new Pen(Color.FromArgb(alpha, Color), SpokeThickness) { StartCap = cap, EndCap = cap })
                    g.DrawLine(pen, center.X + InnerCircleRadius * cos, center.Y + InnerCircleRadius * sin,
                        center.X + OuterCircleRadius * cos, center.Y + OuterCircleRadius * sin);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _timer.Dispose();
            base.Dispose(disposing);
        }
    }
}
