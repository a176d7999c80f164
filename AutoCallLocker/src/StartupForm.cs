/*
 * Settings screen for the background service. On Load it copies every value from Settings into the
 * check boxes and spin controls, and each control's change handler writes straight back to
 * Settings. Settings are saved to storage only by Hide and Close. The Test button toggles the
 * service's test mode and, while it is on, a UI timer makes the button blink. Hide and Close both
 * call OnStartupFormClosing, passing false and true respectively, before closing the form. The
 * Closed handler then calls Quit on the service.
 */
namespace AutoCallLocker
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Drawing;
    using ManagedService;

    public class StartupForm : FormBase
    {
        /// <summary>
        /// A Windows Forms timer, so its ticks run on the UI thread and may touch the button
        /// directly.
        /// </summary>
        private System.Windows.Forms.Timer _updateTestButtonTimer = new System.Windows.Forms.Timer();
        private readonly BackgroundService _backGroundService;

        #region Controls

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnLog;
        private TransparentCheckBox cbKeepUnlocked;
        private TransparentCheckBox cbUseLightSensor;
        private TransparentCheckBox cbUseAccelerometer;
        private TransparentLabel lblAngle;
        private System.Windows.Forms.Button btnLockedState;
        private System.Windows.Forms.Button btnTestSettings;
        private SpinCtrl spnAccelerometerAngle;
        private SpinCtrl spnLightIntensity;
        private TransparentLabel lblLightSensorLevel;
        private System.Windows.Forms.Button btnClose;
        private TransparentCheckBox cbHapticFeedback;
        private TransparentCheckBox cbLoadOnsystemStart;
        private System.Windows.Forms.Button btnHide;
        private TransparentLabel lblTitle;
        private TransparentLabel lblCreator;
        private TransparentLabel lblMail;
        private TransparentCheckBox cbBlankScreenOnLock;
        private SpinCtrl spnSensitivity;
        private TransparentLabel lblSensitivity;
        private TransparentCheckBox cbToggleSpeakerPhone;
        private TransparentLabel lblSamsung;
        private TransparentLabel lblAbout;

        #endregion

        #region Constructor
        public StartupForm(BackgroundService backGroundService)
        {
            _backGroundService = backGroundService;

            InitializeComponent();
            // The spin controls exist only after InitializeComponent, so their Changed handlers
            // are attached here rather than in the designer code.
            spnAccelerometerAngle.Changed += new AutoCallLocker.SpinCtrl.ChangedEventHandler(SpnAccelerometerAngleChanged);
            spnLightIntensity.Changed += new AutoCallLocker.SpinCtrl.ChangedEventHandler(SpnLightIntensityChanged);
            spnSensitivity.Changed += new AutoCallLocker.SpinCtrl.ChangedEventHandler(SpnSensitivityChanged);
        }

        #endregion

        #region Windows Form Designer generated code

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btnLog = new System.Windows.Forms.Button();
            this.cbKeepUnlocked = new AutoCallLocker.TransparentCheckBox();
            this.cbUseLightSensor = new AutoCallLocker.TransparentCheckBox();
            this.cbUseAccelerometer = new AutoCallLocker.TransparentCheckBox();
            this.lblAngle = new AutoCallLocker.TransparentLabel();
            this.btnLockedState = new System.Windows.Forms.Button();
            this.btnTestSettings = new System.Windows.Forms.Button();
            this.lblLightSensorLevel = new AutoCallLocker.TransparentLabel();
            this.btnClose = new System.Windows.Forms.Button();
            this.cbHapticFeedback = new AutoCallLocker.TransparentCheckBox();
            this.cbLoadOnsystemStart = new AutoCallLocker.TransparentCheckBox();
            this.btnHide = new System.Windows.Forms.Button();
            this.lblTitle = new AutoCallLocker.TransparentLabel();
            this.lblCreator = new AutoCallLocker.TransparentLabel();
            this.lblMail = new AutoCallLocker.TransparentLabel();
            this.cbBlankScreenOnLock = new AutoCallLocker.TransparentCheckBox();
            this.lblSensitivity = new AutoCallLocker.TransparentLabel();
            this.spnSensitivity = new AutoCallLocker.SpinCtrl();
            this.spnLightIntensity = new AutoCallLocker.SpinCtrl();
            this.spnAccelerometerAngle = new AutoCallLocker.SpinCtrl();
            this.cbToggleSpeakerPhone = new AutoCallLocker.TransparentCheckBox();
            this.lblSamsung = new AutoCallLocker.TransparentLabel();
            this.lblAbout = new AutoCallLocker.TransparentLabel();
            this.SuspendLayout();
            // 
            // btnLog
            // 
            this.btnLog.Location = new System.Drawing.Point(15, 360);
            this.btnLog.Name = "btnLog";
            this.btnLog.Size = new System.Drawing.Size(60, 20);
            this.btnLog.TabIndex = 5;
            this.btnLog.Text = "Log";
            this.btnLog.Click += new System.EventHandler(this.btnLog_Click);
            // 
            // cbKeepUnlocked
            // 
            this.cbKeepUnlocked.ForeColor = System.Drawing.Color.White;
            this.cbKeepUnlocked.Location = new System.Drawing.Point(6, 69);
            this.cbKeepUnlocked.Name = "cbKeepUnlocked";
            this.cbKeepUnlocked.Size = new System.Drawing.Size(204, 20);
            this.cbKeepUnlocked.TabIndex = 7;
            this.cbKeepUnlocked.Text = "Always unlock";
            this.cbKeepUnlocked.CheckStateChanged += new System.EventHandler(this.cbKeepUnlocked_CheckStateChanged);
            // 
            // cbUseLightSensor
            // 
            this.cbUseLightSensor.ForeColor = System.Drawing.Color.White;
            this.cbUseLightSensor.Location = new System.Drawing.Point(6, 195);
            this.cbUseLightSensor.Name = "cbUseLightSensor";
            this.cbUseLightSensor.Size = new System.Drawing.Size(144, 20);
            this.cbUseLightSensor.TabIndex = 8;
            this.cbUseLightSensor.Text = "Use lightsensor";
            this.cbUseLightSensor.CheckStateChanged += new System.EventHandler(this.cbUseLightSensor_CheckStateChanged);
            // 
            // cbUseAccelerometer
            // 
            this.cbUseAccelerometer.Checked = true;
            this.cbUseAccelerometer.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbUseAccelerometer.ForeColor = System.Drawing.Color.White;
            this.cbUseAccelerometer.Location = new System.Drawing.Point(7, 145);
            this.cbUseAccelerometer.Name = "cbUseAccelerometer";
            this.cbUseAccelerometer.Size = new System.Drawing.Size(144, 20);
            this.cbUseAccelerometer.TabIndex = 10;
            this.cbUseAccelerometer.Text = "Use Accelerometer";
            this.cbUseAccelerometer.CheckStateChanged += new System.EventHandler(this.cbUseAccelerometer_CheckStateChanged);
            // 
            // lblAngle
            // 
            this.lblAngle.BackColor = System.Drawing.Color.Black;
            this.lblAngle.ForeColor = System.Drawing.Color.White;
            this.lblAngle.Location = new System.Drawing.Point(77, 168);
            this.lblAngle.Name = "lblAngle";
            this.lblAngle.Size = new System.Drawing.Size(56, 20);
            this.lblAngle.TabIndex = 84;
            this.lblAngle.Text = "Angle:";
            // 
            // btnLockedState
            // 
            this.btnLockedState.BackColor = System.Drawing.Color.DarkSeaGreen;
            this.btnLockedState.ForeColor = System.Drawing.Color.Black;
            this.btnLockedState.Location = new System.Drawing.Point(216, 3);
            this.btnLockedState.Name = "btnLockedState";
            this.btnLockedState.Size = new System.Drawing.Size(20, 19);
            this.btnLockedState.TabIndex = 14;
            this.btnLockedState.Text = " U ";
            // 
            // btnTestSettings
            // 
            this.btnTestSettings.BackColor = System.Drawing.Color.DarkGray;
            this.btnTestSettings.Location = new System.Drawing.Point(82, 335);
            this.btnTestSettings.Name = "btnTestSettings";
            this.btnTestSettings.Size = new System.Drawing.Size(77, 22);
            this.btnTestSettings.TabIndex = 16;
            this.btnTestSettings.Text = "Test";
            this.btnTestSettings.Click += new System.EventHandler(this.btnTestSettings_Click);
            // 
            // lblLightSensorLevel
            // 
            this.lblLightSensorLevel.BackColor = System.Drawing.Color.Black;
            this.lblLightSensorLevel.ForeColor = System.Drawing.Color.White;
            this.lblLightSensorLevel.Location = new System.Drawing.Point(78, 221);
            this.lblLightSensorLevel.Name = "lblLightSensorLevel";
            this.lblLightSensorLevel.Size = new System.Drawing.Size(56, 20);
            this.lblLightSensorLevel.TabIndex = 83;
            this.lblLightSensorLevel.Text = "Intensity:";
            // 
            // btnClose
            // 
            this.btnClose.BackColor = System.Drawing.Color.DarkGray;
            this.btnClose.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.btnClose.Location = new System.Drawing.Point(2, 335);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(77, 22);
            this.btnClose.TabIndex = 49;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // cbHapticFeedback
            // 
            this.cbHapticFeedback.ForeColor = System.Drawing.Color.White;
            this.cbHapticFeedback.Location = new System.Drawing.Point(6, 261);
            this.cbHapticFeedback.Name = "cbHapticFeedback";
            this.cbHapticFeedback.Size = new System.Drawing.Size(204, 20);
            this.cbHapticFeedback.TabIndex = 52;
            this.cbHapticFeedback.Text = "Haptic feedback";
            this.cbHapticFeedback.CheckStateChanged += new System.EventHandler(this.cbHapticFeedback_CheckStateChanged);
            // 
            // cbLoadOnsystemStart
            // 
            this.cbLoadOnsystemStart.ForeColor = System.Drawing.Color.White;
            this.cbLoadOnsystemStart.Location = new System.Drawing.Point(6, 41);
            this.cbLoadOnsystemStart.Name = "cbLoadOnsystemStart";
            this.cbLoadOnsystemStart.Size = new System.Drawing.Size(204, 22);
            this.cbLoadOnsystemStart.TabIndex = 55;
            this.cbLoadOnsystemStart.Text = "Load on systemstart";
            this.cbLoadOnsystemStart.CheckStateChanged += new System.EventHandler(this.cbLoadOnsystemStart_CheckStateChanged);
            // 
            // btnHide
            // 
            this.btnHide.BackColor = System.Drawing.Color.DarkGray;
            this.btnHide.ForeColor = System.Drawing.Color.FromArgb(0, 0, 0);
            this.btnHide.Location = new System.Drawing.Point(162, 335);
            this.btnHide.Name = "btnHide";
            this.btnHide.Size = new System.Drawing.Size(77, 22);
            this.btnHide.TabIndex = 58;
            this.btnHide.Text = "Hide";
            this.btnHide.Click += new System.EventHandler(this.btnHide_Click);
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lblTitle.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblTitle.Location = new System.Drawing.Point(45, -2);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(149, 23);
            this.lblTitle.TabIndex = 82;
            this.lblTitle.Text = "AutoCallLocker";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblCreator
            // 
            this.lblCreator.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold);
            this.lblCreator.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblCreator.Location = new System.Drawing.Point(3, 361);
            this.lblCreator.Name = "lblCreator";
            this.lblCreator.Size = new System.Drawing.Size(237, 20);
            this.lblCreator.TabIndex = 80;
            this.lblCreator.Text = "Created by Sam Writer";
            this.lblCreator.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblMail
            // 
            this.lblMail.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.lblMail.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblMail.Location = new System.Drawing.Point(3, 381);
            this.lblMail.Name = "lblMail";
            this.lblMail.Size = new System.Drawing.Size(237, 15);
            this.lblMail.TabIndex = 79;
            this.lblMail.Text = "sam.writer@mail.example";
            this.lblMail.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // cbBlankScreenOnLock
            // 
            this.cbBlankScreenOnLock.ForeColor = System.Drawing.Color.White;
            this.cbBlankScreenOnLock.Location = new System.Drawing.Point(6, 284);
            this.cbBlankScreenOnLock.Name = "cbBlankScreenOnLock";
            this.cbBlankScreenOnLock.Size = new System.Drawing.Size(204, 20);
            this.cbBlankScreenOnLock.TabIndex = 61;
            this.cbBlankScreenOnLock.Text = "Blank screen when locked";
            this.cbBlankScreenOnLock.CheckStateChanged += new System.EventHandler(this.cbBlankScreenOnLock_CheckStateChanged);
            // 
            // lblSensitivity
            // 
            this.lblSensitivity.BackColor = System.Drawing.Color.Black;
            this.lblSensitivity.ForeColor = System.Drawing.Color.White;
            this.lblSensitivity.Location = new System.Drawing.Point(6, 98);
            this.lblSensitivity.Name = "lblSensitivity";
            this.lblSensitivity.Size = new System.Drawing.Size(69, 20);
            this.lblSensitivity.TabIndex = 78;
            this.lblSensitivity.Text = "Sensitivity :";
            // 
            // spnSensitivity
            // 
            this.spnSensitivity.BackColor = System.Drawing.Color.Black;
            this.spnSensitivity.ForeColor = System.Drawing.Color.White;
            this.spnSensitivity.Location = new System.Drawing.Point(75, 95);
            this.spnSensitivity.Name = "spnSensitivity";
            this.spnSensitivity.Size = new System.Drawing.Size(75, 20);
            this.spnSensitivity.TabIndex = 69;
            // 
            // spnLightIntensity
            // 
            this.spnLightIntensity.BackColor = System.Drawing.Color.Black;
            this.spnLightIntensity.ForeColor = System.Drawing.Color.White;
            this.spnLightIntensity.Location = new System.Drawing.Point(135, 216);
            this.spnLightIntensity.Name = "spnLightIntensity";
            this.spnLightIntensity.Size = new System.Drawing.Size(75, 20);
            this.spnLightIntensity.TabIndex = 47;
            // 
            // spnAccelerometerAngle
            // 
            this.spnAccelerometerAngle.BackColor = System.Drawing.Color.Black;
            this.spnAccelerometerAngle.ForeColor = System.Drawing.Color.White;
            this.spnAccelerometerAngle.Location = new System.Drawing.Point(135, 162);
            this.spnAccelerometerAngle.Name = "spnAccelerometerAngle";
            this.spnAccelerometerAngle.Size = new System.Drawing.Size(75, 20);
            this.spnAccelerometerAngle.TabIndex = 45;
            // 
            // cbToggleSpeakerPhone
            // 
            this.cbToggleSpeakerPhone.ForeColor = System.Drawing.Color.White;
            this.cbToggleSpeakerPhone.Location = new System.Drawing.Point(6, 307);
            this.cbToggleSpeakerPhone.Name = "cbToggleSpeakerPhone";
            this.cbToggleSpeakerPhone.Size = new System.Drawing.Size(204, 20);
            this.cbToggleSpeakerPhone.TabIndex = 77;
            this.cbToggleSpeakerPhone.Text = "Toggle Speakerphone";
            this.cbToggleSpeakerPhone.CheckStateChanged += new System.EventHandler(this.cbToggleSpeakerPhone_CheckStateChanged);
            // 
            // lblSamsung
            // 
            this.lblSamsung.Font = new System.Drawing.Font("Tahoma", 7F, System.Drawing.FontStyle.Regular);
            this.lblSamsung.ForeColor = System.Drawing.Color.RoyalBlue;
            this.lblSamsung.Location = new System.Drawing.Point(45, 20);
            this.lblSamsung.Name = "lblSamsung";
            this.lblSamsung.Size = new System.Drawing.Size(154, 16);
            this.lblSamsung.TabIndex = 0;
            this.lblSamsung.Text = "Designed for Samsung Omnia I900";
            this.lblSamsung.TextAlign = System.Drawing.ContentAlignment.TopCenter;
            // 
            // lblAbout
            // 
            this.lblAbout.Font = new System.Drawing.Font("Tahoma", 14F, System.Drawing.FontStyle.Bold);
            this.lblAbout.ForeColor = System.Drawing.Color.DarkSlateBlue;
            this.lblAbout.Location = new System.Drawing.Point(7, 3);
            this.lblAbout.Name = "lblAbout";
            this.lblAbout.Size = new System.Drawing.Size(20, 19);
            this.lblAbout.TabIndex = 85;
            this.lblAbout.Text = "?";
            this.lblAbout.Click += new System.EventHandler(this.lblAbout_Click);
            // 
            // StartupForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.Color.Black;
            this.ClientSize = new System.Drawing.Size(240, 400);
            this.Controls.Add(this.lblAbout);
            this.Controls.Add(this.lblSamsung);
            this.Controls.Add(this.cbToggleSpeakerPhone);
            this.Controls.Add(this.cbUseLightSensor);
            this.Controls.Add(this.lblSensitivity);
            this.Controls.Add(this.spnSensitivity);
            this.Controls.Add(this.cbBlankScreenOnLock);
            this.Controls.Add(this.lblMail);
            this.Controls.Add(this.lblCreator);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.btnHide);
            this.Controls.Add(this.cbLoadOnsystemStart);
            this.Controls.Add(this.cbHapticFeedback);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.lblLightSensorLevel);
            this.Controls.Add(this.spnLightIntensity);
            this.Controls.Add(this.spnAccelerometerAngle);
            this.Controls.Add(this.btnTestSettings);
            this.Controls.Add(this.btnLockedState);
            this.Controls.Add(this.lblAngle);
            this.Controls.Add(this.cbUseAccelerometer);
            this.Controls.Add(this.cbKeepUnlocked);
            this.Controls.Add(this.btnLog);
            this.Font = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Regular);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "StartupForm";
            this.Text = "Omnia - AutoCallLocker";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Closed += new System.EventHandler(this.StartupForm_Closed);
            this.Activated += new System.EventHandler(this.OnActivated);
            this.Load += new System.EventHandler(this.StartupForm_Load);
            this.Closing += new System.ComponentModel.CancelEventHandler(this.StartupForm_Closing);
            this.ResumeLayout(false);
        }

        #endregion

        #region Test Button

        private void StopTestButtonTimer()
        {
            _updateTestButtonTimer.Enabled = false;
            // Removing with a new delegate works because delegate equality compares target and
            // method. Without this removal, each start would add another handler and every tick
            // would step the colour several times.
            _updateTestButtonTimer.Tick -= new System.EventHandler(UpdateTestModeButtonTick);
        }

        private void StartTestButtonTimer()
        {
            // Stopping first guarantees that exactly one Tick handler is attached after the +=
            // below.
            if (_updateTestButtonTimer.Enabled)
            {
                StopTestButtonTimer();
            }

            _updateTestButtonTimer.Interval = 300;
            _updateTestButtonTimer.Tick += new EventHandler(UpdateTestModeButtonTick);
            _updateTestButtonTimer.Enabled = true;
        }

        private void UpdateTestModeButtonTick(Object sender, EventArgs e)
        {
            UpdateTestModeButton();
            // Processes pending messages so the colour change is painted promptly.
            Application.DoEvents();
        }

        #endregion

        #region Event handler

        private void StartupForm_Load(object sender, EventArgs e)
        {
            // Debug mode shows the Log button and hides the creator labels; they occupy roughly
            // the same spot at the bottom of the form.
            this.ShowDebugControls(Settings.ShowDebugControls);
            this.cbHapticFeedback.Checked = Settings.EnableHapticFeedback;
            this.cbLoadOnsystemStart.Checked = Settings.LoadOnSystemStart;
            this.cbBlankScreenOnLock.Checked = Settings.BlankScreenOnLock;
            this.cbToggleSpeakerPhone.Checked = Settings.ToggleSpeakerPhone;
            this.cbUseLightSensor.Checked = Settings.UseLightSensor;
            this.cbUseAccelerometer.Checked = Settings.UseAccelerometer;
            this.cbKeepUnlocked.Checked = Settings.KeepUnlocked;

            spnLightIntensity.Value = Settings.LightIntensity;
            spnLightIntensity.Maximum = Settings.LightIntensityMax;
            spnLightIntensity.Minimum = Settings.LightIntensityMin;

            spnAccelerometerAngle.Value = Settings.AccelerometerAngle;
            spnAccelerometerAngle.Maximum = Settings.AccelerometerAngleMax;
            spnAccelerometerAngle.Minimum = Settings.AccelerometerAngleMin;

            spnSensitivity.Value = Settings.Sensitivity;
            spnSensitivity.Maximum = Settings.SensitivityMax;
            spnSensitivity.Minimum = Settings.SensitivityMin;

            // The form always starts out showing the unlocked state; the service can change it
            // later through UpdateLockedStatusGUI.
            this.UpdateLockedStatusGUI(false);
        }

        private void ShowDebugControls(bool state)
        {
            btnLog.Visible = state;
            lblMail.Visible = !state;
            lblCreator.Visible = !state;
        }

        /// <summary>
        /// Update the status button base on current locked status
        /// </summary>
        /// <param name="locked"></param>
        public void UpdateLockedStatusGUI(bool locked)
        {
            if (locked)
            {
                this.btnLockedState.BackColor = System.Drawing.Color.Firebrick;
                this.btnLockedState.Text = " L ";
            }
            else
            {
                this.btnLockedState.BackColor = System.Drawing.Color.DarkSeaGreen;
                this.btnLockedState.Text = " U ";
            }
        }

        private void btnLog_Click(object sender, EventArgs e)
        {
            // Each click creates a new log window and stores it on the service in place of the
            // previous one.
            _backGroundService.Logging = new Logging();
            _backGroundService.Logging.Show();
        }


        private void UpdateTestModeButton()
        {
            Color lastColor = btnTestSettings.BackColor;

            if (_backGroundService.TestMode)
            {
                // Blink cycle: the first tick turns DarkGray into black, and each tick after that
                // adds 20 to blue (0, 20, ..., 240). At 260 blue wraps back to 0, giving 13
                // shades, about 3.9 s per cycle at 300 ms per tick.
                if (lastColor == Color.DarkGray)
                {
                    btnTestSettings.BackColor = Color.Black;
                }
                else
                {
                    int blue = lastColor.B + 20;
                    if (blue > 255)
                    {
                        blue = 0;
                    }
                    btnTestSettings.BackColor = Color.FromArgb(lastColor.R, lastColor.G, blue);
                }
            }
            else
            {
                // Outside test mode, the button is restored to its idle colour.
                if (btnTestSettings.BackColor != Color.DarkGray)
                {
                    btnTestSettings.BackColor = Color.DarkGray;
                }
            }
        }

        private void StartTestMode()
        {
            // The timer's first tick runs later on the UI thread, so TestMode is already true when
            // UpdateTestModeButton first reads it.
            StartTestButtonTimer();
            _backGroundService.TestMode = true;
        }

        private void StopTestMode()
        {
            // TestMode is cleared before the final explicit update. Once the timer has stopped,
            // that update is the only thing that puts the button back to DarkGray.
            _backGroundService.TestMode = false;
            StopTestButtonTimer();
            UpdateTestModeButton();
        }

        private void btnTestSettings_Click(object sender, EventArgs e)
        {
            if (!_backGroundService.TestMode)
            {
                StartTestMode();
            }
            else
            {
                StopTestMode();
            }
        }


        private void cbKeepUnlocked_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.KeepUnlocked = this.cbKeepUnlocked.Checked;
        }

        private void cbUseAccelerometer_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.UseAccelerometer = this.cbUseAccelerometer.Checked;
        }

        private void cbUseLightSensor_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.UseLightSensor = this.cbUseLightSensor.Checked;
        }

        private void cbHapticFeedback_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.EnableHapticFeedback = this.cbHapticFeedback.Checked;
        }

        private void SpnLightIntensityChanged(object sender, EventArgs e)
        {
            Settings.LightIntensity = this.spnLightIntensity.Value;
        }

        private void SpnAccelerometerAngleChanged(object sender, EventArgs e)
        {
            Settings.AccelerometerAngle = this.spnAccelerometerAngle.Value;
        }

        private void SpnSensitivityChanged(object sender, EventArgs e)
        {
            Settings.Sensitivity = this.spnSensitivity.Value;
        }

        private void cbLoadOnsystemStart_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.LoadOnSystemStart = this.cbLoadOnsystemStart.Checked;
            // The autostart entry is created or removed immediately, without waiting for
            // Settings.Save.
            if (Settings.LoadOnSystemStart)
            {
                SystemUtils.CreateAutoStartEntry("AutoCallLocker");
            }
            else
            {
                SystemUtils.DeleteAutoStartEntry("AutoCallLocker");
            }
        }

        private void cbBlankScreenOnLock_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.BlankScreenOnLock = this.cbBlankScreenOnLock.Checked;
        }
        private void btnHide_Click(object sender, EventArgs e)
        {
            if (_backGroundService.TestMode)
            {
                StopTestMode();
            }
            // Control handlers have changed Settings only in memory, so they are saved here before
            // the form goes away.
            Settings.Save();
            // Hide passes false and Close passes true; that flag is the only difference in what
            // each button tells the service.
            _backGroundService.OnStartupFormClosing(false);
            this.Close();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Settings.Save();
            _backGroundService.OnStartupFormClosing(true);
            this.Close();
        }

        private void OnActivated(object sender, EventArgs e)
        {
            // Every activation forces the form back to full screen.
            this.WindowState = FormWindowState.Maximized;
        }

        private void cbToggleSpeakerPhone_CheckStateChanged(object sender, EventArgs e)
        {
            Settings.ToggleSpeakerPhone = cbToggleSpeakerPhone.Checked;
        }

        private void StartupForm_Closed(object sender, EventArgs e)
        {
            // Runs after any close of this form, including the one triggered by Hide.
            _backGroundService.Quit();
        }

        private void lblAbout_Click(object sender, EventArgs e)
        {
           // ShowDialog blocks until the About box is dismissed, so it is safe to dispose it right
           // afterwards.
           var about = new About();
           about.ShowDialog();
           about.Dispose();
        }

        #endregion

        // Test mode should be unset when the program only hides the starup form
        private void StartupForm_Closing(object sender, CancelEventArgs e)
        {
            // This handler runs inside this.Close(). After Hide, test mode is already off, so only
            // Close or other close paths reach StopTestMode here.
            if (_backGroundService.TestMode)
            {
                StopTestMode();
            }  
        }
    }
}
