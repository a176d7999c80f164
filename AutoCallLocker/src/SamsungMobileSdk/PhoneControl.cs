using System.Runtime.InteropServices;

namespace AutoCallLocker.SamsungMobileSdk
{
    /// <summary>
    /// The phone's call audio.
    /// </summary>
    internal static class PhoneControl
    {
        [DllImport("coredll.dll", EntryPoint = "SetSpeakerPhone")]
        private static extern bool SetSpeakerPhone(bool on);

        /// <summary>
        /// Turns the speakerphone on or off.
        /// </summary>
        public static void EnableSpeakerPhone(bool on)
        {
            SetSpeakerPhone(on);
        }
    }
}
