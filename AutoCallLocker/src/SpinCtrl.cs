/*
 * Draws a number between a left and a right triangle and changes it by touch. A press left of x =
 * 40 steps the value down once and starts a 300 ms repeat timer, any other press steps it up the
 * same way, and lifting stops both timers. Every step goes through the Value setter, which clamps
 * to Minimum and Maximum and sets Text, and then raises Changed. Painting is direct when the base
 * class reports a background, otherwise through an off-screen bitmap filled with the parent's
 * colour.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoCallLocker
{
    public class SpinCtrl : TransparentControlBase
    {

        #region Locals
        private StringFormat format;
        private System.Drawing.Bitmap off_screen;

        ContentAlignment alignment = ContentAlignment.TopLeft;

        #endregion

        /// <summary>
        /// Constructor, create the objects
        /// </summary>
        public SpinCtrl()
        {
            this.format = new StringFormat();
            // Interval is the step added or taken per change, not a timer period; the two timers
            // repeat every 300 ms.
            Interval = 1;
            _timerUp = InitTimer(_timerUp, 300, OnTimerUp);
            _timerDown = InitTimer(_timerDown, 300, OnTimerDown);
        }


        /// <summary>
        /// Gets or sets the text alignment
        /// </summary>
        public ContentAlignment TextAlign
        {
            get { return alignment; }
            set
            {
                alignment = value;

                // Only the three top alignments change the format; any other value is stored but
                // leaves the previous format in place.
                switch (alignment)
                {
                    case ContentAlignment.TopLeft:
                        format.Alignment = StringAlignment.Near;
                        format.LineAlignment = StringAlignment.Near;
                        break;

                    case ContentAlignment.TopRight:
                        format.Alignment = StringAlignment.Far;
                        format.LineAlignment = StringAlignment.Near;
                        break;

                    case ContentAlignment.TopCenter:
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Near;
                        break;
                }
            }
        }

        /// <summary>
        /// Transparent rendering of the text
        /// </summary>
        /// <param name="e">The graphic device interface</param>
        void DrawText(PaintEventArgs e)
        {
            using (SolidBrush b = new SolidBrush(this.ForeColor))
            {
                const int offset = 30;
                // Text is drawn in a fixed 25 by 25 box starting 30 pixels from the left, between
                // the triangles, whatever the control's width.
                e.Graphics.DrawString(this.Text, this.Font, b, new Rectangle(offset, 4, 25, 25), format);
            }
        }

        /// <summary>
        /// Outline first, then a fill over the same points.
        /// </summary>
        void DrawButton(PaintEventArgs e, Point[] pnts)
        {
            ///First draw the border
            using (Pen p = new Pen(Color.RoyalBlue, 2f))
            {
                e.Graphics.DrawPolygon(p, pnts);
            }


            using (SolidBrush b = new SolidBrush(Color.DarkSlateBlue))
            {
                e.Graphics.FillPolygon(b, pnts);
            }
        }

        void DrawButtonRight(PaintEventArgs e)
        {
            Point[] pnts = new Point[3];

            // Anchors the triangle to the right edge: with a width of 100 the points are (75,5),
            // (100,12) and (75,19), pointing right.
            int offset = (this.Width - 25);
            pnts[0] = new Point(offset, 5);
            pnts[1] = new Point(25 + offset, 12);
            pnts[2] = new Point(offset, 19);

            DrawButton(e, pnts);
        }

        void DrawButtonLeft(PaintEventArgs e)
        {
            Point[] pnts = new Point[3];

            // Fixed at the left edge, with its tip at (0,12) pointing left.
            pnts[1] = new Point(25, 5);
            pnts[0] = new Point(0, 12);
            pnts[2] = new Point(25, 19);

            DrawButton(e, pnts);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A finger that slides across x=40 before lifting still stops the timer it started,
            // because the release stops both.
            if (e.X < 40)
            {
                LeftPress();
            }
            else
            {
                RightPress();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            LeftRelease();
            RightRelease();
        }


        /// <summary>
        /// Override of the OnPaint method to render the control
        /// </summary>
        /// <param name="e">The PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // With a background the control draws straight on the screen; without one it draws
            // into an off-screen bitmap on the parent's colour and then copies that to the screen.
            if (HasBackground)
            {
                DrawText(e);
                DrawButtonRight(e);
                DrawButtonLeft(e);
            }
            else
            {
                /// Initialize the offscreen bitmap 
                if (this.off_screen == null)
                    this.off_screen = new Bitmap(this.ClientSize.Width, this.ClientSize.Height);

                /// Create graphics to the offscreen bitmap 
                using (Graphics g = Graphics.FromImage(this.off_screen))
                {
                    /// Clear the off screen graphics by this control back color
                    g.Clear(this.BackColor);
                    // This fill covers the whole client area over the Clear above; the bitmap
                    // keeps the size it had at the first paint.
                    using (SolidBrush pb = new SolidBrush(this.Parent.BackColor))
                    {
                        g.FillRectangle(pb, this.ClientRectangle);
                    }
                    // The drawing helpers take a PaintEventArgs wrapping the bitmap's Graphics, so
                    // the same code serves both paint paths.
                    PaintEventArgs pe = new PaintEventArgs(g, this.ClientRectangle);
                    DrawText(pe);
                    DrawButtonRight(pe);
                    DrawButtonLeft(pe);
                }
                e.Graphics.DrawImage(this.off_screen, 0, 0);
            }
        }

        #region Event Handlers

        public delegate void ChangedEventHandler(object sender, EventArgs e);

        ChangedEventHandler _changed = null;

        /// <summary>
        /// Add a handler to the value changed
        /// </summary>
        public event ChangedEventHandler Changed
        {
            // Add and remove each run under a lock on the instance.
            [System.Runtime.CompilerServices.MethodImpl
             (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                _changed += value;
            }
            [System.Runtime.CompilerServices.MethodImpl
             (System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                _changed -= value;
            }
        }

        #endregion

        int _maximum = 99;
        public int Maximum { get { return _maximum; } set { _maximum = value; } }
        int _minimum = 0;
        public int Minimum { get { return _minimum; } set { _minimum = value; } }
        int _interval = 1;
        public int Interval { get { return _interval; } set { _interval = value; } }
        int _value = 99;
        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Clamps after storing: with Maximum 99, Value 98 and Interval 5, the 103 is cut
                // to 99. Text, which DrawText paints, is set on every assignment.
                _value = value;
                if (_value < _minimum)
                    _value = _minimum;
                if (_value > _maximum)
                    _value = _maximum;
                this.Text = _value.ToString();
            }
        }

        Timer _timerUp = new Timer();
        Timer _timerDown = new Timer();

        /// <summary>
        /// The timers come from the field initializers; this only sets the period in milliseconds
        /// and attaches the tick handler, returning the same timer.
        /// </summary>
        static Timer InitTimer(Timer timer, int interval, EventHandler handler)
        {
            timer.Interval = interval;
            timer.Tick += handler;
            return timer;
        }

        /// <summary>
        /// Changed is raised after every step even when clamping left the value unchanged, as when
        /// pressing right at Maximum.
        /// </summary>
        void IncrementValue()
        {
            Value = Value + Interval;
            if (_changed != null)
            {
                _changed(this, EventArgs.Empty);
            }
        }

        void DecrementValue()
        {
            Value = Value - Interval;
            if (_changed != null)
            {
                _changed(this, EventArgs.Empty);
            }
        }

        void OnTimerDown(object sender, EventArgs e)
        {
            DecrementValue();
        }

        void OnTimerUp(object sender, EventArgs e)
        {
            IncrementValue();
        }

        void LeftRelease()
        {
            _timerDown.Enabled = false;
        }

        /// <summary>
        /// Steps once at press time, then repeats on the timer; the opposite timer is switched off
        /// so only one direction repeats.
        /// </summary>
        void LeftPress()
        {
            DecrementValue();
            _timerDown.Enabled = true;
            _timerUp.Enabled = false;
        }

        void RightRelease()
        {
            _timerUp.Enabled = false;
        }

        void RightPress()
        {
            IncrementValue();
            _timerUp.Enabled = true;
            _timerDown.Enabled = false;
        }
    }
}
