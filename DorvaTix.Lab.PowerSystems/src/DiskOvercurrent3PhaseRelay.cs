namespace DorvaTix.Lab.PowerSystems
{
	using System.Diagnostics;

	/// <summary>
	/// Computes the current-tripping log for a 3-phase disk overcurrent relay.
	/// </summary>
	public class DiskOvercurrent3PhaseRelay : DiskOvercurrentRelayBase
	{
		/// <summary>
		/// One disk element and one directional element per phase, A, B and C in array order.
		/// </summary>
		DiskOvercurrentRelay[] mRelays = { 
											 new DiskOvercurrentRelay(),
											 new DiskOvercurrentRelay(),
											 new DiskOvercurrentRelay()
										 };
		DirectionalRelay[] mDirectionRelays = { 
												  new DirectionalRelay(),
												  new DirectionalRelay(),
												  new DirectionalRelay()
											  };

		/// <summary>
		/// Performs the event-based analysis of a 3-phase waveform.
		/// </summary>
		/// <param name="time">The time series of the samples.</param>
		/// <param name="vA">The A-phase voltage, in volts.</param>
		/// <param name="vB">The B-phase voltage, in volts.</param>
		/// <param name="vC">The C-phase voltage, in volts.</param>
		/// <param name="iA">The A-phase current, in amperes.</param>
		/// <param name="iB">The B-phase current, in amperes.</param>
		/// <param name="iC">The C-phase current, in amperes.</param>
		public void Analyze(int[] time, double[] vA, double[] vB, double[] vC, double[] iA, double[] iB, double[] iC)
		{
			ArrayUtil.ValidateSameLength(time, iA, iB, iC, vA, vB, vC);
			BeginAnalysis();

			int iTimeBegin = GetStartingTimeIndex(time);
			int iTimeEnd = GetEndingTimeIndex(time);

			// Settings are copied into each element on every Analyze call, so changes to this
			// object take effect at the next run.
			foreach (DiskOvercurrentRelay relay in mRelays)
			{
				// Copy properties
				relay.ContactAngle = ContactAngle;
				relay.DiskMomentOfInertia = DiskMomentOfInertia;
				relay.EnableReverseMotion = EnableReverseMotion;
				relay.Frequency = Frequency;
				relay.MagneticTorqueConstant = MagneticTorqueConstant;
				relay.SamplingFrequency = SamplingFrequency;
				relay.SpringTorque = SpringTorque;
				relay.StartingTime = StartingTime;
				relay.EndingTime = EndingTime;
				relay.CTPrimaryTap = CTPrimaryTap;
				relay.CTSecondaryTap = CTSecondaryTap;

				// Initialize
				relay.Initialize(time, iTimeBegin);
			}
            // These elements get the already-scaled voltage and current, so their own tap settings
            // are not used to scale them.
            foreach (DirectionalRelay relay in mDirectionRelays)
            {
                // Copy properties
				relay.Frequency = Frequency;
				relay.SamplingFrequency = SamplingFrequency;
				relay.StartingTime = StartingTime;
				relay.EndingTime = EndingTime;
				relay.CTPrimaryTap = CTPrimaryTap;
				relay.CTSecondaryTap = CTSecondaryTap;
				relay.PTPrimaryTap = PTPrimaryTap;
				relay.PTSecondaryTap = PTSecondaryTap;

                // Initialize
				relay.Initialize(time, iTimeBegin);
            }

            double toCTSecondary = (double)CTSecondaryTap / CTPrimaryTap;
            double toPTSecondary = (double)PTSecondaryTap / PTPrimaryTap;

			ReportEvent(time[iTimeBegin], "Disk 3-Phase Overcurrent Relay: Analysis started.");

			// Process samples.
			for (int i = iTimeBegin; i <= iTimeEnd; i++)
			{
				int t = time[i];

				double ia = iA[i] * toCTSecondary;
				double ib = iB[i] * toCTSecondary;
				double ic = iC[i] * toCTSecondary;

				// All six elements step on the same sample before moving to the next, keeping
				// their indexes in step.
				mRelays[0].AnalyzeLive(t, ia);
				mRelays[1].AnalyzeLive(t, ib);
				mRelays[2].AnalyzeLive(t, ic);

                mDirectionRelays[0].AnalyzeLive(t, vA[i] * toPTSecondary, ia);
                mDirectionRelays[1].AnalyzeLive(t, vB[i] * toPTSecondary, ib);
                mDirectionRelays[2].AnalyzeLive(t, vC[i] * toPTSecondary, ic);
			}

			// Incorporate results from individual analysis into the events
			// for this object.
			char key = 'A';

			foreach (DiskOvercurrentRelay relay in mRelays)
			{
				// Events are merged element by element, so the log is grouped by phase rather than
				// sorted by time.
				foreach (AnalysisEvent ev in relay.Events)
				{
					ReportEvent(ev.Time, key.ToString(), ev.Message);
				}

				key++;
			}

			// Reset so the directional events are labelled A to C as well.
			key = 'A';

			foreach (DirectionalRelay relay in mDirectionRelays)
			{
				foreach (AnalysisEvent ev in relay.Events)
				{
					ReportEvent(ev.Time, key.ToString(), ev.Message);
				}

				key++;
			}

			ReportEvent(time[iTimeEnd], "Analysis complete.");
		}
	}
}
