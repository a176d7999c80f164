using System.Runtime.InteropServices;

namespace AutoCallLocker.SamsungMobileSdk
{
	/// <summary>
	/// Interop wrapper around the light sensor of the native Samsung SDK library.
	/// </summary>
	internal class LightSensor
	{
		/// <summary>
		/// Reads the illuminance in lux; on failure the value is left untouched.
		/// </summary>
		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiLightSensorGetIlluminance")]
		public static extern SmiResultCode LightSensorGetIlluminance(ref int illuminance);
	}
}
