/*
 * Runs as a registered managed service that, while a phone call is being talked, samples the light
 * sensor and accelerometer on a timer and sets or clears the Touchlock value under System\State
 * from their smoothed readings. The talking-state change starts and stops the sampling. Each tick
 * feeds the filter and decides lock or unlock. UpdateLockedStatus then drives speakerphone,
 * vibration, screen power, the startup form and the Logging window when the state changes. _locked
 * and _prvLockedState are shared across these steps, and in test mode lock decisions set _locked
 * without touching the registry.
 */
using System;
using Microsoft.WindowsMobile.Status;
using Microsoft.Win32;
using Microsoft.WindowsCE.Forms;
using System.Windows.Forms;

using AutoCallLocker.SamsungMobileSdk;
using ManagedService;

namespace AutoCallLocker
{
    public class BackgroundService : ServiceApplication
    {
        /// <summary>
        /// Setting it also writes the value as CloseReason under Software\ManagedServices\ plus the
        /// service GUID in N format (32 hex digits, no braces or dashes); if that key cannot be
        /// opened, only the field changes.
        /// </summary>
        public int CloseReason
        {
            get { return _closeReason; }
            set
            {
                _closeReason = value;
                RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\ManagedServices\\" + _backGroundServiceGuid.ToString("N"), true);
                if (key == null)
                {
                    return;
                }
                key.SetValue("CloseReason", value);
                key.Close();
            }
        }

        #region Constants
        public const int CLOSE_REASON_STOPSERVICE = 1;
        public const int CLOSE_REASON_STOPGUI = 2;
        public const int WM_STARTGUI = 6032;
        private const string SERVICE_GUIDSTR = "{06871D92-333F-4b37-8301-029C04557C99}";
        private static readonly Guid _backGroundServiceGuid = new Guid(SERVICE_GUIDSTR);
        #endregion

        #region Statics
        private static BackgroundService _service = null;
        public static Guid BackGroundServiceGuid { get { return _backGroundServiceGuid; } }

        /// <summary>
        /// Create and hold one instance
        /// </summary>
        /// <returns></returns>
        public static BackgroundService CreateInstance()
        {
            // Created lazily on the first call; later calls return the same object until the
            // finalizer clears the field.
            if (_service == null)
            {
                _service = new BackgroundService();
            }
            return _service;
        }

        /// <summary>
        /// Checks whether the service window exists
        /// </summary>
        /// <returns>true if the service is running</returns>
        public static bool IsServiceRunning()
        {
            IntPtr hWnd = SystemUtils.FindWindow(IntPtr.Zero, BackGroundServiceGuid.ToString("N"));
            if (hWnd == IntPtr.Zero)
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Registers the service under the fixed GUID and name, then registers WM_STARTGUI and
        /// hooks the handler that opens the startup form when that message arrives.
        /// </summary>
        public void RegisterBackgroundService()
        {
            ServiceGuid = BackGroundServiceGuid;
            ServiceName = "AutoCallLockerService";
            RegisterService();
            RegisterMessage(WM_STARTGUI);
            OnRegisteredMessage += BackgroundServiceOnRegisteredMessage;
        }

        /// <summary>
        /// Runs CleanUp so the screen, speakerphone and Touchlock value are restored, then clears
        /// the static so a later CreateInstance builds a new instance.
        /// </summary>
        ~BackgroundService()
        {
            CleanUp();
            _service = null;
        }

        public BackgroundService()
        {
            RegisterBackgroundService();
            // For example, a SensitivityMax of 10 and a Sensitivity of 7 give 3.
            _filter = new Filter(Settings.SensitivityMax - Settings.Sensitivity);
            _updateSampleTimer = new Timer();
            StartPhoneHandlers();

            // If a call is already being talked when the service starts, the talking handler is
            // run directly so sampling starts without waiting for a state change.
            _isTalking = SystemState.PhoneCallTalking;
            if (_isTalking)
            {
                this.StatePhoneTalkingChanged(null, null);
            }
        }

        public Accelerometer.Vector AccVector
        {
            get
            {
                Accelerometer.Vector accVector = new Accelerometer.Vector();
                Accelerometer.GetVector(ref accVector);
                return accVector;
            }
        }

        public int LightSensorVal
        {
            get
            {
                int illuminance = 0;
                LightSensor.LightSensorGetIlluminance(ref illuminance);
                // Illuminance is put on a log scale, ten times the natural log. For example, 100
                // becomes 46. A reading of 0 counts as 1, so darkness gives 0.
                return (int)(10 * Math.Log(Math.Max(illuminance, 1)));
            }
        }

        private bool _isTalking;
        private bool _locked;
        private bool _prvLockedState;
        private readonly Filter _filter;
        private bool _testMode;
        private readonly Timer _updateSampleTimer;

        #region properties
        public bool TestMode
        {
            get { return _testMode; }
            set
            {
                _testMode = value;
                if (_testMode)
                {
                    SetNewLockStatus(LightSensorVal, AccVector);
                    StartSampleTimer();
                    UpdateLockedStatus(true);
                }
                else
                {
                    StopSampleTimer();
                    UnlockPhone();
                    UpdateLockedStatus(true);
                }
            }
        }

        private StartupForm _startUpForm;

        /// <summary>
        /// The Log window opened from the settings screen; while it is open, the samples and the
        /// lock changes show there.
        /// </summary>
        public Logging Logging { get; set; }

        private bool IsLogging
        {
            get { return Logging != null && !Logging.IsDisposed; }
        }

        private int _closeReason;
        #endregion

        private static void StatePhoneActiveCountChanged(object sender, ChangeEventArgs args)
        {
            if (SystemState.PhoneActiveCallCount <= 0)
            {
                bool incomingCall = SystemState.PhoneIncomingCall;
            }
        }

        /// <summary>
        /// Only y is scaled by 90, so a reading of 0.5 gives 45 degrees; x and z keep their
        /// defaults, and MustLockOnAccelerometer reads only y.
        /// </summary>
        public static Accelerometer.Vector GetDegreeValues(Accelerometer.Vector accVector)
        {
            Accelerometer.Vector accDegreeVector = new Accelerometer.Vector();


            accDegreeVector.y = accVector.y * 90;
            return accDegreeVector;
        }

        /// <summary>
        /// Locks when the absolute y angle is at least Settings.AccelerometerAngle: with an angle
        /// of 40, y = -0.5 gives 45 and locks, while y = 0.4 gives 36 and does not.
        /// </summary>
        private static bool MustLockOnAccelerometer(Accelerometer.Vector accVector)
        {
            if (Math.Abs(GetDegreeValues(accVector).y) < Settings.AccelerometerAngle)
                return false;
            return true;
        }

        /// <summary>
        /// When talking starts, one sample is taken at once and the update is forced so the side
        /// effects run even if _locked did not change. When talking ends, sampling stops, the lock
        /// is cleared and the forced update restores speakerphone and screen.
        /// </summary>
        private void StatePhoneTalkingChanged(object sender, ChangeEventArgs args)
        {
            _isTalking = SystemState.PhoneCallTalking;
            if (_isTalking)
            {
                Fast();
                SetNewLockStatus(LightSensorVal, AccVector);
                StartSampleTimer();
                UpdateLockedStatus(true);
            }
            else
            {
                Slow();
                StopSampleTimer();
                UnlockPhone();
                UpdateLockedStatus(true);
            }
        }

        #region registry
        /// <summary>
        /// An unopenable key also counts as unlocked.
        /// </summary>
        private static bool GetLockedStatus()
        {
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("System\\State\\", false);
            if (rk == null)
            {
                return false;
            }
            // A missing Touchlock value, or one that is not an int, counts as unlocked.
            bool state = Equals(rk.GetValue("Touchlock"), 1);
            rk.Close();
            return state;
        }
        #endregion

        private static void KeepUnlocked()
        {
            SystemUtils.SendKey(Keys.NoName);
        }

        /// <summary>
        /// Returns whether the key could be opened and written, so callers change _locked only when
        /// the write happened.
        /// </summary>
        private static bool RegistrySetLock(bool state)
        {
            int val = state ? 1 : 0;
            RegistryKey rk = Registry.LocalMachine.OpenSubKey("System\\State\\", true);
            if (rk == null)
            {
                return false;
            }
            rk.SetValue("Touchlock", val, RegistryValueKind.DWord);
            rk.Close();
            return true;
        }

        /// <summary>
        /// Outside test mode the registry is cleared only when _locked says it is set. If the write
        /// fails, _locked stays true so a later sample tries again. KeepUnlocked runs on every
        /// non-test call, locked or not.
        /// </summary>
        private void UnlockPhone()
        {
            if (TestMode)
            {
                _locked = false;
                return;
            }
            if (_locked)
            {
                if (RegistrySetLock(false))
                {
                    _locked = false;
                }
            }
            KeepUnlocked();
        }

        /// <summary>
        /// _locked becomes true only after a successful registry write, so a failed write is
        /// retried on the next sample.
        /// </summary>
        private void LockPhone()
        {
            if (TestMode)
            {
                _locked = true;
                return;
            }
            if (!_locked)
            {
                if (RegistrySetLock(true))
                {
                    _locked = true;
                }
            }
        }

        #region Events
        SystemState _statePhoneTalking;
        SystemState _statePhoneActiveCount;

        /// <summary>
        /// Registers the phone handlers
        /// </summary>
        private void StartPhoneHandlers()
        {
            // Both monitors are kept in fields so StopPhoneHandlers can detach the same objects.
            _statePhoneTalking = new SystemState(SystemProperty.PhoneCallTalking, true);
            _statePhoneTalking.Changed += StatePhoneTalkingChanged;

            _statePhoneActiveCount = new SystemState(SystemProperty.PhoneActiveCallCount, true);
            _statePhoneActiveCount.Changed += StatePhoneActiveCountChanged;
        }

        /// <summary>
        /// Exceptions are swallowed, so if StartPhoneHandlers never created the monitors, the null
        /// fields do not make CleanUp throw.
        /// </summary>
        private void StopPhoneHandlers()
        {
            try
            {
                _statePhoneTalking.Changed -= StatePhoneTalkingChanged;
                _statePhoneActiveCount.Changed -= StatePhoneActiveCountChanged;
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region SampleTheSensor
        /// <summary>
        /// Stopping first when already running detaches RefreshSamples, so it stays attached once
        /// while the timer runs; the interval is re-read from Settings on each start.
        /// </summary>
        private void StartSampleTimer()
        {
            if (_updateSampleTimer.Enabled)
            {
                StopSampleTimer();
            }
            _updateSampleTimer.Interval = Settings.StatusRefreshTime;
            _updateSampleTimer.Enabled = true;
            _updateSampleTimer.Tick += RefreshSamples;
        }

        private void StopSampleTimer()
        {
            _updateSampleTimer.Enabled = false;
            _updateSampleTimer.Tick -= RefreshSamples;
        }
        #endregion

        /// <summary>
        /// Outside test mode, _locked is first refreshed from the registry so a lock change made
        /// elsewhere is seen before deciding; in test mode the last decision is kept.
        /// </summary>
        private void SetNewLockStatus(int lightSensor, Accelerometer.Vector accVector)
        {
            ///If no test mode then don't force locking status, get from device
            if (!TestMode)
            {
                _locked = GetLockedStatus();
            }

            ///If locking is not enabled at all then escape
            if (!Settings.UseAccelerometer && !Settings.UseLightSensor)
            {
                return;
            }

            // Feeds the filter on every sample. The window follows the current Sensitivity, with
            // the same SensitivityMax - Sensitivity rule as in the constructor.
            _filter.Update(lightSensor, accVector, Settings.SensitivityMax - Settings.Sensitivity);
            if (IsLogging)
            {
                Logging.RefreshLightSensorStatus(lightSensor, _filter.MovingAverageLightSensor);
                Logging.RefreshAccelerometerStatus(accVector, _filter.MovingAverageAccelerometer);
            }
            // Either sensor alone is enough to lock. With LightIntensity 30, a moving average of
            // 20 locks even when the tilt is below the angle, while an average of exactly 30 does
            // not lock on light.
            bool lockOnAccelerometer = false;
            if (Settings.UseAccelerometer)
            {
                lockOnAccelerometer = MustLockOnAccelerometer(_filter.MovingAverageAccelerometer);
            }
            bool lockOnLight = false;
            if ((Settings.UseLightSensor) && (_filter.MovingAverageLightSensor < Settings.LightIntensity))
            {
                lockOnLight = true;
            }
            if (lockOnAccelerometer||lockOnLight)
            {
                LockPhone();
            }
            else
            {
                UnlockPhone();
            }
            // Not forced, so the side effects run only when _locked differs from the last handled
            // state.
            UpdateLockedStatus(false);
        }

        /// <summary>
        /// Sensors are read on every tick; with KeepUnlocked set, the readings go unused and the
        /// phone is unlocked instead of evaluated.
        /// </summary>
        private void RefreshSamples(object sender, EventArgs e)
        {
            int lightSensorVal = LightSensorVal;
            Accelerometer.Vector accVector = AccVector;

            if (Settings.KeepUnlocked)
            {
                UnlockPhone();
                UpdateLockedStatus(false);
            }
            else
            {
                SetNewLockStatus(lightSensorVal, accVector);
            }
        }

        /// <summary>
        /// Does nothing unless BlankScreenOnLock is set, so CleanUp's screen restore is gated by it
        /// too.
        /// </summary>
        private static void EnableScreen(bool on)
        {
            if (Settings.BlankScreenOnLock)
            {
                if (on)
                {
                    OmniaPower.ScreenOn();
                }
                else
                {
                    OmniaPower.ScreenOff();
                }
            }
        }

        private static void EnableSpeakerPhone(bool on)
        {
            if (Settings.ToggleSpeakerPhone)
            {
                PhoneControl.EnableSpeakerPhone(on);
            }
        }

        /// <summary>
        /// Past the early return, the speakerphone is turned on when unlocked and off when locked,
        /// and the device vibrates if enabled. The screen is turned off when locked and on when
        /// unlocked, and the startup form and Logging window are told. Recording _prvLockedState
        /// last makes the next unforced call with the same _locked return early.
        /// </summary>
        private void UpdateLockedStatus(bool forced)
        {
            if (!forced && _prvLockedState == _locked)
                return;

            #region AutoSpeakerPhone
            EnableSpeakerPhone(!_locked);
            #endregion

            #region HapticFeedback
            if (Settings.EnableHapticFeedback)
            {
                Vibrator.Vibrate(Settings.HapticFeedbackTime);
            }
            #endregion

            #region Screen off/on
            EnableScreen(!_locked);
            #endregion

            #region Gui
            GuiUpdateLockedStatus(_locked);
            if (IsLogging)
            {
                Logging.SetDebugText(_locked ? "Locked" : "Unlocked");
            }
            #endregion

            _prvLockedState = _locked;
        }

        /// <summary>
        /// Restores the screen, turns speakerphone off and writes Touchlock 0 regardless of
        /// _locked, after detaching the phone monitors.
        /// </summary>
        private void CleanUp()
        {
            StopPhoneHandlers();
            EnableScreen(true);
            EnableSpeakerPhone(false);
            RegistrySetLock(false);
        }

        /// <summary>
        /// Other messages are ignored. The form is created once and reused while _startUpForm is
        /// set; OnStartupFormClosing clears it so the next WM_STARTGUI builds a new one.
        /// </summary>
        private void BackgroundServiceOnRegisteredMessage(ref Microsoft.WindowsCE.Forms.Message message)
        {
            switch (message.Msg)
            {
                case WM_STARTGUI:
                    {
                        if (_startUpForm == null)
                            _startUpForm = new StartupForm(this);

                        Fast();
                        _startUpForm.Show();
                    }
                    break;
            }
        }


        /// <summary>
        /// When closeService is true, CloseReason is written twice and ends as
        /// CLOSE_REASON_STOPSERVICE (1); otherwise it stays CLOSE_REASON_STOPGUI (2).
        /// </summary>
        public void OnStartupFormClosing(bool closeService)
        {
            _startUpForm = null;
            CloseReason = CLOSE_REASON_STOPGUI;
            if (closeService)
            {
                CloseReason = CLOSE_REASON_STOPSERVICE;
            }
        }

        public void GuiUpdateLockedStatus(bool locked)
        {
            if (_startUpForm != null)
            {
                _startUpForm.UpdateLockedStatusGUI(locked);
            }
        }
    }
}
