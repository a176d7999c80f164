/*
 * Smooths light-sensor and accelerometer readings with a simple moving average over the last
 * Samples values, kept separately for each sensor. Update is the single entry point: it first
 * applies the requested window size, then pushes one reading into each sensor's queue and
 * recomputes that sensor's average from the previous average. While a queue holds no more than
 * Samples readings, the average grows as a running mean. After that, each new reading replaces the
 * oldest one in a running sum. The accelerometer path applies the same scalar arithmetic to x, y
 * and z separately.
 */
namespace AutoCallLocker
{
    using System;
    using System.Collections.Generic;
    using SamsungMobileSdk;

    public class Filter
    {
        /// <summary>
        /// Recent samples per sensor, oldest first; once warmed up each holds exactly Samples
        /// items, because every enqueue past that point is paired with a dequeue. The 40 is only
        /// the initial capacity, not a limit.
        /// </summary>
        readonly Queue<Accelerometer.Vector> _queueAcc;
        readonly Queue<float> _queueLight;

        /// <summary>
        /// Read back as the previous average on every update. Clearing the queues does not reset
        /// them, but the first sample after a clear replaces them outright because its weight for
        /// the previous average is zero.
        /// </summary>
        Accelerometer.Vector _movingAverageAccelerometer;
        float _movingAverageLightSensor;

        /// <summary>
        /// Both vector helpers write into and return this same field, so the accelerometer average
        /// is assigned from it rather than from a fresh vector per call.
        /// </summary>
        Accelerometer.Vector _calculatedMovingAverage;

        /// <summary>
        /// The default of 5 is always overwritten by the constructor.
        /// </summary>
        private int _nSamples = 5;

        public Accelerometer.Vector MovingAverageAccelerometer
        {
            get { return _movingAverageAccelerometer; }
        }

        public float MovingAverageLightSensor
        {
            get { return _movingAverageLightSensor; }
        }


        /// <param name="nSamples"> Specifies the number of samples to use when computing the average</param>
        public Filter(int nSamples)
        {
            _queueAcc = new Queue<Accelerometer.Vector>(40);
            _queueLight = new Queue<float>(40);
            _calculatedMovingAverage = new Accelerometer.Vector();
            _nSamples = nSamples;
        }

        public int Samples
        {
            get
            {
                return _nSamples;
            }

            set
            {
                if (value == _nSamples)
                {
                    return;
                }

                // Both queues are dropped when the size changes, so samples gathered for the old
                // window are never dequeued against the new divisor; averaging restarts with a
                // warm-up.
                _queueAcc.Clear();
                _queueLight.Clear();

                _nSamples = value;
            }
        }

        /// <summary>
        /// Update filter values with new sensor values
        /// </summary>
        /// <param name="lightSensor">value in Lux</param>
        /// <param name="accelerometer">accelerometer values</param>
        /// <param name="samples"> filter size - number of samples to use when computing the average</param>
        public void Update(int lightSensor, Accelerometer.Vector accelerometer, int samples)
        {
            // The size is applied before the new readings are enqueued, so a size change clears
            // the queues first and the new readings become the first samples of the new window.
            Samples = samples; // might change filter size
            UpdateLightSensorValue(lightSensor);
            UpdateAccelerometerValue(accelerometer);
        }

        /// <summary>
        ///     Calculates the latest value for the filter.
        /// </summary>
        private void UpdateLightSensorValue(float newValue)
        {
            // A size of zero means pass-through. The queue is skipped because the averaging steps
            // below divide by Samples.
            if (Samples == 0)
            {
                _movingAverageLightSensor = newValue;
                return;
            }

            _queueLight.Enqueue(newValue);

            // Warm-up: with Samples 3 and readings 3, 6, 9, the average goes 3, then (3*1+6)/2 =
            // 4.5, then (4.5*2+9)/3 = 6.
            if (_queueLight.Count <= Samples)
            {
                _movingAverageLightSensor = CalculateBeforeFilledQueue(newValue, MovingAverageLightSensor, _queueLight.Count);
                return;
            }

            // Steady state: a reading of 12 then dequeues the 3, giving (6*3 - 3 + 12)/3 = 9, the
            // mean of 6, 9 and 12.
            _movingAverageLightSensor = CalculateMovingAverage(newValue, _queueLight.Dequeue(), MovingAverageLightSensor);
        }

        /// <summary>
        ///     Calculates the latest value for the filter.
        /// </summary>
        private void UpdateAccelerometerValue(Accelerometer.Vector newValue)
        {
            if (Samples == 0)
            {
                _movingAverageAccelerometer = newValue;
                return;
            }

            _queueAcc.Enqueue(newValue);

            // Same warm-up and steady-state rules as the light sensor, applied to each axis.
            if (_queueAcc.Count <= Samples)
            {
                _movingAverageAccelerometer = CalculateBeforeFilledQueue(newValue, MovingAverageAccelerometer, _queueAcc.Count);
                return;
            }

            _movingAverageAccelerometer = CalculateMovingAverage(newValue, _queueAcc.Dequeue(), MovingAverageAccelerometer);
        }


        private Accelerometer.Vector CalculateMovingAverage(Accelerometer.Vector newValue, Accelerometer.Vector oldestValue, Accelerometer.Vector prvMovingAverage)
        {
            _calculatedMovingAverage.x = CalculateMovingAverage(newValue.x, oldestValue.x, prvMovingAverage.x);
            _calculatedMovingAverage.y = CalculateMovingAverage(newValue.y, oldestValue.y, prvMovingAverage.y);
            _calculatedMovingAverage.z = CalculateMovingAverage(newValue.z, oldestValue.z, prvMovingAverage.z);
            return _calculatedMovingAverage;
        }

        private Accelerometer.Vector CalculateBeforeFilledQueue(Accelerometer.Vector newValue, Accelerometer.Vector prvMovingAverage, int queueSize)
        {
            _calculatedMovingAverage.x = CalculateBeforeFilledQueue(newValue.x, prvMovingAverage.x, queueSize);
            _calculatedMovingAverage.y = CalculateBeforeFilledQueue(newValue.y, prvMovingAverage.y, queueSize);
            _calculatedMovingAverage.z = CalculateBeforeFilledQueue(newValue.z, prvMovingAverage.z, queueSize);
            return _calculatedMovingAverage;
        }

        // This serves to allow the filter to operate correctly while there are fewer samples (filter converges faster).
        private float CalculateBeforeFilledQueue(float newValue, float prvMovingAverage, int queueSize)
        {
            // Incremental mean: the old average stands for queueSize - 1 samples. With queueSize
            // 1, the previous average is multiplied by zero, so the result is just newValue.
            return (prvMovingAverage * (queueSize - 1) + newValue) / queueSize;
        }


        private float CalculateMovingAverage(float newValue, float oldestValue, float prvMovingAverage)
        {
            // Rebuilds the window sum from the previous average, swaps the oldest sample for the
            // newest, and divides again by the window size.
            float sums = prvMovingAverage * Samples;
            sums = sums - oldestValue + newValue;
            return sums / Samples;
        }
    }

}
