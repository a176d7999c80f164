using System.Drawing;
using System.Windows.Forms;

namespace AutoCallLocker
{
	/// <summary>
	/// Check box drawn over the form's background: its transparent back colour lets the form's
	/// image show behind the box and the text.
	/// </summary>
	public class TransparentCheckBox : CheckBox
	{
		public TransparentCheckBox()
		{
			this.BackColor = Color.Transparent;
		}
	}
}
