namespace DorvaTix.Lab.PowerSystems
{
    using MathNet.Numerics;

	public partial class Distance3PhaseRelay
	{
        static readonly string[] mGroundLoopNames = { "A", "B", "C" };
        static readonly string[] mLineLoopNames = { "AB", "BC", "CA" };

        /// <summary>
        /// Processes one sample of the secondary voltages and currents: updates the phasors, measures
        /// the three ground loops (phase voltage over compensated phase current) and the three line
        /// loops (voltage difference over current difference), times each loop while it stays inside
        /// a zone and reports the first trip of each function.
        /// </summary>
        void AnalyzeLive(int time, double vA, double vB, double vC, double iA, double iB, double iC)
        {
            mVAExtractor.AnalyzeLive(time, vA);
            mVBExtractor.AnalyzeLive(time, vB);
            mVCExtractor.AnalyzeLive(time, vC);
            mIAExtractor.AnalyzeLive(time, iA);
            mIBExtractor.AnalyzeLive(time, iB);
            mICExtractor.AnalyzeLive(time, iC);

            if (time > mPrevTime)
            {
                Complex[] v = { mVAExtractor.LastPhasor, mVBExtractor.LastPhasor, mVCExtractor.LastPhasor };
                Complex[] i = { mIAExtractor.LastPhasor, mIBExtractor.LastPhasor, mICExtractor.LastPhasor };
                // Zero-sequence current I0 = (IA + IB + IC) / 3, compensated by k0.
                Complex compensation = mCompensationFactor * ((i[0] + i[1] + i[2]) / 3);
                Complex[] groundLoops = new Complex[3];
                Complex[] lineLoops = new Complex[3];
                for (int p = 0; p < 3; p++)
                {
                    int q = (p + 1) % 3;
                    groundLoops[p] = v[p] / (i[p] + compensation);
                    lineLoops[p] = (v[p] - v[q]) / (i[p] - i[q]);
                }

                int dt = time - mPrevTime;
                Complex zg = StepLoops(time, dt, groundLoops, mGroundFaultTimers, mGroundLoopNames, "ground",
                    ref mGroundFunctionTripped, mGroundFaultDelaysZ1, mGroundFaultDelaysZ2, mGroundFaultDelaysZ3);
                Complex zl = StepLoops(time, dt, lineLoops, mLineFaultTimers, mLineLoopNames, "line",
                    ref mLineFunctionTripped, mLineFaultDelaysZ1, mLineFaultDelaysZ2, mLineFaultDelaysZ3);

                mZGReal[mIndex] = (float)zg.Real;
                mZGImag[mIndex] = (float)zg.Imag;
                mZLReal[mIndex] = (float)zl.Real;
                mZLImag[mIndex] = (float)zl.Imag;
                mPrevTime = time;
            }

            // One call is assumed per sample, in order, starting at iFirst.
            mIndex++;
        }

        /// <summary>
        /// Advances each loop's timer while its impedance lies inside the outer zone and clears it
        /// otherwise; writes, per zone, the longest time of the loops inside that zone, and trips
        /// the function once a loop has stayed in a zone for the zone's delay. Returns the loop
        /// impedance of smallest modulus, the one nearest to the fault.
        /// </summary>
        Complex StepLoops(int time, int dt, Complex[] loops, int[] timers, string[] names, string function,
            ref bool tripped, params int[][] zoneDelays)
        {
            int nearest = 0;
            for (int p = 0; p < loops.Length; p++)
            {
                if (loops[p].Modulus < loops[nearest].Modulus)
                    nearest = p;

                if (IsImpedanceInCircle(loops[p], mZoneCenters[mZoneCount - 1], mZoneRadii[mZoneCount - 1]))
                    timers[p] += dt;
                else
                    timers[p] = 0;

                for (int zone = 0; zone < mZoneCount; zone++)
                {
                    if (timers[p] == 0 || !IsImpedanceInCircle(loops[p], mZoneCenters[zone], mZoneRadii[zone]))
                        continue;
                    if (timers[p] > zoneDelays[zone][mIndex])
                        zoneDelays[zone][mIndex] = timers[p];
                    if (!tripped && timers[p] >= mZoneDelays_mus[zone])
                    {
                        tripped = true;
                        ReportEvent(time, names[p], "Zone " + (zone + 1) + " " + function + " fault: the distance relay has tripped.");
                    }
                }
            }
            return loops[nearest];
        }
	}
}
