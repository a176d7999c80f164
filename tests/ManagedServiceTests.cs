/*
 * Tests message routing between ServiceApplication instances and the auto-start checkbox on the
 * settings screen, each inside an OnUiThread body. StartService registers a service under a new
 * GUID and records each registered message it handles as "msg:wparam:lparam".
 */
using System;
using System.Collections.Generic;
using System.IO;
using ManagedService;
using Xunit;
using Message = Microsoft.WindowsCE.Forms.Message;

namespace AutoCallLocker.Tests
{
    public class ManagedServiceTests : DeviceTest
    {
        private static ServiceApplication StartService(List<string> received)
        {
            ServiceApplication service = new ServiceApplication();
            service.ServiceGuid = Guid.NewGuid();
            service.RegisterService();
            // Only 6100 is registered, so the 6101 messages below check that unregistered numbers
            // are not handed on.
            service.RegisterMessage(6100);
            service.OnRegisteredMessage += delegate(ref Message m)
            {
                received.Add(m.Msg + ":" + m.WParam + ":" + m.LParam);
            };
            return service;
        }

        [Fact]
        public void SentAndPostedMessagesReachOnlyTheRegisteredHandlerOfThatService()
        {
            OnUiThread(() =>
            {
                List<string> first = new List<string>(), second = new List<string>();
                ServiceApplication service = StartService(first);
                ServiceApplication other = StartService(second);
                string guid = service.ServiceGuid.ToString("N");

                // The handler has already run when SendMessage returns, so the list is checked at
                // once.
                ServiceMessageHelper.SendMessage(guid, 6100, 7, 8);
                Assert.Equal(new[] { "6100:7:8" }, first);
                ServiceMessageHelper.PostMessage(guid, 6100);
                // A posted message waits in the queue until WaitFor pumps it; omitted wParam and
                // lParam arrive as 0.
                Assert.Single(first);
                Assert.True(WaitFor(() => first.Count == 2));
                Assert.Equal("6100:0:0", first[1]);

                ServiceMessageHelper.SendMessage(guid, 6101);
                ServiceMessageHelper.PostMessage(guid, 6101);
                // Sent to a GUID that no service has registered.
                ServiceMessageHelper.SendMessage(Guid.NewGuid().ToString("N"), 6100);
                // Gives any wrongly routed posted message time to arrive before the counts are
                // checked.
                Pump(300);
                Assert.Equal(2, first.Count);
                Assert.Empty(second);

                foreach (ServiceApplication s in new[] { service, other })
                {
                    // After Quit and then Run on each service, the test expects the handler to
                    // receive nothing more.
                    s.Quit();
                    s.Run();
                }
                ServiceMessageHelper.SendMessage(guid, 6100);
                Assert.Equal(2, first.Count);
            });
        }

        [Fact]
        public void LoadOnSystemStartBoxMakesAndRemovesTheAutoStartEntry()
        {
            OnUiThread(() =>
            {
                // Starting from false makes checking the box a real change.
                Settings.LoadOnSystemStart = false;
                StartupForm form = OpenSettingsScreen();
                string entry = Path.Combine(DeviceDir, "StartUp", "AutoCallLocker.lnk");
                TransparentCheckBox box = Field<TransparentCheckBox>(form, "cbLoadOnsystemStart");

                box.CheckState = System.Windows.Forms.CheckState.Checked;
                // The entry holds the path of the BackgroundService assembly, and the setting is
                // already true without any pumping.
                Assert.Equal(typeof(BackgroundService).Assembly.Location, File.ReadAllText(entry).Trim());
                Assert.True(Settings.LoadOnSystemStart);
                box.CheckState = System.Windows.Forms.CheckState.Unchecked;
                Assert.False(File.Exists(entry));
                Field<System.Windows.Forms.Button>(form, "btnHide").PerformClick();
            });
        }
    }
}
