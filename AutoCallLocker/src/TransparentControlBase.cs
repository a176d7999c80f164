using System;
using System.Drawing;
using System.Windows.Forms;

namespace AutoCallLocker
{
	/// <summary>
	/// Control that paints, as its background, the part of its parent's background image that lies
	/// behind it.
	/// </summary>
	public class TransparentControlBase : Control
	{
		/// <summary>
		/// True when the parent is an IControlBackground with an image.
		/// </summary>
		protected bool HasBackground
		{
			get
			{
				IControlBackground parent = this.Parent as IControlBackground;
				return parent != null && parent.BackgroundImage != null;
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (HasBackground)
			{
				e.Graphics.DrawImage(((IControlBackground)this.Parent).BackgroundImage, 0, 0, this.Bounds, GraphicsUnit.Pixel);
			}
			else
			{
				base.OnPaintBackground(e);
			}
		}

		protected override void OnTextChanged(EventArgs e)
		{
			base.OnTextChanged(e);
			this.Invalidate();
		}
	}
}
