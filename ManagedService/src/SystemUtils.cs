using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

namespace ManagedService
{
    /// <summary>
    /// Calls into the phone's system: its windows, its keyboard and the programs started with it.
    /// </summary>
    public static class SystemUtils
    {
        private const int KEYEVENTF_KEYUP = 0x0002;
        private const int CSIDL_STARTUP = 0x0007;
        private const int MAX_PATH = 260;

        [DllImport("coredll.dll")]
        public static extern IntPtr FindWindow(IntPtr lpClassName, string lpWindowName);

        [DllImport("coredll.dll")]
        private static extern void keybd_event(byte bVk, byte bScan, int dwFlags, int dwExtraInfo);

        [DllImport("coredll.dll")]
        private static extern bool SHGetSpecialFolderPath(IntPtr hwndOwner, StringBuilder lpszPath, int nFolder, bool fCreate);

        [DllImport("coredll.dll")]
        private static extern bool SHCreateShortcut(string szShortcut, string szTarget);

        /// <summary>
        /// Presses and releases the key, which the phone counts as user activity.
        /// </summary>
        public static void SendKey(Keys key)
        {
            keybd_event((byte)key, 0, 0, 0);
            keybd_event((byte)key, 0, KEYEVENTF_KEYUP, 0);
        }

        /// <summary>
        /// Puts an entry named name in the phone's StartUp folder that starts the calling program's
        /// executable with the phone.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void CreateAutoStartEntry(string name)
        {
            SHCreateShortcut(GetAutoStartEntryPath(name), Assembly.GetCallingAssembly().Location);
        }

        public static void DeleteAutoStartEntry(string name)
        {
            File.Delete(GetAutoStartEntryPath(name));
        }

        private static string GetAutoStartEntryPath(string name)
        {
            StringBuilder startUp = new StringBuilder(MAX_PATH);
            SHGetSpecialFolderPath(IntPtr.Zero, startUp, CSIDL_STARTUP, true);
            return Path.Combine(startUp.ToString(), name + ".lnk");
        }
    }
}
