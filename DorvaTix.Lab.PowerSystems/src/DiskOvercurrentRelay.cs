namespace DorvaTix.Lab.PowerSystems
{
	using System;
	using System.Diagnostics;

	/// <summary>
	/// Online disk relay that takes RMS from its own phasor extractor, sample by sample.
	/// </summary>
	public class DiskOvercurrentRelay : DiskOvercurrentRelayBase
	{
		const double mToDegrees = 360 / 2 / Math.PI;
        double mToCTSecondary;
        double mMaxAngle;
        double mCurrentAngle;
        double mRotspeed;
        double mPrevRotSpeed;
        double mPrevAccel;
        int mPrevTime;
        int mIndex;
        PhasorExtractor mPhasorExtractor;

        /// <summary>
        /// Must run before AnalyzeLive; it resets the disk to rest and sizes the trace to the whole
        /// time array.
        /// </summary>
        internal void Initialize(int[] time, int iFirst)
        {
            BeginAnalysis();

            mMaxAngle = ContactAngle / mToDegrees;
            InitializeOutput(time.Length);
            mIndex = iFirst;
            // With mPrevTime equal to the first time, the first sample only feeds the extractor
            // and produces no disk step.
            mPrevTime = time[iFirst];
            mCurrentAngle = 0;
            mRotspeed = 0;
            mPrevRotSpeed = 0;
            mPrevAccel = 0;
            mToCTSecondary = (double)CTSecondaryTap / CTPrimaryTap;
            mPhasorExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
        }

        public void Analyze(int[] time, double[] current)
        {
            ArrayUtil.ValidateSameLength(time, current);

            int iTimeBegin = GetStartingTimeIndex(time);
            int iTimeEnd = GetEndingTimeIndex(time);

            Initialize(time, iTimeBegin);

            ReportEvent(time[iTimeBegin], "Disk Overcurrent Relay: Analysis started.");

            // Loop through data.
            for (int i = iTimeBegin; i <= iTimeEnd; i++)
            {
                // Callers of AnalyzeLive pass current already scaled to the secondary; Analyze
                // scales here.
                AnalyzeLive(time[i], current[i] * mToCTSecondary);
            }

            // Report end of simulation.
            ReportEvent(time[iTimeEnd], "Analysis complete.");
        }

        internal void AnalyzeLive(int time, double current)
        {
            // Process current.
            mPhasorExtractor.AnalyzeLive(time, current);

            // See if time advanced.
            if (time > mPrevTime)
            {
                // Obtain RMS value from PhasorExtractor.
                double rms = mPhasorExtractor.LastRms;

                // Time interval, in seconds
                double deltaT = (time - mPrevTime) * 1E-6;

                // Compute the new acceleration.
                double accel = (rms * rms * MagneticTorqueConstant - SpringTorque) / DiskMomentOfInertia;

                // Apply reverse motion block,
                // If reverse motion is disabled and the acceleration opposes
                // motion, then acceleration is zero.
                if (!EnableReverseMotion && accel < 0)
                {
                    accel = 0;
                }

                // There is some rotational force determining the direction of 
                // motion.
                if ((mCurrentAngle > 0 && accel < 0) || (mCurrentAngle < mMaxAngle && accel > 0))
                {
                    // Increase or decrease the velocity.
                    mRotspeed += deltaT * (accel + mPrevAccel) / 2;
                    // Increase or decrease the angle.
                    mCurrentAngle += deltaT * (mRotspeed + mPrevRotSpeed) / 2;
                }
                else
                {
                    // The motion has stopped.
                    // Show the acceleration as zero, too.
                    mRotspeed = 0;
                    accel = 0;
                }

                if (mCurrentAngle > mMaxAngle)
                {
                    mCurrentAngle = mMaxAngle;
                    // Reported on every advancing sample while the angle overshoots.
                    ReportEvent(time, "The overcurrent contact has closed.");
                }
                // Disk cannot move against spring.
                else if (mCurrentAngle < 0)
                {
                    mCurrentAngle = 0;
                }

                Angle[mIndex] = (float)(mCurrentAngle * mToDegrees);

                mPrevTime = time;
                mPrevRotSpeed = mRotspeed;
                mPrevAccel = accel;
            }

            // Prepare for storing the next state.
            mIndex++;
        }
	}
}
