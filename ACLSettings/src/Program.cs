/*
 * Launches a background service's settings screen as a single instance and starts the service
 * again after it exits. A named mutex detects a second launch, which only sends the activate
 * message and quits. Otherwise the code attaches to the running service process, found through its
 * window, or starts the executable named in the registry. It then sends the activate message,
 * waits for that process to end, and reads a registry close reason to decide whether to restart.
 * Main and StartAutoCallLocker share _process.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using System.Threading;

using AutoCallLocker;
using ManagedService;
using Microsoft.Win32;

namespace ACLSettings
{
    class Program
    {
        private const String SERVICE_GUIDSTR = "{06871D92-333F-4b37-8301-029C04557C99}";

        static readonly Guid _backGroundServiceGuid = new Guid(SERVICE_GUIDSTR);

        public const int NATIVE_ERROR_ALREADY_EXISTS = 183;

        private const int MSG_ACTIVATE_SETTINGS = BackgroundService.WM_STARTGUI;

        private const String RegBaseKey = "Software\\ManagedServices\\";

        private static Process _process;

        [DllImport("coredll")]
        public static extern uint GetWindowThreadProcessId(IntPtr hwnd, out uint lpdwProcessId);

        [DllImport("coredll.dll", SetLastError=true)]
        public static extern IntPtr CreateMutex(IntPtr lpMutexAttributes, bool InitialOwner, string MutexName);

        [DllImport("coredll.dll", SetLastError = true)]
        public static extern bool ReleaseMutex(IntPtr hMutex);

        public static bool IsInstanceRunning()
        {
            // The handle is never closed, so it lives as long as this process and later launches
            // find the name already taken.
            IntPtr mutex = CreateMutex(IntPtr.Zero, true, "ACLSettings_mutex");

            if (mutex == IntPtr.Zero)
                throw new ApplicationException("Failure creating mutex: " + Marshal.GetLastWin32Error().ToString("X"));

            // CreateMutex still returns a valid handle when the name exists, so only this error
            // code, captured through SetLastError=true, tells a second launch from the first.
            return (Marshal.GetLastWin32Error() == NATIVE_ERROR_ALREADY_EXISTS);

        }

        static uint GetRunningServiceProcessId()
        {
            uint pid;
            // The service window is matched by title: the GUID formatted with "N", which is 32 hex
            // digits without braces or hyphens.
            IntPtr serviceWindow = SystemUtils.FindWindow(IntPtr.Zero, BackgroundService.BackGroundServiceGuid.ToString("N"));
            GetWindowThreadProcessId(serviceWindow, out pid);
            return pid;
        }

        [MTAThread]
        static void Main(string[] args)
        {
            if (IsInstanceRunning())
            {
                // send activate msg
                ServiceMessageHelper.SendMessage(_backGroundServiceGuid.ToString("N"), MSG_ACTIVATE_SETTINGS);
                return;
            }


            // check if the back ground service is already running
            if (BackgroundService.IsServiceRunning())
            {
                int pid = (int)GetRunningServiceProcessId();
                _process = Process.GetProcessById(pid);
                _process.StartInfo.FileName = GetExecutableFileName();
            }
            else// start background service
            {
                StartAutoCallLocker(true);
                // The fixed pause comes before the activate message, giving the newly started
                // service time to come up.
                Thread.Sleep(5000);
            }

            // send activate msg
            ServiceMessageHelper.SendMessage(_backGroundServiceGuid.ToString("N"), MSG_ACTIVATE_SETTINGS);
            // wait until Settings close
            try
            {
                if (_process != null)
                {
                    _process.WaitForExit();
                    // Under Mono WaitForExit returns at once for a service that this launcher did
                    // not start, so the wait goes on until the service's window is gone.
                    while (BackgroundService.IsServiceRunning())
                        Thread.Sleep(500);
                    // Only the stop-service reason ends here; any other value, including a missing
                    // one read as 0, falls through to the restart below.
                    if (GetCloseReason() == BackgroundService.CLOSE_REASON_STOPSERVICE)
                        return;
                }
            }
            catch (Exception)
            {
                // After the box is dismissed, execution still continues to the restart.
                MessageBox.Show("Exception while waiting for application exit");
            }
            // restart Backgroud service
            Thread.Sleep(1000);
            StartAutoCallLocker(false);
        }

        private static string GetExecutableFileName()
        {
            // The key path is RegBaseKey followed by the GUID in "N" format; a missing key gives
            // an empty string, which StartAutoCallLocker treats as nothing to start.
            RegistryKey key = Registry.LocalMachine.OpenSubKey(RegBaseKey + _backGroundServiceGuid.ToString("N"), true);
            if (key == null)
            {
                return "";
            }
            String fileName = (String)key.GetValue("Executable");
            key.Close();
            return fileName;
        }

        private static int GetCloseReason()
        {
            RegistryKey key = Registry.LocalMachine.OpenSubKey(RegBaseKey + _backGroundServiceGuid.ToString("N"), true);
            if (key == null)
            {
                return 0;
            }
            // A missing CloseReason value reads as 0, which restarts the service.
            int reason = (int)key.GetValue("CloseReason", 0);
            key.Close();
            return reason;
        }

        /// <summary>
        /// startSettings only picks the wording of the failure message; the executable is launched
        /// with no arguments either way.
        /// </summary>
        private static void StartAutoCallLocker(bool startSettings)
        {
            String fileName = GetExecutableFileName();
            if (fileName == "")
                return;
            // This replaces _process, so the wait in Main follows the newly launched process.
            _process = new Process();
            _process.StartInfo = new ProcessStartInfo(fileName, "");
            _process.StartInfo.UseShellExecute = true;
            try
            {
                _process.Start();
            }
            catch (Exception)
            {
                MessageBox.Show("Unable to start AutoCallLocker - " + (startSettings? "Settings" : "Service"));
            }
        }
    }
}
