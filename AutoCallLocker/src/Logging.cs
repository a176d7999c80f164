/*
 * Shows diagnostics pushed in by the background service while the window is open. Light sensor raw
 * and filtered values are appended as lines. The accelerometer vector is shown with each axis in
 * degrees and its running minimum and maximum, and free debug lines are appended below. The Clear
 * button empties the three text boxes.
 */
using System;
using System.Windows.Forms;

namespace AutoCallLocker
{
    public partial class Logging : Form
    {
        /// <summary>
        /// Holds one axis in degrees (reading times 90, so 0.5 becomes 45) with the smallest and
        /// largest seen; Clear does not reset these.
        /// </summary>
        class Value
        {
            private double _min = double.MaxValue;
            public double Min { get { return _min; } }

            private double _max = double.MinValue;
            public double Max { get { return _max; } }

            private double _val;
            public double Val { get { return _val; } }

            public void Refresh(double newVal)
            {
                _val = newVal * 90;
                // Min and Max start past either end, so the first reading sets both.
                if (_val < this.Min)
                    _min = _val;
                if (_val > this.Max)
                    _max = _val;
            }

        }


        private Value _X = new Value();
        private Value _Y = new Value();
        private Value _Z = new Value();


        public Logging()
        {
            InitializeComponent();
        }

        public void SetDebugText(string debugText)
        {
            txtDebug.Text += debugText + "\r\n";
            SetTxtDebugCursorToTextEnd();
        }

        private void SetTxtSensorCursorToTextEnd()
        {
            txtSensor.SelectionStart = txtSensor.Text.Length + 1;
            txtSensor.ScrollToCaret();
        }

        private void SetTxtDebugCursorToTextEnd()
        {
            txtDebug.SelectionStart = txtDebug.Text.Length + 1;
            txtDebug.ScrollToCaret();
        }

        int _sensorVal;
        float _filteredSensorVal;

        public void RefreshLightSensorStatus(int sensorVal, float filteredSensorVal)
        {
            ///mak sure we doesn't render alot
            if (_sensorVal != sensorVal || _filteredSensorVal != filteredSensorVal)
            {
                txtSensor.Text += String.Format("val={0}, filtered={1}\r\n", sensorVal, filteredSensorVal);
            }
            // The last pair is stored after the check, so a line is added only when either value
            // differs from the previous call; since both start at 0, a first call with 0 and 0
            // adds nothing.
            _sensorVal = sensorVal;
            _filteredSensorVal = filteredSensorVal;
            SetTxtSensorCursorToTextEnd();
        }

        public void RefreshAccelerometerStatus(SamsungMobileSdk.Accelerometer.Vector accVector, SamsungMobileSdk.Accelerometer.Vector filteredVector)
        {

            _X.Refresh(accVector.x);
            _Y.Refresh(accVector.y);
            _Z.Refresh(accVector.z);

            // Unlike the light sensor box, this text is replaced on each call rather than
            // appended.
            txtAccelStatus.Text =
                String.Format(
                    "X:{0:F2}=F{1:F2}={2:F2}º Min={3:F2}º Max={4:F2}º \r\n" +
                    "Y:{5:F2}=F{6:F2}={7:F2}º Min={8:F2}º Max={9:F2}ºº\r\n" +
                    "Z:{10:F2}=F{11:F2}={12:F2}º Min={13:F2}º Max={14:F2}º",
                    accVector.x, filteredVector.x, _X.Val, _X.Min, _X.Max,
                    accVector.y, filteredVector.y, _Y.Val, _Y.Min, _Y.Max,
                    accVector.z, filteredVector.z, _Z.Val, _Z.Min, _Z.Max
                    );

        }

        private void btnClr_Click(object sender, EventArgs e)
        {
            txtAccelStatus.Text = "";
            txtSensor.Text = "";
            txtDebug.Text = "";
        }

    }
}
