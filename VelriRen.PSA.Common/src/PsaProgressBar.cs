/*
 * Owner-drawn progress bar that repaints on any change to its range, value, colours, text or size.
 * OnPaint maps Value within Min..Max to a filled width, draws a gradient border inset by Margin,
 * fills the done part with the dark colour plus a gradient on top, and centres Text over it. The
 * bar brushes are replaced and disposed by the colour setters and released in Dispose.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace VelriRen.PSA.Common
{
    /// <summary>
    /// Summary description for PsaProgressBar.
    /// </summary>
    public class PsaProgressBar : UserControl
    {
        private int _min;
        private int _max;
        private int _value;
        private Color _barColor;
        private Color _darkBarColor;

        private Brush barBrush;
        /// <summary>
        /// Starts as a placeholder brush so the DarkBarColor setter and Dispose can dispose it
        /// without a null check; barBrush instead stays null until BarColor is set or the control
        /// loads.
        /// </summary>
        private Brush darkBarBrush = new SolidBrush(Color.Empty);
        private int margin;

        private string text;

        public int Margin
        {
            get { return margin; }
            set { margin = value; }
        }

        public int Min
        {
            get
            {
                return _min;
            }
            set
            {
                _min = value;
                Invalidate();
            }
        }

        public int Max
        {
            get
            {
                return _max;
            }
            set
            {
                _max = value;
                Invalidate();
            }
        }

        public Color DarkBarColor
        {
            get
            {
                return _darkBarColor;
            }
            set
            {
                _darkBarColor = value;
                darkBarBrush.Dispose();
                darkBarBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        public Color BarColor
        {
            get
            {
                return _barColor;
            }
            set
            {
                _barColor = value;
                barBrush?.Dispose();
                barBrush = new SolidBrush(value);
                Invalidate();
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                Invalidate();
            }
        }

        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public PsaProgressBar()
        {
            // This call is required by the Windows.Forms Designer.
            InitializeComponent();

            // Together these make the control paint only in OnPaint into an off-screen buffer, so
            // frequent Invalidate calls from Value changes don't flicker.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate();
        }

        public override string Text
        {
            get { return text; }
            set { text = value; Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            // Fraction done; Min equal to Max yields 0 instead of dividing by zero. E.g. Min 0,
            // Max 200, Value 50 gives 0.25, and on a 400-pixel-wide control x is 100. Values
            // outside Min..Max are not clamped.
            float m = _min != _max ? (_value - _min) / ((float)_max - _min) : 0f;
            int x = (int)(Width * m);

            Rectangle borderBound = new Rectangle(margin, margin, Width - 1 - margin, Height - 1 - margin);
            using (var borderBrush = new LinearGradientBrush(borderBound, BarColor, DarkBarColor, 0f, true))
            using (var borderPen = new Pen(borderBrush, 1))
            {
                g.DrawRectangle(borderPen, borderBound);
            }

            // The fill starts one pixel inside the border; with margin 0 and x 100 its width is
            // 98, and a small x makes the width zero or negative.
            Rectangle valueRect = new Rectangle(1 + margin, 1 + margin, x - 2 - margin, Height - 2 - margin);
            g.FillRectangle(Brushes.White, valueRect);
            // A gradient brush can't be built from an empty rectangle, so the coloured fill is
            // drawn only when some width remains.
            if (valueRect.Width > 0)
            {
                LinearGradientBrush valueBrush = new LinearGradientBrush(valueRect, DarkBarColor, BarColor, 135f, true);
                g.FillRectangle(darkBarBrush, valueRect);
                Rectangle bound = new Rectangle(valueRect.Location, valueRect.Size);
                // Shrinking by a pixel on each side leaves the dark fill showing as a one-pixel
                // edge around the gradient; a one-pixel-wide bar is left unshrunk.
                if (bound.Size.Width > 1)
                    bound.Inflate(-1, -1);
                g.FillRectangle(valueBrush, bound);
                valueBrush.Dispose();

            }

            // Text is centred over the whole border area in the shared standard font.
            if (Text != "")
            {
                StringFormat stringFormat = (StringFormat)StringFormat.GenericDefault.Clone();
                stringFormat.Alignment = StringAlignment.Center;
                stringFormat.LineAlignment = StringAlignment.Center;

                g.DrawString(Text, PsaStyle.StandardFont, Brushes.Black, borderBound, stringFormat);
                stringFormat.Dispose();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                barBrush?.Dispose();
                darkBarBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.Name = "PsaProgressBar";
            this.Size = new System.Drawing.Size(464, 32);
            this.Load += new System.EventHandler(this.ProgressBarLoad);

        }
        #endregion

        private void ProgressBarLoad(object sender, EventArgs e)
        {

            // Falls back to black if BarColor was never assigned before the control loaded.
            if (barBrush == null)
                barBrush = new SolidBrush(Color.Black);

        }
    }
}
