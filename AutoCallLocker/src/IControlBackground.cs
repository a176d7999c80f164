/*
 * Exposes a read-only background image that implementing controls supply.
 */
using System.Drawing;

namespace AutoCallLocker
{
	public interface IControlBackground
	{
		Image BackgroundImage { get; }
	}
}
