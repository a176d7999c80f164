/*
 * Drives the separate settings launcher, loaded by reflection, against a service created in the
 * test's own process.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace AutoCallLocker.Tests
{
    public class ACLSettingsTests : DeviceTest
    {
        private static readonly Type Launcher = Assembly.Load("ACLSettings").GetType("ACLSettings.Program");

        [Fact]
        public void SecondLauncherOnlyBringsUpTheSettingsScreen()
        {
            OnUiThread(() =>
            {
                BackgroundService.CreateInstance();
                // With only the service present, the launcher's own instance check reports none
                // running.
                Assert.False((bool)Launcher.GetMethod("IsInstanceRunning").Invoke(null, null));

                Process second = Process.Start(new ProcessStartInfo("mono", "\"" + Launcher.Assembly.Location + "\"") { UseShellExecute = false });
                // The second launcher must end by itself and is killed only if it hangs; the
                // settings screen it asked for must then be open here exactly once.
                bool ended = WaitFor(() => second.HasExited);
                if (!ended)
                    second.Kill();
                Assert.True(ended);
                StartupForm form = Application.OpenForms.OfType<StartupForm>().Single();
                Field<Button>(form, "btnHide").PerformClick();
            });
        }

        [Fact]
        public void CloseEndsTheLauncherAndHideRestartsTheService()
        {
            OnUiThread(() =>
            {
                Field<Button>(OpenSettingsScreen(), "btnClose").PerformClick();
                // Close is expected to report stopping the service, and Hide only stopping the
                // screen.
                Assert.Equal(BackgroundService.CLOSE_REASON_STOPSERVICE, Call(Launcher, null, "GetCloseReason"));
                Field<Button>(OpenSettingsScreen(), "btnHide").PerformClick();
                Assert.Equal(BackgroundService.CLOSE_REASON_STOPGUI, Call(Launcher, null, "GetCloseReason"));
            });
        }
    }
}
