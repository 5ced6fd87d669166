/*
 * Tracks, sample by sample, whether a voltage phasor leads or lags a current phasor, and logs each
 * change of that direction as an event. Analyze validates the three series, calls Initialize, then
 * passes each sample in the window to AnalyzeLive. The three-phase overcurrent relay skips Analyze
 * and calls Initialize and then AnalyzeLive directly, once per phase.
 */
namespace DorvaTix.Lab.PowerSystems
{
	using System;

	public class DirectionalRelay : RelayBase
	{
		internal void Initialize(int[] time, int iFirst)
		{
			BeginAnalysis();

			// Writes begin at the window's first index, so output entries before it stay 0.
			mIndex = iFirst;
			// Starting from 0 makes the first nonzero sign count as a change, so it reports an
			// event.
			mPrevSign = 0;
			mCurrentExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
			mVoltageExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
			mVoltageLeadingCurrent = new int[time.Length];
		}

		public void Analyze(int[] time, double[] voltage, double[] current)
		{
			ArrayUtil.ValidateSameLength(time, current, voltage);

			int iTimeBegin = GetStartingTimeIndex(time);
			int iTimeEnd = GetEndingTimeIndex(time);

			Initialize(time, iTimeBegin);
			ReportEvent(time[iTimeBegin], "Directional Relay: Analysis started.");

			// Loop through data
			for (int i = iTimeBegin; i <= iTimeEnd; i++)
			{
				AnalyzeLive(time[i], voltage[i], current[i]);
			}

			ReportEvent(time[iTimeEnd], "Analysis complete.");
		}

		internal void AnalyzeLive(int time, double voltage, double current)
		{
			mCurrentExtractor.AnalyzeLive(time, current);
			mVoltageExtractor.AnalyzeLive(time, voltage);

			// Compute the voltage - current angle, subtraction between angles
			// gives an angle that is between pi and -pi
			double currentAngle = mCurrentExtractor.LastAngle;
			double voltageAngle = mVoltageExtractor.LastAngle;
			double angle = voltageAngle - currentAngle;

			// See sign of sin(Phi)
			int iRelayContactSign = Math.Sign(Math.Sin(angle));
			// Example: a voltage angle of 0.5 rad and a current angle of -0.3 rad give 0.8 rad,
			// whose sine is positive, so +1 is stored; a difference of exactly 0 stores 0.
			mVoltageLeadingCurrent[mIndex] = iRelayContactSign;

			// A sign of 0 updates mPrevSign without an event, so a later return to the earlier
			// sign is reported again.
			if (iRelayContactSign != mPrevSign)
			{
				if (iRelayContactSign > 0)
				{
					ReportEvent(time, "Voltage is leading the current. Directional contact has closed.");
				}
				else if (iRelayContactSign < 0)
				{
					ReportEvent(time, "Voltage is behind the current. Directional contact has opened.");
				}
			}

			mPrevSign = iRelayContactSign;
			// mIndex advances once per call, so calls must follow the input order one sample at a
			// time.
			mIndex++;
		}

		public override System.Array[] GetOutput()
		{
			return new System.Array[] { mVoltageLeadingCurrent };
		}

		public override string[] GetOutputNames()
		{
			return new string[] { "VoltageLeadingCurrent" };
		}

		const double mToDegrees = 360 / 2 / Math.PI;
		int mPrevSign;
		int mIndex;
		PhasorExtractor mCurrentExtractor;
		PhasorExtractor mVoltageExtractor;
		int[] mVoltageLeadingCurrent;
	}
}
