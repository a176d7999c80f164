using System;

namespace AutoCallLocker.SamsungMobileSdk
{
	/// <summary>
	/// Results returned by the SDK calls; only Success means the call worked.
	/// </summary>
	public enum SmiResultCode
	{
		Success = 0x00000000, // Success
		Unknown = 0x00000001, // Unknown error
		DeviceNotFound = 0x00000002,	// Not found device
		DeviceDisabled = 0x00000003,	// Not supported device
		PermissionDenied = 0x00000004,	// Permission Is NOT granted.
		InvalidParameter = 0x00000005,	// Invalid Parameter
		CannotActivateServer = 0x00000006,	// Cannot activate user serve
		/// <summary>
		/// These values start at 0x10000000 or above, and unchecked keeps the cast to int
		/// compiling.
		/// </summary>
		HapticsInvalidHandle = unchecked((int)0x10020000),
		HapticsOutOfHandles = unchecked((int)0x10020001),
		LedColorNotSupported = unchecked((int)0x10030000)
	}

	public struct SdkVersion
	{
		public UInt32 major;
		public UInt32 minor;
		public UInt32 patch;
	}
}
