// Stand-in for the MG.Controls.BarLib progress bar control: the designer properties the forms set,
// painted as a plain horizontal bar filled to BarFillProcent percent.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace MG.Controls.BarLib
{
    public enum BarType
    {
        Horizontal
    }

    public class iBar : Control
    {
        private float barFillProcent;

        public float BarFillProcent
        {
            get { return barFillProcent; }
            set { barFillProcent = value; Invalidate(); }
        }

        public BarType BarType { get; set; }
        public Color BarBackgroundDark { get; set; }
        public Color BarBackgroundLight { get; set; }
        public Color BarBorderColor { get; set; }
        public float BarBorderWidth { get; set; }
        public Color BarDark { get; set; }
        public Color BarLight { get; set; }
        public int BarDividersCount { get; set; }
        public float BarMirrorOpacity { get; set; }
        public int StepInterval { get; set; }
        public float StepSize { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            int filled = (int)(Width * Math.Max(0f, Math.Min(100f, barFillProcent)) / 100f);
            using (var background = new SolidBrush(BarBackgroundLight))
            using (var bar = new SolidBrush(BarLight))
            using (var border = new Pen(BarBorderColor, BarBorderWidth))
            {
                e.Graphics.FillRectangle(background, ClientRectangle);
                e.Graphics.FillRectangle(bar, 0, 0, filled, Height);
                e.Graphics.DrawRectangle(border, 0, 0, Width - 1, Height - 1);
            }
        }
    }
}
