using System;
using System.Runtime.InteropServices;

namespace AutoCallLocker.SamsungMobileSdk
{
    /// <summary>
    /// Screen on/off through the system power state, forced past power holds.
    /// </summary>
    class OmniaPower
    {
        [DllImport("coredll.dll", EntryPoint = "SetSystemPowerState", SetLastError = true)]
        static extern int SetSystemPowerState(string psState, PowerState state, DevicePowerFlags devicePowerFlags);
        public enum PowerState
        {
            POWER_STATE_BK = 0x10010000, // Backlight on
            POWER_STATE_ON = 0x00010000, // Device is on
            POWER_STATE_OFF = 0x00020000, // Device is off (power-key pressed)
            POWER_STATE_CRITICAL = 0x00040000, // Battery is critical
            POWER_STATE_BOOT = 0x00080000, // During boot
            POWER_STATE_IDLE = 0x00100000, // Display and backlight off
            POWER_STATE_SUSPEND = 0x00200000, // Suspended
            POWER_STATE_UNATTENDED = 0x00400000, // Unattended mode
            POWER_STATE_RESET = 0x00800000, // Reset
            POWER_STATE_USERIDLE = 0x01000000, // User is idle
            POWER_STATE_PASSWORD = 0x10000000  // Password state
        }

        [FlagsAttribute]
        public enum DevicePowerFlags
        {
            None = 0,
            POWER_NAME = 0x00000001, // lpDevName is a short name, otherwise a full device name as used in RegisterDevice
            POWER_FORCE = 0x00001000,  // Ignore all power management holds and immediately set device state
            POWER_DUMPDW = 0x00002000 // Dumps the power state of all devices.  The power states are dumped to the debug spew, not to return values
        }

        /// <summary>
        /// !Doesn't work in handheld!
        /// </summary>
        public static void ScreenOn()
        {
            // A null state name lets the state flag choose the state, here ON.
            SetSystemPowerState(null,PowerState.POWER_STATE_ON,DevicePowerFlags.POWER_FORCE);
        }
        /// <summary>
        /// !Doesn't work in handheld!
        /// </summary>
        public static void ScreenOff()
        {
            // The IDLE state turns off the display and backlight without suspending the device.
            SetSystemPowerState(null,PowerState.POWER_STATE_IDLE,DevicePowerFlags.POWER_FORCE);
        }
    }
}
