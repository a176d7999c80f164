/*
 * Gives each test run its own device folder and registry path under the temp directory, and one
 * background thread that runs queued actions in order. The static constructor makes the folder,
 * points the DEVICE_DIR and MONO_REGISTRY_PATH variables at it and starts the thread, and every
 * new test instance writes "0" to PhoneCallTalking. OnUiThread queues a test body onto that thread
 * and blocks until it ends. WaitFor and Pump handle messages only on the calling thread, so
 * windows made inside an OnUiThread body need those calls from that same body.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using AutoCallLocker;
using ManagedService;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AutoCallLocker.Tests
{
    /// <summary>
    /// Base of the tests: a device folder and a registry of their own, and one thread that owns
    /// every window and timer the tests make, as the service's thread does.
    /// </summary>
    public abstract class DeviceTest
    {
        protected static readonly string DeviceDir;
        /// <summary>
        /// Never marked complete, so the consuming loop waits for work for the life of the process;
        /// IsBackground keeps it from holding the process open.
        /// </summary>
        private static readonly BlockingCollection<Action> _uiWork = new BlockingCollection<Action>();

        static DeviceTest()
        {
            // The process id keeps two test processes running at once from sharing a folder.
            string root = Path.Combine(Path.GetTempPath(), "acl-tests-" + Process.GetCurrentProcess().Id);
            DeviceDir = Path.Combine(root, "device");
            Directory.CreateDirectory(DeviceDir);
            // These are set in the static constructor, so they are in place before any DeviceTest
            // instance exists.
            Environment.SetEnvironmentVariable("DEVICE_DIR", DeviceDir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(root, "registry"));
            Thread ui = new Thread(() => { foreach (Action work in _uiWork.GetConsumingEnumerable()) work(); });
            ui.IsBackground = true;
            ui.Start();
        }

        protected DeviceTest()
        {
            Write("PhoneCallTalking", "0");
        }

        /// <summary>
        /// Runs the test's body on the UI thread.
        /// </summary>
        protected static void OnUiThread(Action body)
        {
            // Written on the UI thread and read here only after done is set, so the wait orders
            // the write before the read.
            Exception error = null;
            using (ManualResetEvent done = new ManualResetEvent(false))
            {
                _uiWork.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                // A body that never returns leaves the calling test blocked here for good.
                done.WaitOne();
            }
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>
        /// Handles the thread's messages and timers until the condition holds, for at most ten seconds.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // If the condition already holds, this returns true without pumping; after ten seconds
            // it returns false rather than throwing.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        protected static void Pump(int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The result is ignored, so a request over 10000 ms pumps for only about ten seconds.
            WaitFor(() => watch.ElapsedMilliseconds >= milliseconds);
        }

        protected static void Write(string file, string text)
        {
            File.WriteAllText(Path.Combine(DeviceDir, file), text);
        }

        protected static string Read(string file)
        {
            string path = Path.Combine(DeviceDir, file);
            // A missing file reads as "", and Trim drops a trailing newline.
            return File.Exists(path) ? File.ReadAllText(path).Trim() : "";
        }

        protected static int Touchlock
        {
            get
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey("System\\State\\");
                // Reads 0 when the value is absent; the key itself must exist, as OpenSubKey gives
                // null otherwise.
                int touchlock = (int)key.GetValue("Touchlock", 0);
                key.Close();
                return touchlock;
            }
        }

        protected static string ServiceKey
        {
            get { return "Software\\ManagedServices\\" + BackgroundService.BackGroundServiceGuid.ToString("N"); }
        }

        protected static string SettingsFile
        {
            // Settings.xml is looked for next to the assembly that holds Settings.
            get { return Path.Combine(Path.GetDirectoryName(typeof(Settings).Assembly.Location), "Settings.xml"); }
        }

        /// <summary>
        /// Opens the settings screen as the launcher does, with message 6032 to the service.
        /// </summary>
        protected static StartupForm OpenSettingsScreen()
        {
            BackgroundService.CreateInstance();
            ServiceMessageHelper.SendMessage(BackgroundService.BackGroundServiceGuid.ToString("N"), BackgroundService.WM_STARTGUI);
            // Single throws unless exactly one StartupForm is open; the Pump after it lets queued
            // messages and timers run.
            StartupForm form = Application.OpenForms.OfType<StartupForm>().Single();
            Pump(100);
            return form;
        }

        protected static T Field<T>(object owner, string name)
        {
            // Finds non-public instance fields declared on the owner's runtime type.
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
        }

        protected static object Call(Type type, object owner, string method, params object[] args)
        {
            // Pass null as owner for a static method.
            return type.GetMethod(method, BindingFlags.Static | BindingFlags.Instance | BindingFlags.NonPublic).Invoke(owner, args);
        }
    }
}
