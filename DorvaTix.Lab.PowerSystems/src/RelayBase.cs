namespace DorvaTix.Lab.PowerSystems
{
	using System.ComponentModel;
	using System;
	using DorvaTix.Lab;

	/// <summary>
	/// Provides a base for relay analyzers.
	/// </summary>
	public class RelayBase : DataAnalyzer
	{
		/// <summary>
		/// Shared by every tap setter, each of which rejects zero and negatives so the tap ratios
		/// derived from them never divide by zero.
		/// </summary>
		const string mArgumentMustBePositive = "Argument must be positive.";
		/// <summary>
		/// Defaults give a current ratio of 5/150, so a 300 A primary reading becomes 10 A at the
		/// relay.
		/// </summary>
		int mCTPrimaryTap = 150; // A
		int mCTSecondaryTap = 5; // A
		/// <summary>
		/// Defaults give a voltage ratio of 115/69000, so a 69000 V primary reading becomes 115 V
		/// at the relay.
		/// </summary>
		int mPTPrimaryTap = 69000; // V
		int mPTSecondaryTap = 115; // V
		/// <summary>
		/// Unlike the taps, neither frequency setter checks its value; both are handed unchecked to
		/// each PhasorExtractor the relays build.
		/// </summary>
		float mFrequency = 60; // Hz
		int mSamplingFrequency = 50000; // Hz

		public RelayBase()
		{}

		/// <summary>
		/// Gets or sets the tap, in Amperes, at the primary of the current
		/// transformer of the relay.
		/// </summary>
		[Description("The tap, in Amperes, at the primary of the current transformer of the relay.")]
		public int CTPrimaryTap
		{
			// Read by derived relays when they initialize, so changes after initialization do not
			// affect a run already set up.
			get
			{
				return mCTPrimaryTap;
			}
			set
			{
				if (value > 0)
				{
					mCTPrimaryTap = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("CTPrimaryTap", mArgumentMustBePositive);
				}
			}
		}

		/// <summary>
		/// Gets or sets the tap, in Amperes, at the secondary of the current
		/// transformer of the relay. The default value is 5 A.
		/// </summary>
		[Description("The tap, in Amperes, at the secondary of the current transformer of the relay. The default value is 5 A.")]
		public int CTSecondaryTap
		{
			get
			{
				return mCTSecondaryTap;
			}
			set
			{
				if (value > 0)
				{
					mCTSecondaryTap = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("CTSecondaryTap", mArgumentMustBePositive);
				}
			}
		}

		/// <summary>
		/// Gets or sets the tap, in Volts, at the primary of the potential
		/// transformer of the relay.
		/// </summary>
		[Description("The tap, in Volts, at the primary of the potential transformer of the relay.")]
		public int PTPrimaryTap
		{
			get
			{
				return mPTPrimaryTap;
			}
			set
			{
				if (value > 0)
				{
					mPTPrimaryTap = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("PTPrimaryTap", mArgumentMustBePositive);
				}
			}
		}

		/// <summary>
		/// Gets or sets the tap, in Volts, at the secondary of the potential
		/// transformer of the relay. The default value is 115 V.
		/// </summary>
		[Description("The tap, in Volts, at the secondary of the potential transformer of the relay. The default value is 115 V.")]
		public int PTSecondaryTap
		{
			get
			{
				return mPTSecondaryTap;
			}
			set
			{
				if (value > 0)
				{
					mPTSecondaryTap = value;
				}
				else
				{
					throw new ArgumentOutOfRangeException("PTSecondaryTap", mArgumentMustBePositive);
				}
			}
		}

		/// <summary>
		/// Gets or sets the base frequency of the samples waveforms, in Hertz.
		/// </summary>
		[Description("The base frequency of the samples waveforms, in Hertz.")]
		public float Frequency
		{
			get
			{
				return mFrequency;
			}
			set
			{
				mFrequency = value;
			}
		}

		/// <summary>
		/// Gets or sets the sampling frequency of the relay, in Hertz.
		/// </summary>
		[Description("The sampling frequency of the relay, in Hertz.")]
		public int SamplingFrequency
		{
			get
			{
				return mSamplingFrequency;
			}
			set
			{
				mSamplingFrequency = value;
			}
		}
	}

}
