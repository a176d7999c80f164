namespace AutoCallLocker.SamsungMobileSdk
{
    using System.Runtime.InteropServices;
    using System.Threading;

    /// <summary>
    /// Wrapper class to use the Vibrator of Samsung Omnia(i900)
    /// </summary>
	internal static class Vibrator
	{
		/// <summary>
		/// Serialises vibration threads so one thread's ON and OFF never interleave with another's.
		/// </summary>
		static object thisLock = new object();

		public struct NLED_COUNT_INFO
		{
			public int cLeds;
		}

		public struct NLED_SETTINGS_INFO
		{
			public int LedNum;
			public int OnOffBlink;
			public int TotalCycleTime;
			public int OnTime;
			public int OffTime;
			public int MetaCycleOn;
			public int MetaCycleoff;
		}

		public struct NLED_SUPPORTS_INFO
		{
			public int Lednum;
			public int lCycleAdjust;
			public bool fAdjustTotalCycleTime;
			public bool fAdjustOnTime;
			public bool fAdjustOffTime;
			public bool fMetaCycleOn;
			public bool fMetaCycleOff;
		}

		/// <summary>
		/// Info IDs, passed as the first argument to the NLed calls to select which structure is
		/// read or applied.
		/// </summary>
		public const int NLED_COUNT_INFO_ID = 0;
		public const int NLED_SUPPORTS_INFO_ID = 1;
		public const int NLED_SETTINGS_INFO_ID = 2;

		/// <summary>
		/// Written to OnOffBlink.
		/// </summary>
		public enum Status
		{
			OFF = 0,
			ON = 1,
			BLINK = 2
		};

		/// <summary>
		/// These overloads share one export and differ only in the structure passed, so each layout
		/// must match the native one.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		private extern static bool NLedGetDeviceInfo(uint h, ref NLED_COUNT_INFO pOutput);

		[DllImport("coredll.dll", SetLastError=true)]
		private extern static bool NLedGetDeviceInfo(uint h, ref NLED_SUPPORTS_INFO pOutput);

		[DllImport("coredll.dll", SetLastError=true)]
		private extern static bool NLedSetDevice(uint h, ref NLED_SETTINGS_INFO pOutput);

        /// <summary>
        /// Vibrates the vibration device
        /// </summary>
        /// <param name="millisecondsTimeout">The number of milliseconds to vibrate</param>
		public static void Vibrate(int millisecondsTimeout)
		{
            // Zero or negative durations start no thread.
            if (millisecondsTimeout <= 0)
            {
                return;
            }

			// A separate thread keeps the Sleep below off the caller's thread; each thread gets its
			// own duration.
			var thread = new Thread(new ParameterizedThreadStart(VibrateThread));
			thread.Start(millisecondsTimeout);
		}

		private static void VibrateThread(object millisecondsTimeout)
		{
			lock (thisLock)
			{
				// Get the number of LEDs
				int cLeds = GetLedCount();

				// Turn ON the vibration
				SetLedStatus(Status.ON, cLeds);

				// Wait for it
				Thread.Sleep((int)millisecondsTimeout);

				// Turn OFF the vibration
				SetLedStatus(Status.OFF, cLeds);
			}
		}

		private static void SetLedStatus(Status status, int ledCount)
		{
			NLED_SETTINGS_INFO info = new NLED_SETTINGS_INFO();
			// All other fields stay zero.
			info.OnOffBlink = (int) status;
			info.LedNum = 11;

			NLedSetDevice(NLED_SETTINGS_INFO_ID, ref info);
		}

		private static int GetLedCount()
		{
			int retVal = 0;

			NLED_COUNT_INFO info = new NLED_COUNT_INFO();
			// Returns 0 when the call fails.
			if (NLedGetDeviceInfo(NLED_COUNT_INFO_ID, ref info))
			{
				retVal = info.cLeds;
			}

			return retVal;
		}
	}
}
