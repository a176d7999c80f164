using System.Runtime.InteropServices;

// See samsung.com/opensource/mobilesdk for docs

namespace AutoCallLocker.SamsungMobileSdk
{
	/// <summary>
	/// Interop wrappers around the orientation functions of the native Samsung SDK library.
	/// </summary>
	internal class Orientation
	{
		public enum SmiOrientation
		{
			SMI_ORIENTATION_FACE_UP = 0,
			SMI_ORIENTATION_FACE_DOWN = 1,
			SMI_ORIENTATION_LANDSCAPE = 2,
			SMI_ORIENTATION_REVERSE_LANDSCAPE = 3,
			SMI_ORIENTATION_PORTRAIT = 4,
			SMI_ORIENTATION_REVERSE_PORTRAIT = 5,
			SMI_ORIENTATION_UNDEFINED = 6
		};

		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiOrientationGetState")]
		public static extern SmiResultCode OrientationGetState(ref SmiOrientation state);

		/// <summary>
		/// The delegate passed to the native side must stay referenced by the caller for as long as
		/// it is registered, or the garbage collector may free it while native code still calls it.
		/// </summary>
		public delegate void StateEventHandler(SmiOrientation orientation);
		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiOrientationRegisterOnStateHandler")]
		public static extern SmiResultCode RegisterOnStateHandler(SmiOrientation state, StateEventHandler handler);

		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiOrientationUnregisterOnStateHandler")]
		public static extern SmiResultCode UnregisterOnStateHandler(SmiOrientation state);

		public delegate void ChangeEventHandler(SmiOrientation orientation);
		/// <summary>
		/// Has an entry point of its own, which takes only the handler.
		/// </summary>
		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiOrientationRegisterOnChangeHandler")]
		public static extern SmiResultCode RegisterOnChangeHandler(ChangeEventHandler handler);

		/// <summary>
		/// Has an entry point of its own, which takes no state argument.
		/// </summary>
		[DllImport("SamsungMobileSDK_1.dll", EntryPoint = "SmiOrientationUnregisterOnChangeHandler")]
		public static extern SmiResultCode UnregisterOnChangeHandler();
	}
}
