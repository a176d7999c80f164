using System.Runtime.InteropServices;

namespace AutoCallLocker.SamsungMobileSdk
{
	/// <summary>
	/// Interop wrapper around the accelerometer of the native Samsung SDK library.
	/// </summary>
	public class Accelerometer
	{
		/// <summary>
		/// Acceleration along each axis in g; y is 1 when the phone stands upright.
		/// </summary>
		public struct Vector
		{
			public float x;
			public float y;
			public float z;
		}

		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiAccelerometerGetVector")]
		public static extern SmiResultCode GetVector(ref Vector accel);
	}
}
