/*
 * Tests the call locker end to end through the device folder. Sensor and call-state files are
 * written and the UI thread is pumped. The results are then read back from the Touchlock registry
 * value, the device files, the settings file and the form controls. Helpers set a known lock
 * configuration, read saved settings from the XML file, simulate presses on spinners and find
 * which rows of a painted control hold bright pixels. Private fields and protected event methods
 * are reached by reflection through Field and Call.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using AutoCallLocker.SamsungMobileSdk;
using Microsoft.Win32;
using Xunit;

namespace AutoCallLocker.Tests
{
    public class AutoCallLockerTests : DeviceTest
    {
        /// <summary>
        /// Fixes every lock setting the tests rely on: accelerometer locking at 60 degrees, light
        /// sensor off, and a refresh time of 50 instead of the default 200. The sensors start at
        /// light 100 and y 0.1, a phone lying nearly flat, so nothing locks until a test tilts it.
        /// </summary>
        private static void UseDefaultLockSettings()
        {
            Settings.UseAccelerometer = true;
            Settings.UseLightSensor = false;
            Settings.KeepUnlocked = false;
            Settings.AccelerometerAngle = 60;
            Settings.LightIntensity = 20;
            Settings.Sensitivity = 20;
            Settings.StatusRefreshTime = 50;
            Settings.BlankScreenOnLock = true;
            Settings.ToggleSpeakerPhone = true;
            Settings.EnableHapticFeedback = true;
            Settings.HapticFeedbackTime = 20;
            Write("light", "100");
            Write("accelerometer", "0 0.1 0.9");
        }

        /// <summary>
        /// Reads the value attribute of the single add element with the given key; Single throws if
        /// the key is missing or duplicated.
        /// </summary>
        private static string SettingsValue(string key)
        {
            return XDocument.Load(SettingsFile).Descendants("add").Single(a => (string)a.Attribute("key") == key).Attribute("value").Value;
        }

        /// <summary>
        /// Simulates a left click at x, and a different releaseX releases the button elsewhere; in
        /// these tests x 80 steps a spinner up and x 10 steps it down.
        /// </summary>
        private static void Press(SpinCtrl spin, int x, int releaseX = -1)
        {
            Call(typeof(Control), spin, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x, 5, 0));
            Call(typeof(Control), spin, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, releaseX < 0 ? x : releaseX, 5, 0));
        }

        /// <summary>
        /// Paints the control into a bitmap and gives the rows that hold a bright pixel.
        /// </summary>
        private static int[] BrightRows(Control control)
        {
            using (Bitmap bitmap = new Bitmap(control.Width, control.Height))
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                // Only OnPaint is invoked, not OnPaintBackground, so the new bitmap keeps its
                // empty background under the control's own drawing; a pixel counts as bright above
                // 0.3.
                Call(typeof(Control), control, "OnPaint", new PaintEventArgs(g, control.ClientRectangle));
                return Enumerable.Range(0, bitmap.Height).Where(y => Enumerable.Range(0, bitmap.Width).Any(x => bitmap.GetPixel(x, y).GetBrightness() > 0.3f)).ToArray();
            }
        }

        [Fact]
        public void ServiceRegistersItselfWritesDefaultSettingsAndKeepsRunning()
        {
            string exe = typeof(BackgroundService).Assembly.Location;
            string ownDevice = DeviceDir;
            File.Delete(SettingsFile);
            // Removing the settings file and the service key means the asserts below can pass only
            // if the new process writes them itself.
            Registry.LocalMachine.DeleteSubKeyTree(ServiceKey, false);
            // A device folder of its own, so that only the started service's window is found.
            Environment.SetEnvironmentVariable("DEVICE_DIR", Path.Combine(DeviceDir, "service"));
            // The service runs as a separate mono process, so finally kills it whatever the
            // outcome.
            Process service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false });
            try
            {
                // The file must hold the closing configuration tag so that a half-written file
                // does not count, and the registry must name this very executable.
                Assert.True(WaitFor(() => BackgroundService.IsServiceRunning()
                    && File.Exists(SettingsFile) && File.ReadAllText(SettingsFile).Contains("</configuration>")
                    && Registry.LocalMachine.OpenSubKey(ServiceKey) != null
                    && exe.Equals(Registry.LocalMachine.OpenSubKey(ServiceKey).GetValue("Executable"))));
                // These are the defaults the service writes; 200 differs from the 50 that the lock
                // tests set.
                Assert.Equal("60", SettingsValue("AccelerometerAngle"));
                Assert.Equal("true", SettingsValue("UseAccelerometer"));
                Assert.Equal("200", SettingsValue("StatusRefreshTime"));
                Assert.False(service.HasExited);
            }
            finally
            {
                service.Kill();
                Environment.SetEnvironmentVariable("DEVICE_DIR", ownDevice);
            }
        }

        [Fact]
        public void CallLocksOnTiltAndLowLightUnlessAlwaysUnlockAndUnlocksWhenItEnds()
        {
            OnUiThread(() =>
            {
                UseDefaultLockSettings();
                BackgroundService.CreateInstance();
                File.Delete(Path.Combine(DeviceDir, "leds"));
                // Removing Touchlock first means the later waits see a value the service wrote
                // during this test.
                Registry.LocalMachine.OpenSubKey("System\\State\\", true).DeleteValue("Touchlock");
                // y 0.9 is the phone held upright; with a call in progress this must lock, idle
                // the power and turn the speaker off, then end the leds file with an ON followed
                // by an OFF entry.
                Write("accelerometer", "0 0.9 0.1");
                Write("PhoneCallTalking", "1");
                Assert.True(WaitFor(() => Touchlock == 1 && Read("power") == "idle" && Read("speaker") == "off"));
                Assert.True(WaitFor(() => Read("leds").EndsWith("11 ON\n11 OFF")));

                // Laying the phone down to y 0.2 unlocks, turns the power back on and switches the
                // speaker on.
                Write("accelerometer", "0 0.2 0.9");
                Assert.True(WaitFor(() => Touchlock == 0 && Read("power") == "on" && Read("speaker") == "on"));

                // With the light sensor on, light 2 is below the LightIntensity of 20 and locks
                // although the tilt alone would not; KeepUnlocked overrides that, and clearing it
                // locks again.
                Settings.UseLightSensor = true;
                Write("light", "2");
                Assert.True(WaitFor(() => Touchlock == 1));
                Settings.KeepUnlocked = true;
                Assert.True(WaitFor(() => Touchlock == 0));
                Settings.KeepUnlocked = false;
                Assert.True(WaitFor(() => Touchlock == 1));

                // Once the call ends the lock is released, and a later tilt with no call does not
                // relock, checked after 500 ms of pumping.
                Write("PhoneCallTalking", "0");
                Assert.True(WaitFor(() => Touchlock == 0 && Read("power") == "on"));
                Write("accelerometer", "0 0.9 0.1");
                Pump(500);
                Assert.Equal(0, Touchlock);
            });
        }

        [Fact]
        public void TestModeShowsTheLockWithoutTouchingTouchlock()
        {
            OnUiThread(() =>
            {
                UseDefaultLockSettings();
                StartupForm form = OpenSettingsScreen();
                Button test = Field<Button>(form, "btnTestSettings");
                Button indicator = Field<Button>(form, "btnLockedState");
                Write("accelerometer", "0 0.9 0.1");

                // Test mode applies the lock rule on the screen only: the indicator shows L when
                // tilted and U when flat, and the button leaves DarkGray while it runs, but
                // Touchlock stays 0.
                test.PerformClick();
                Assert.True(WaitFor(() => indicator.Text == " L " && test.BackColor != Color.DarkGray));
                Assert.Equal(0, Touchlock);
                Write("accelerometer", "0 0.2 0.9");
                Assert.True(WaitFor(() => indicator.Text == " U "));

                // A second click stops test mode: the colour returns to DarkGray and tilting no
                // longer changes the indicator.
                test.PerformClick();
                Assert.Equal(Color.DarkGray, test.BackColor);
                Write("accelerometer", "0 0.9 0.1");
                Pump(300);
                Assert.Equal(" U ", indicator.Text);
                Field<Button>(form, "btnHide").PerformClick();
            });
        }

        [Fact]
        public void SettingsScreenShowsStoredValuesChangesThemAtOnceAndSavesOnHide()
        {
            OnUiThread(() =>
            {
                Settings.KeepUnlocked = false;
                Settings.AccelerometerAngle = 89;
                Settings.Sensitivity = 1;
                StartupForm form = OpenSettingsScreen();
                TransparentCheckBox keepUnlocked = Field<TransparentCheckBox>(form, "cbKeepUnlocked");
                SpinCtrl angle = Field<SpinCtrl>(form, "spnAccelerometerAngle");
                SpinCtrl sensitivity = Field<SpinCtrl>(form, "spnSensitivity");
                Assert.False(keepUnlocked.Checked);
                Assert.Equal("89", angle.Text);

                // Checking the box updates Settings at once, before any save.
                keepUnlocked.CheckState = CheckState.Checked;
                Assert.True(Settings.KeepUnlocked);
                // From 89 the first up press reaches 90 and a second stays at 90, so 90 is the
                // ceiling; the down press returns to 89.
                Press(angle, 80);
                Assert.Equal(90, Settings.AccelerometerAngle);
                Press(angle, 80);
                Assert.Equal(90, Settings.AccelerometerAngle);
                Press(angle, 10);
                Assert.Equal(89, Settings.AccelerometerAngle);
                // Sensitivity 1 steps down to 0 and stays there, so 0 is the floor.
                Press(sensitivity, 10);
                Press(sensitivity, 10);
                Assert.Equal(0, Settings.Sensitivity);
                // A press at 80 released at 10 leaves sensitivity at 1 after 700 ms of pumping, a
                // single step up.
                Press(sensitivity, 80, 10);
                Pump(700);
                Assert.Equal(1, Settings.Sensitivity);

                // Hide closes the screen and writes the file with the changed values; the shared
                // settings are then reset for the other tests.
                Field<Button>(form, "btnHide").PerformClick();
                Assert.Empty(Application.OpenForms.OfType<StartupForm>());
                Assert.Equal("89", SettingsValue("AccelerometerAngle"));
                Assert.Equal("true", SettingsValue("KeepUnlocked"));
                Settings.KeepUnlocked = false;
                Settings.Sensitivity = 20;
            });
        }

        [Fact]
        public void QuestionMarkOpensAboutWhichClosesBackToTheSettingsScreen()
        {
            OnUiThread(() =>
            {
                StartupForm form = OpenSettingsScreen();
                About shown = null;
                // The label's click does not return until the dialog closes, so a timer started
                // before it fires inside the dialog's loop, finds the About form and presses its
                // OK.
                Timer closer = new Timer();
                closer.Interval = 100;
                closer.Tick += delegate
                {
                    closer.Stop();
                    shown = Application.OpenForms.OfType<About>().Single();
                    shown.AcceptButton.PerformClick();
                };
                closer.Start();

                Call(typeof(Control), Field<TransparentLabel>(form, "lblAbout"), "OnClick", EventArgs.Empty);
                Assert.NotNull(shown);
                Assert.Equal(DialogResult.OK, shown.DialogResult);
                Assert.Empty(Application.OpenForms.OfType<About>());
                Assert.True(form.Visible);
                Field<Button>(form, "btnHide").PerformClick();
            });
        }

        [Fact]
        public void LogButtonOpensTheLogWhichShowsSamplesAndLockChanges()
        {
            OnUiThread(() =>
            {
                UseDefaultLockSettings();
                // The log button shows only if debug controls are on when the screen opens;
                // turning the flag off afterwards does not hide it.
                Settings.ShowDebugControls = true;
                StartupForm form = OpenSettingsScreen();
                Settings.ShowDebugControls = false;
                Button log = Field<Button>(form, "btnLog");
                Assert.True(log.Visible);

                log.PerformClick();
                Logging logging = Application.OpenForms.OfType<Logging>().Single();
                TextBox sensor = Field<TextBox>(logging, "txtSensor");
                TextBox accel = Field<TextBox>(logging, "txtAccelStatus");
                TextBox debug = Field<TextBox>(logging, "txtDebug");
                Write("accelerometer", "0 0.9 0.1");
                Write("PhoneCallTalking", "1");
                Assert.True(WaitFor(() => debug.Text.Contains("Locked")));
                // The accelerometer line shows raw and filtered y and 81.00, which equals 0.90 ×
                // 90.
                Assert.Contains("val=46, filtered=46", sensor.Text);
                Assert.Contains("Y:0.90=F0.90=81.00", accel.Text);
                Write("PhoneCallTalking", "0");
                Assert.True(WaitFor(() => debug.Text.EndsWith("Unlocked\r\n")));

                // Clear empties all three log boxes.
                Field<Button>(logging, "btnClr").PerformClick();
                Assert.Equal("", debug.Text + sensor.Text + accel.Text);
                logging.Close();
                Field<Button>(form, "btnHide").PerformClick();
            });
        }

        [Fact]
        public void LabelsAndSpinnersWithoutABackgroundDrawTextAtTheTop()
        {
            OnUiThread(() =>
            {
                // A plain Form offers no IControlBackground image, so this checks drawing without
                // one: for both alignments the label's text must land in the top 25 of its 60
                // rows, and the spinner must draw something.
                Form plain = new Form();
                plain.BackColor = Color.Black;
                TransparentLabel label = new TransparentLabel();
                SpinCtrl spin = new SpinCtrl();
                label.Size = new Size(150, 60);
                label.ForeColor = Color.White;
                label.Text = "AutoCallLocker";
                spin.Size = new Size(100, 25);
                plain.Controls.Add(label);
                plain.Controls.Add(spin);
                foreach (ContentAlignment alignment in new[] { ContentAlignment.TopCenter, ContentAlignment.TopRight })
                {
                    label.TextAlign = alignment;
                    int[] rows = BrightRows(label);
                    Assert.NotEmpty(rows);
                    Assert.True(rows.Max() < 25);
                }
                Assert.NotEmpty(BrightRows(spin));
                plain.Dispose();
            });
        }

        [Fact]
        public void SettingsReadBackWhatWasSavedAndRejectAShortFile()
        {
            // A save followed by a reload restores 45 after the in-memory value was put back; a
            // file holding a single key is rejected with false, and the saved text, written back,
            // loads again.
            int angle = Settings.AccelerometerAngle;
            Settings.AccelerometerAngle = 45;
            Settings.Save();
            string saved = File.ReadAllText(SettingsFile);
            Settings.AccelerometerAngle = angle;
            Assert.True((bool)Call(typeof(Settings), null, "LoadSettings"));
            Assert.Equal(45, Settings.AccelerometerAngle);

            File.WriteAllText(SettingsFile, "<configuration><appSettings><add key=\"LoadOnSystemStart\" value=\"false\" /></appSettings></configuration>");
            Assert.False((bool)Call(typeof(Settings), null, "LoadSettings"));
            File.WriteAllText(SettingsFile, saved);
            Assert.True((bool)Call(typeof(Settings), null, "LoadSettings"));
            Settings.AccelerometerAngle = angle;
        }

        [Fact]
        public void FilterAveragesTheLastSamplesAndRestartsWhenTheSizeChanges()
        {
            // With a window of 3, light 10, 20, 30 averages 20 and y 0.1, 0.2, 0.3 averages 0.2;
            // adding 40 drops 10, giving 30 and 0.3.
            Filter filter = new Filter(3);
            Accelerometer.Vector v = new Accelerometer.Vector();
            foreach (int light in new[] { 10, 20, 30 })
            {
                v.y = light / 100f;
                filter.Update(light, v, 3);
            }
            Assert.Equal(20f, filter.MovingAverageLightSensor, 3);
            Assert.Equal(0.2f, filter.MovingAverageAccelerometer.y, 3);
            v.y = 0.4f;
            filter.Update(40, v, 3);
            Assert.Equal(30f, filter.MovingAverageLightSensor, 3);
            Assert.Equal(0.3f, filter.MovingAverageAccelerometer.y, 3);

            // A new size restarts the average: with size 2 only 50 counts, and size 0 still yields
            // the latest sample, 7.
            filter.Update(50, v, 2);
            Assert.Equal(50f, filter.MovingAverageLightSensor, 3);
            filter.Update(7, v, 0);
            Assert.Equal(7f, filter.MovingAverageLightSensor, 3);
        }
    }
}
