namespace DorvaTix.Lab.PowerSystems
{
	using System;
	using System.ComponentModel;

	/// <summary>
	/// Extracts a sliding one-cycle phasor from a whole waveform at once.
	/// </summary>
	public class OfflinePhasorExtractor : DataAnalyzer
	{
		double[] mRealPart;
		double[] mImaginaryPart;
		double[] mRms;
		double[] mPhase;
		float mFrequency = 60; // Hz
		int mSamplingFrequency = 50000; // Hz
		float mTimeScaleToSeconds = 1E-6F;

		/// <summary>
		/// Gets and sets the frequency of the phasor.
		/// </summary>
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
		/// Gets and sets the sampling frequency of the relay, in Hertz.
		/// </summary>
		[DescriptionAttribute("The sampling frequency of the relay, in Hertz.")]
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

		/// <summary>
		/// Gets and sets the time-to-seconds scaling factor. 
		/// </summary>
		/// <remarks>
		/// <para>This property is used to multiply time 
		/// readings from the input, so they may be given in different 
		/// units. The internal integer time units may not represent 
		/// microseconds.</para>
		/// <para>This is useful for verifying a simulation that uses 
		/// nanosecond resolution. The time-to-seconds conversion factor 
		/// would be 1E-9 for this case.</para>
		/// </remarks>
		public float TimeScaleToSeconds
		{
			get
			{
				return mTimeScaleToSeconds;
			}
			set
			{
				mTimeScaleToSeconds = value;
			}
		}

		public void Analyze(int[] time, double[] waveform)
		{
			ArrayUtil.ValidateSameLength(time, waveform);
			BeginAnalysis();

			// An empty time array throws here.
			ReportEvent(time[0], "Phasor Extractor: Analysis started.");

			double angularFrequency = Math.PI * 2 * mFrequency;

			// The number of samples in one cycle.
			int updatesInOneCycle = (int)Math.Floor((double)mSamplingFrequency / mFrequency);

			int length = time.Length;

			mRms = new double[length];
			mPhase = new double[length];
			mRealPart = new double[length];
			mImaginaryPart = new double[length];

			// Using "delta" wave extraction algorithms. 
			// This provides a rectangular movement.

			double[] realComponents = new double[updatesInOneCycle];
			double[] imagComponents = new double[updatesInOneCycle];

			double realValue = 0;
			double imagValue = 0;

			int i = 0;

			// Compute square root factor now.
			double sqrtFactor = Math.Sqrt(2) / updatesInOneCycle;

			for (int j = 0; j < length; j++)
			{
				// Apply time-scaling factor to compute time in seconds.
				double angle = angularFrequency * time[j] * mTimeScaleToSeconds;

				double vr = waveform[j] * Math.Cos(angle);
				double vi = waveform[j] * Math.Sin(angle);

				// Store previous values.
				double pr = realComponents[i];
				double pi = imagComponents[i];

				// Store incoming values in array.
				realComponents[i] = vr;
				imagComponents[i] = vi;

				// Update values.
				realValue = realValue + vr - pr;
				imagValue = imagValue + vi - pi;
				// Store values in output waveforms.
				mRealPart[j] = realValue * sqrtFactor;
				mImaginaryPart[j] = -imagValue * sqrtFactor;

				// The first window is only partly filled, so RMS ramps up over the first cycle.
				mRms[j] =
					Math.Sqrt(realValue * realValue + imagValue * imagValue) *
					sqrtFactor;
				// Imaginary part is negated so the phase follows the cosine reference convention.
				mPhase[j] = Math.Atan2(-imagValue, realValue);

				i++;

				// Circular buffer index wraps at the window length.
				if (i == updatesInOneCycle)
				{
					i = 0;
				}
			}

			ReportEvent(time[time.Length - 1], "Phasor Extractor: Analysis complete.");
		}

		public override System.Array[] GetOutput()
		{
			return new Array[] { mRealPart, mImaginaryPart, mRms, mPhase };
		}

		public override string[] GetOutputNames()
		{
			return new string[] { "Real_", "Imag_", "RMS_", "Phase_" };
		}

		/// <summary>
		/// Order matches GetOutput: real, imaginary, RMS, phase.
		/// </summary>
		public override string[] GetOutputNames(string baseName)
		{
			return new string[] { 
				baseName + "_Real", 
				baseName + "_Imag", 
				baseName + "_RMS", 
				baseName + "_Phase" 
			};
		}
	}
}
