/*
 * Models a three-zone distance relay for a three-phase line, configured by the line's positive-
 * and zero-sequence impedances and by a complex impedance and a delay in cycles for each zone.
 * Analyze checks the seven series, finds the analyzed window and calls Initialize. Initialize
 * builds fresh extractors, the derived zone geometry and delays, and the output buffers. Analyze
 * then scales every sample in the window to secondary volts and amperes and hands it to
 * AnalyzeLive. Initialize turns each zone setting into a circle through the origin and that
 * setting, in the form IsImpedanceInCircle takes.
 */
namespace DorvaTix.Lab.PowerSystems
{
     using System;
    using System.ComponentModel;
    using MathNet.Numerics;

	public partial class Distance3PhaseRelay : RelayBase
	{
        /// <summary>
        /// The last zone is the outer one, whose circle starts the loop timers.
        /// </summary>
        const int mZoneCount = 3;
		/// <summary>
		/// One extractor per phase current and voltage; Initialize replaces all six on every run,
		/// so each run starts from new extractors.
		/// </summary>
		PhasorExtractor mIAExtractor;
		PhasorExtractor mIBExtractor;
		PhasorExtractor mICExtractor;
		PhasorExtractor mVAExtractor;
		PhasorExtractor mVBExtractor;
		PhasorExtractor mVCExtractor;
        /// <summary>
        /// Three entries each, one per zone, allocated zeroed by Initialize on every run.
        /// </summary>
        int[] mGroundFaultTimers;
        int[] mLineFaultTimers;
        /// <summary>
        /// Zone delays converted from cycles to microseconds by Initialize, in zone order.
        /// </summary>
        int[] mZoneDelays_mus;
        /// <summary>
        /// Radius |Z|/2 and center Z/2 per zone, filled by Initialize in zone order.
        /// </summary>
        double[] mZoneRadii;
        Complex[] mZoneCenters;
        int mPrevTime;
        int mIndex;
        const string mArgumentMustBeNonNegative = "Argument must be positive or zero.";
        /// <summary>
        /// Per-sample output series, each sized to the whole input so positions line up with the
        /// time array.
        /// </summary>
        int[] mGroundFaultDelaysZ1;
        int[] mGroundFaultDelaysZ2;
        int[] mGroundFaultDelaysZ3;
        int[] mLineFaultDelaysZ1;
        int[] mLineFaultDelaysZ2;
        int[] mLineFaultDelaysZ3;
        float[] mZGReal;
        float[] mZGImag;
        float[] mZLReal;
        float[] mZLImag;
        /// <summary>
        /// Primary-to-secondary ratios, set from the taps by Initialize; they are 0 until it runs.
        /// </summary>
        double mToCTSecondary;
        double mToPTSecondary;
        /// <summary>
        /// Reset to false by Initialize, so a repeated Analyze starts untripped.
        /// </summary>
        bool mGroundFunctionTripped;
        bool mLineFunctionTripped;
        Complex mCompensationFactor;
        /// <summary>
        /// Defaults, in Ohms; the zone impedances are used as entered.
        /// </summary>
        Complex mLinePositiveSequenceImpedance = Complex.FromRealImaginary(1.532, 10.469);
        Complex mLineZeroSequenceImpedance = Complex.FromRealImaginary(8.076, 35.131);
        int mZone1Delay = 1;
        int mZone2Delay = 15;
        int mZone3Delay = 30;
        Complex mZone1Impedance = Complex.FromRealImaginary(1.2, 9.4);
        Complex mZone2Impedance = Complex.FromRealImaginary(2.4, 18.8);
        Complex mZone3Impedance = Complex.FromRealImaginary(3.6, 28.2);
        bool mRelaySideImpedances;

        /// <summary>
		/// Gets and sets the positive-sequence impedance of the protected
		/// line, in Ohms.
		/// </summary>
        [DescriptionAttribute("The positive-sequence impedance of the protected line, in Ohms.")]
		[TypeConverter(typeof(ComplexConverter))]
        public Complex LinePositiveSequenceImpedance
        {
            get
            {
                return this.mLinePositiveSequenceImpedance;
            }
            set
            {
                this.mLinePositiveSequenceImpedance = value;
            }
        }

        /// <summary>
		/// Gets and sets the zero-sequence (homopolar) impedance of the
		/// protected line, in Ohms.
		/// </summary>
        [DescriptionAttribute("The zero-sequence (homopolar) impedance of the protected line, in Ohms.")]
		[TypeConverter(typeof(ComplexConverter))]
        public Complex LineZeroSequenceImpedance
        {
            get
            {
                return this.mLineZeroSequenceImpedance;
            }
            set
            {
                this.mLineZeroSequenceImpedance = value;
            }
        }

        /// <summary>
		/// Gets and sets the time-delay, in cycles, before the Zone 1 protection
		/// trips. The default is one cycle.
		/// </summary>
        [DescriptionAttribute("The time-delay, in cycles, before Zone 1 protection trips. The default is one cycle.")]
        public int Zone1Delay
        {
            get
            {
                return this.mZone1Delay;
            }
            set
            {
                // Zero is accepted and only negative delays are rejected; when the setter throws,
                // the old value stays.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Zone1Delay", mArgumentMustBeNonNegative);
                }

                this.mZone1Delay = value;
            }
        }

        /// <summary>
		/// Gets and sets the time-delay, in cycles, before the Zone 2 protection
		/// trips.
		/// </summary>
        [DescriptionAttribute("The time-delay, in cycles, before Zone 2 protection trips.")]
        public int Zone2Delay
        {
            get
            {
                return this.mZone2Delay;
            }
            set
            {
                // Same rule as Zone 1: zero allowed, negatives rejected.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Zone2Delay", mArgumentMustBeNonNegative);
                }

                this.mZone2Delay = value;
            }
        }

        /// <summary>
		/// Gets and sets the time-delay, in cycles, before the Zone 3 protection
		/// trips.
		/// </summary>
        [DescriptionAttribute("The time-delay, in cycles, before Zone 3 protection trips.")]
        public int Zone3Delay
        {
            get
            {
                return this.mZone3Delay;
            }
            set
            {
                // Same rule as Zone 1: zero allowed, negatives rejected.
                if (value < 0)
                {
                    throw new ArgumentOutOfRangeException("Zone3Delay", mArgumentMustBeNonNegative);
                }

                this.mZone3Delay = value;
            }
        }

        /// <summary>
		/// Gets and sets the complex impedance for Zone 1.
		/// </summary>
		[DescriptionAttribute("The complex impedance setting for Zone 1, in Ohms.")]
		[TypeConverter(typeof(ComplexConverter))]
        public Complex Zone1Impedance
        {
            get
            {
                return this.mZone1Impedance;
            }
            // Stored as given with no range check; Initialize halves it into the Zone 1 circle.
            set
            {
                this.mZone1Impedance = value;
            }
        }

        /// <summary>
		/// Gets and sets the complex impedance for Zone 2.
		/// </summary>
		[DescriptionAttribute("The complex impedance setting for Zone 2, in Ohms.")]
		[TypeConverter(typeof(ComplexConverter))]
        public Complex Zone2Impedance
        {
            get
            {
                return this.mZone2Impedance;
            }
            set
            {
                this.mZone2Impedance = value;
            }
        }

        /// <summary>
		/// Gets and sets the complex impedance for Zone 3.
		/// </summary>
		[DescriptionAttribute("The complex impedance setting for Zone 3, in Ohms.")]
		[TypeConverter(typeof(ComplexConverter))]
        public Complex Zone3Impedance
        {
            get
            {
                return this.mZone3Impedance;
            }
            set
            {
                this.mZone3Impedance =
                    value;
            }
        }

        /// <summary>
		/// Determines whether the impedance settings are on the relay side
		/// or line side.
		/// </summary>
		[DescriptionAttribute("Determines whether the impedance settings are on the relay side or line side.")]
        public bool RelaySideImpedances
        {
            get
            {
                return this.mRelaySideImpedances;
            }
            set
            {
                this.mRelaySideImpedances = value;
            }
        }

        /// <summary>
        /// The same window bounds drive both the start and end events and the sample loop, so both
        /// events use timestamps from inside the window.
        /// </summary>
        public void Analyze(int[] time, double[] vA, double[] vB, double[] vC, double[] iA, double[] iB, double[] iC)
        {
            ArrayUtil.ValidateSameLength(time, iA, iB, iC, vA, vB, vC);
            BeginAnalysis();

            int iFirst = GetStartingTimeIndex(time);
            int iLast = GetEndingTimeIndex(time);

            // Must precede the loop because it sets the transformer ratios the loop multiplies by;
            // before the first Initialize both ratios are 0 and every sample would be scaled to
            // zero.
            Initialize(time, iFirst);
            ReportEvent(time[iFirst], "Distance 3-Phase Relay: Analysis started.");

            // Main analysis loop.

            // Loop through data.

            for (int i = iFirst; i <= iLast; i++)
            {
                // Samples go in as secondary quantities; with the default taps a 69000 V primary
                // becomes 115 V and 150 A becomes 5 A.
                AnalyzeLive(time[i], 
                    vA[i] * mToPTSecondary, vB[i] * mToPTSecondary, vC[i] * mToPTSecondary, 
                    iA[i] * mToCTSecondary, iB[i] * mToCTSecondary, iC[i] * mToCTSecondary);
            }

            ReportEvent(time[iLast], "Analysis complete.");
        }

        /// <summary>
        /// Rebuilds all per-run state from the current settings; the derived circles, delays,
        /// compensation factor and ratios only pick up later setting changes at the next call.
        /// </summary>
        void Initialize(int[] time, int iFirst)
        {
            mIAExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
            mIBExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
            mICExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
            mVAExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
            mVBExtractor = new PhasorExtractor(Frequency, SamplingFrequency);
            mVCExtractor = new PhasorExtractor(Frequency, SamplingFrequency);

            // With the default line impedances this is (6.544+j24.662)/(1.532+j10.469), about
            // 2.40-j0.27.
            mCompensationFactor =
                (mLineZeroSequenceImpedance - mLinePositiveSequenceImpedance) /
                mLinePositiveSequenceImpedance;

            // Delays are in cycles of Frequency; at 60 Hz a delay of 15 gives 250000 µs.
            mZoneDelays_mus = new int[] { 
                (int)(mZone1Delay * 1e6 / Frequency), 
                (int)(mZone2Delay * 1e6 / Frequency), 
                (int)(mZone3Delay * 1e6 / Frequency)
            };

            // Sized 3 to match the three zone delays and circles.
            mGroundFaultTimers = new int[3];
            mLineFaultTimers = new int[3];

            // Center Z/2 with radius |Z|/2 puts both the origin and Z on the circle's edge; for
            // Zone 1's default 1.2+j9.4 the center is 0.6+j4.7 and the radius about 4.74.
            mZoneRadii = new double[] { 
                mZone1Impedance.Modulus / 2, 
                mZone2Impedance.Modulus / 2, 
                mZone3Impedance.Modulus / 2
            };

            mZoneCenters = new Complex[] { 
                mZone1Impedance / 2, 
                mZone2Impedance / 2, 
                mZone3Impedance / 2
            };

            mIndex = iFirst;
            // Starts one time unit before the first sample, so time[iFirst] is strictly later than
            // mPrevTime.
            mPrevTime = time[iFirst] - 1;
            // Buffers cover the full input rather than only the window, with writes starting at
            // mIndex = iFirst.
            int c = time.Length;
            mZGReal = new float[c];
            mZGImag = new float[c];
            mZLReal = new float[c];
            mZLImag = new float[c];
            mGroundFaultDelaysZ1 = new int[c];
            mGroundFaultDelaysZ2 = new int[c];
            mGroundFaultDelaysZ3 = new int[c];
            mLineFaultDelaysZ1 = new int[c];
            mLineFaultDelaysZ2 = new int[c];
            mLineFaultDelaysZ3 = new int[c];

            // Casting before dividing avoids integer division; 5 / 150 in ints would be 0, while
            // the double ratio is about 0.0333.
            mToCTSecondary = (double)CTSecondaryTap / CTPrimaryTap;
            mToPTSecondary = (double)PTSecondaryTap / PTPrimaryTap;
            mGroundFunctionTripped = false;
            mLineFunctionTripped = false;
        }

        /// <summary>
        /// The boundary is inclusive: a point exactly on the circle counts as inside. With Zone 1's
        /// default circle, the origin lies at about 4.74 from the center and so counts as inside.
        /// </summary>
        static bool IsImpedanceInCircle(Complex z, Complex center, double radius)
        {
            Complex dz = z - center;
            return dz.Modulus <= radius;
        }

        /// <summary>
		/// Returns a collection of arrays and names representing the
		///outut of the analyzer.
		/// </summary>
		public override Array[] GetOutput()
		{
			// Positions match GetOutputNames one for one; every entry is null until Initialize has
			// run.
			return new Array[] 
				{
					mZGReal,
					mZGImag,
					mZLReal,
					mZLImag,
					mGroundFaultDelaysZ1,
					mGroundFaultDelaysZ2,
					mGroundFaultDelaysZ3,
					mLineFaultDelaysZ1,
					mLineFaultDelaysZ2,
					mLineFaultDelaysZ3
				};
		}
		
		public override string[] GetOutputNames()
		{
			// Keep this order in step with GetOutput, since the names pair with the arrays by
			// position.
			return new string[] 
				{
					"ZG_Real",
					"ZG_Imag",
					"ZL_Real",
					"ZL_Imag",
					"GroundFaultDelayZ1",
					"GroundFaultDelayZ2",
					"GroundFaultDelayZ3",
					"LineFaultDelayZ1",
					"LineFaultDelayZ2",
					"LineFaultDelayZ3"
				};
		}
	}
}
