// Stand-in for Microsoft.WindowsMobile.Status of the phone's operating system: the call state comes
// from the device folder's files PhoneCallTalking, PhoneActiveCallCount and PhoneIncomingCall
// ($DEVICE_DIR, /tmp/device when unset; a missing file reads as 0). As on the phone,
// HKLM\System\State holds the DWORD Touchlock (0 = unlocked): this makes sure it exists.
using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Microsoft.WindowsMobile.Status
{
    public enum SystemProperty
    {
        PhoneCallTalking,
        PhoneActiveCallCount,
        PhoneIncomingCall
    }

    public class ChangeEventArgs : EventArgs
    {
    }

    public delegate void ChangeEventHandler(object sender, ChangeEventArgs args);

    /// <summary>
    /// One system property; Changed is raised on the thread that made this object, within a second
    /// of the property's value changing.
    /// </summary>
    public class SystemState
    {
        private readonly SystemProperty _property;
        /// <summary>
        /// A Windows Forms timer ticks on the thread that created it, while that thread handles
        /// its messages.
        /// </summary>
        private readonly Timer _pollTimer = new Timer();
        private int _value;

        static SystemState()
        {
            RegistryKey key = Registry.LocalMachine.CreateSubKey("System\\State");
            if (key.GetValue("Touchlock") == null)
            {
                key.SetValue("Touchlock", 0, RegistryValueKind.DWord);
            }
            key.Close();
        }

        public SystemState(SystemProperty property, bool trackValueChanges)
        {
            _property = property;
            _value = Read(property);
            _pollTimer.Interval = 250;
            _pollTimer.Tick += Poll;
            _pollTimer.Enabled = trackValueChanges;
        }

        public event ChangeEventHandler Changed;

        public static bool PhoneCallTalking
        {
            get { return Read(SystemProperty.PhoneCallTalking) != 0; }
        }

        public static int PhoneActiveCallCount
        {
            get { return Read(SystemProperty.PhoneActiveCallCount); }
        }

        public static bool PhoneIncomingCall
        {
            get { return Read(SystemProperty.PhoneIncomingCall) != 0; }
        }

        private void Poll(object sender, EventArgs e)
        {
            int value = Read(_property);
            if (value == _value)
            {
                return;
            }
            _value = value;
            if (Changed != null)
            {
                Changed(this, new ChangeEventArgs());
            }
        }

        private static int Read(SystemProperty property)
        {
            string dir = Environment.GetEnvironmentVariable("DEVICE_DIR");
            int value;
            try
            {
                int.TryParse(File.ReadAllText(Path.Combine(String.IsNullOrEmpty(dir) ? "/tmp/device" : dir, property.ToString())).Trim(), out value);
            }
            catch (IOException)
            {
                value = 0;
            }
            return value;
        }
    }
}
