using MathNet.Numerics;
using System;

namespace DorvaTix.Lab.PowerSystems
{
    /// <summary>
    /// Extracts the phasor of a sampled signal over a sliding window of one period.
    /// </summary>
    public class PhasorExtractor
    {
        private const double mToDegrees = 180 / Math.PI;
        double mSqrt2OverN;
        double[] mCosProducts, mSinProducts;
        double mCosSum, mSinSum;
        int mWindowIndex;
        int mSamplesPerPeriod;
        float mFrequency;

        public float Frequency { get { return mFrequency; } }

        /// <summary>
        /// Create an instance of the phasor extractor.
        /// </summary>
        /// <param name="frequency">Frequency of the analyzed signal</param>
        /// <param name="samplingFrequency">Digitization frequency.</param>
        public PhasorExtractor(float frequency, int samplingFrequency)
        {
            mFrequency = frequency;
            // Floor makes the window a whole number of samples, so it only approximates one
            // period: 60 Hz sampled at 4000 Hz gives 66.67, which becomes 66. A sampling frequency
            // below the signal frequency gives zero, leaving empty arrays that AnalyzeLive cannot
            // index.
            mSamplesPerPeriod = (int)(Math.Floor(samplingFrequency / frequency));
            // Scales the one-period sum to an RMS value. For example, 64 samples give √2/64 ≈
            // 0.0221.
            mSqrt2OverN = Math.Sqrt(2) / mSamplesPerPeriod;
            mCosProducts = new double[mSamplesPerPeriod];
            mSinProducts = new double[mSamplesPerPeriod];
        }

        /// <summary>
        ///  Add a sample to the sliding window and update the phasor components
        /// </summary>
        /// <param name="time">The time of the current sample, in microseconds</param>
        /// <param name="x">The sample value.</param>
        public void AnalyzeLive(int time, double x) 
        {
            // With time held as int microseconds, the range ends after about 35.8 minutes.
            double theta = 2 * Math.PI * mFrequency * time * 1e-6;
            double cos = x * Math.Cos(theta);
            double sin = x * Math.Sin(theta);

            // Reads the product that leaves the window before it is overwritten.
            double lastCos = mCosProducts[mWindowIndex];
            double lastSin = mSinProducts[mWindowIndex];

            mCosProducts[mWindowIndex] = cos;
            mSinProducts[mWindowIndex] = sin;

            // The sums are updated incrementally and never recomputed. They start at zero, so
            // results are partial until the first full period.
            mCosSum = mCosSum + cos - lastCos;
            mSinSum = mSinSum + sin - lastSin;

            mWindowIndex++;
            if (mWindowIndex == mSamplesPerPeriod)
            {
                mWindowIndex = 0;
            }
        }

        /// <summary>
        /// The last calculated rms
        /// </summary>
        public double LastRms { get { return Math.Sqrt(mCosSum * mCosSum + mSinSum * mSinSum) * mSqrt2OverN; } }

        /// <summary>
        /// The last calculated angle
        /// </summary>

        public double LastAngle { get { return Math.Atan2(-mSinSum, mCosSum); } }

        /// <summary>
        /// The last calculated phasor
        /// </summary>
        public Complex LastPhasor { get { return Complex.FromRealImaginary(mCosSum * mSqrt2OverN, -mSinSum * mSqrt2OverN); } }
    }
}
