/*
 * Paints a panel in one of three ways: the stock background, a full linear gradient from ColorA to
 * ColorB, or a rounded border around a solid or gradient inner fill. Every appearance setter
 * stores its value and invalidates, so the next paint redraws from the fields. OnPaintBackground
 * draws the square gradient and OnPaint draws the rounded mode. Turning EnableGradient on clears
 * EnableRoundCorners, so a rounded gradient panel needs EnableGradient set before
 * EnableRoundCorners.
 */
using System.Windows.Forms;
using JaldaRel.CustomGraphics;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace JaldaRel.CustomUI
{
    public sealed class FTRoundGradientPanel : Panel
    {
        private IContainer components;
        private Color colorA = Color.FromArgb(170, 204, 153);
        private Color colorB = Color.White;
        private LinearGradientMode gradientFillStyle;
        private Brush gradientBrush;
        private Color fillColor = SystemColors.Control;
        private bool enableGradient;

        private bool enableRoundCorners;
        private Color borderColor = Color.Black;
        private Brush borderBrush;
        private float borderRadius = 10.0f;
        private float borderWidth = 1.0f;

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        /// <summary>
        /// Ownership of an assigned brush passes to the control. The next square gradient
        /// background paint disposes it and puts its own brush in its place, and Dispose disposes
        /// whatever brush is held.
        /// </summary>
        public Brush GradientBrush 
        {
            get { return gradientBrush; }
            set
            {
                gradientBrush = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public Color FillColor
        {
            get { return fillColor; }
            set
            {
                fillColor = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public Color ColorA 
        {
            get { return colorA;  }
            set
            {
                colorA = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public Color ColorB
        {
            get { return colorB; }
            set
            {
                colorB = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public LinearGradientMode GradientFillStyle
        {
            get { return gradientFillStyle; }
            set
            {
                gradientFillStyle = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public bool EnableGradient 
        {
            get { return enableGradient; }
            set
            {
                enableGradient = value;
                // Turning the gradient on clears round corners, and turning it off leaves them as
                // they were. Setting EnableRoundCorners afterwards brings them back, and OnPaint
                // then fills the inside with the gradient.
                enableRoundCorners = !value && enableRoundCorners;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public bool EnableRoundCorners 
        {
            get { return enableRoundCorners; }
            set
            {
                enableRoundCorners = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public Color BorderColor 
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public float BorderRadius 
        {
            get { return borderRadius; }
            set
            {
                borderRadius = value;
                this.Invalidate();
            }
        }

        [Browsable(true)]
        public float BorderWidth 
        {
            get { return borderWidth; }
            set
            {
                // Also the inset of the inner fill on each side, so it sets how wide a band of
                // border colour shows.
                borderWidth = value;
                this.Invalidate();
            }
        }

        public FTRoundGradientPanel()
        {
            InitializeComponent();
            // Size changes repaint the whole control, since the gradient and the rounded outline
            // are both sized from ClientRectangle.
            this.ResizeRedraw = true;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // In rounded mode no base panel paint runs here. OnPaintBackground has already painted
            // the stock background, since it paints the gradient only when corners are off, so the
            // area outside the rounded shape keeps BackColor.
            if (enableRoundCorners)
            {
                e.Graphics.SmoothingMode = SmoothingMode.AntiAlias;
                // A new brush is created on every paint; the one before it is disposed here and the
                // last one with the control.
                if (borderBrush != null)
                    borderBrush.Dispose();
                borderBrush = new SolidBrush(borderColor);
                Pen borderPen = new Pen(borderBrush);
                e.Graphics.DrawRoundedRectangle(borderPen,
                    0.0f,
                    0.0f,
                    this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1,
                    borderRadius);
                borderPen.Dispose();
                // The whole rounded shape is filled with the border colour first. The inner fill
                // below then covers all but a band of borderWidth, and that band is what shows as
                // the border.
                e.Graphics.FillRoundedRectangle(borderBrush,
                    this.ClientRectangle.Left, this.ClientRectangle.Top,
                    this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1,
                    borderRadius);
                Brush innerFill;
                if (enableGradient)
                    innerFill = new LinearGradientBrush(this.ClientRectangle, colorA, colorB, gradientFillStyle);
                else
                    innerFill = new SolidBrush(fillColor);
                // For a 200x100 client area and borderWidth 3, the inner shape starts at (3, 3)
                // and is 193x93, leaving a 3-pixel band on every side. Both shapes use the same
                // borderRadius.
                e.Graphics.FillRoundedRectangle(innerFill, borderWidth, borderWidth,
                    this.ClientRectangle.Width - (borderWidth * 2) - 1, this.ClientRectangle.Height - (borderWidth * 2) - 1,
                    borderRadius);
                innerFill.Dispose();
            }
            else
                base.OnPaint(e);
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // Without round corners the gradient fills the whole background square. In rounded
            // mode OnPaint draws it inside the border instead.
            if (enableGradient && (!enableRoundCorners))
            {
                if (gradientBrush != null)
                    gradientBrush.Dispose();
                gradientBrush = new LinearGradientBrush(this.ClientRectangle, colorA, colorB, gradientFillStyle);
                e.Graphics.FillRectangle(gradientBrush, this.ClientRectangle);
            }
            else
                base.OnPaintBackground(e);
        }

        protected override void OnScroll(ScrollEventArgs se)
        {
            base.OnScroll(se);
            // Repaints after scrolling so the background is drawn again for the new view.
            this.Invalidate();
        }

        protected override void Dispose(bool disposing)
        {

            if (disposing && components != null)
            {
                components.Dispose();
                if (borderBrush != null)
                    borderBrush.Dispose();
                if (gradientBrush != null)
                    gradientBrush.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
