using System.Drawing;
using System.Windows.Forms;

namespace AutoCallLocker
{
	/// <summary>
	/// Form that draws the program's background image, which the transparent controls on it paint
	/// behind themselves.
	/// </summary>
	public class FormBase : Form, IControlBackground
	{
		public FormBase()
		{
			this.BackgroundImage = new Bitmap(typeof(FormBase).Assembly.GetManifestResourceStream("AutoCallLocker.background.png"));
		}
	}
}
