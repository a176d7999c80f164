using System.Drawing;
using System.Windows.Forms;

namespace AutoCallLocker
{
    /// <summary>
    /// Label that draws only its text, leaving the parent visible behind it, when there is a
    /// background.
    /// </summary>
    public class TransparentLabel : TransparentControlBase
    {
        #region Locals
        private StringFormat format;
        private Bitmap off_screen;
   
        private ContentAlignment alignment = ContentAlignment.TopLeft;

        #endregion

        /// <summary>
        /// Constructor, create the objects
        /// </summary>
        public TransparentLabel()
        {
            this.format = new StringFormat();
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

                // Only TopLeft, TopRight and TopCenter are handled. Other values leave the format
                // as it was.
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
        /// Override of the OnPaint method to render the control
        /// </summary>
        /// <param name="e">The PaintEventArgs</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // With a background the text is drawn straight on the screen; without one it is drawn
            // into an off-screen bitmap on the parent's colour, which is then copied to the screen.
            if (HasBackground)
            {
                using (SolidBrush b = new SolidBrush(this.ForeColor))
                {
                    // The text is laid out inside the whole control, so a long Text wraps or is
                    // cut at the control's edges.
                    Rectangle r = new Rectangle(0, 0, this.Width, this.Height);
                    e.Graphics.DrawString(this.Text, this.Font, b, r, format);
                }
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
                    using (SolidBrush pb = new SolidBrush(this.Parent.BackColor))
                    {
                        g.FillRectangle(pb, this.ClientRectangle);
                    }
                    using (SolidBrush b = new SolidBrush(this.ForeColor))
                    {
                        g.DrawString(this.Text, this.Font, b, this.ClientRectangle, format);
                    }
                }
                e.Graphics.DrawImage(this.off_screen, 0, 0);
            }
        }

    }
}
