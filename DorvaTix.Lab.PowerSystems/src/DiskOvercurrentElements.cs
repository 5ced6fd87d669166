namespace DorvaTix.Lab.PowerSystems
{
    using System;
    using System.ComponentModel;

    /// <summary>
    /// Shares the disk model settings and the angle trace with the single-phase, offline and
    /// three-phase disk relays.
    /// </summary>
    public class DiskOvercurrentRelayBase : RelayBase
    {
        const string mArgumentMustBePositive = "Argument must be positive.";
        double mMagneticTorqueConstant = 0.00001;
        double mDiskMomentOfInertia = 0.0001;
        /// <summary>
        /// Degrees; with the default of 2, the relays stop the disk at 2 / 57.2958 = 0.0349 rad.
        /// </summary>
        double mContactAngle = 2;
        double mSpringTorque = 0.001;
        bool mEnableReverseMotion;
        /// <summary>
        /// Sized to the whole time array, so samples outside the analysed window stay at zero.
        /// </summary>
        float[] mAngle;

        [DescriptionAttribute("Determines whether the disk can move in the reverse direction and open the contact.")]
        public bool EnableReverseMotion
        {
            get
            {
                return this.mEnableReverseMotion;
            }
            set
            {
                this.mEnableReverseMotion = value;
            }
        }

        /// <summary>
        /// The magnetic torque constant K (Nm / A^2): tau_m = K * Irms^2.
        /// </summary>
        [DescriptionAttribute("The magnetic torque constant K (Nm / A^2): tau_m = K * Irms^2.")]
        public double MagneticTorqueConstant
        {
            get
            {
                return this.mMagneticTorqueConstant;
            }
            set
            {
                if (value > 0.0)
                {
                    this.mMagneticTorqueConstant = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("MagneticTorqueConstant", mArgumentMustBePositive);
                }
            }
        }

        /// <summary>
        /// The moment of inertia J of the disk (kg m^2).
        /// </summary>
        [DescriptionAttribute("The moment of inertia J of the disk (kg m^2).")]
        public double DiskMomentOfInertia
        {
            get
            {
                return this.mDiskMomentOfInertia;
            }
            set
            {
                if (value > 0.0)
                {
                    this.mDiskMomentOfInertia = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("DiskMomentOfInertia", mArgumentMustBePositive);
                }
            }
        }

        /// <summary>
        /// Gets and sets the maximum travel angle, in degrees.
        /// </summary>
        [DescriptionAttribute("The maximum travel angle, in degrees.")]
        public double ContactAngle
        {
            get
            {
                return this.mContactAngle;
            }
            set
            {
                if (value > 0.0)
                {
                    this.mContactAngle = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("ContactAngle", mArgumentMustBePositive);
                }
            }
        }

        /// <summary>
        /// The spring torque tau_s (Nm); assumed constant.
        /// </summary>
        [DescriptionAttribute("The spring torque tau_s (Nm); assumed constant.")]
        public double SpringTorque
        {
            get
            {
                return this.mSpringTorque;
            }
            set
            {
                if (value > 0.0)
                {
                    this.mSpringTorque = value;
                }
                else
                {
                    throw new ArgumentOutOfRangeException("SpringTorque", mArgumentMustBePositive);
                }
            }
        }

        protected internal float[] Angle
        {
            get
            {
                return this.mAngle;
            }
        }

        [Browsable(false)]
        public override Array[] GetOutput()
        {
            return new Array[] { mAngle };
        }

        [Browsable(false)]
        public override string[] GetOutputNames()
        {
            return new string[] { "Disk Angle" };
        }

        /// <summary>
        /// Must be called before Angle is written, or Angle is null.
        /// </summary>
        protected void InitializeOutput(int size)
        {
            mAngle = new float[size];
        }
    }

	/// <summary>
	/// Runs the disk model directly on an RMS current series, with no phasor extraction.
	/// </summary>
	public class DiskOvercurrentOfflineRelay : DiskOvercurrentRelayBase
	{
		public void Analyze(int[] time, double[] rmsCurrent)
		{
			ArrayUtil.ValidateSameLength(time, rmsCurrent);
			BeginAnalysis();
			InitializeOutput(time.Length);

			int iTimeBegin = GetStartingTimeIndex(time);
			int iTimeEnd = GetEndingTimeIndex(time);

			ReportEvent(time[iTimeBegin], "Disk Overcurrent Offline Relay: Analysis started.");

			// Convert from degrees to radians.
			double maxAngle = ContactAngle / (360 / 2 / Math.PI);

			// Initial values.
			double currentAngle = 0;
			double rotspeed = 0;
			double prevRotSpeed = 0;
			double prevAccel = 0;

			// Compute the conversion factor for the current.
			double toCTSecondary = (double)CTSecondaryTap / CTPrimaryTap;

			// Loop through data.
			for (int i = 1 + iTimeBegin; i <= iTimeEnd; i++)
			{
				// Time interval, in seconds
				double deltaT = (time[i] - time[i-1]) * 1E-6;

				double current = rmsCurrent[i] * toCTSecondary;

				// Net spring and magnetic torque over inertia; with defaults, 10 A secondary gives
				// (100 * 1E-5 - 1E-3) / 1E-4 = 0, the pickup current.
				double accel = (current * current * MagneticTorqueConstant - SpringTorque) / DiskMomentOfInertia;

				// Apply reverse motion block,
				// If reverse motion is disabled and the acceleration opposes movement,
				// then acceleration should be zero.
				if (!EnableReverseMotion && accel < 0)
				{
					accel = 0;
				}

				// There is some rotational force determining the direction of motion.
				if ((currentAngle > 0 && accel < 0) || (currentAngle < maxAngle && accel > 0))
				{
					// Increase or decrease the velocity.
					rotspeed += deltaT * (accel + prevAccel) / 2;
					// Increase or decrease the angle.
					currentAngle += deltaT * (rotspeed + prevRotSpeed) / 2;
				}
				else
				{
					// The motion has stopped.
					// Show the acceleration as zero, too.
					rotspeed = 0;
					accel = 0;
				}
				// Contact closes at maximum distance.
				if (currentAngle > maxAngle)
				{
					currentAngle = maxAngle;
					ReportEvent(time[i], "The contact has closed.");
				}
				// Disk cannot move against spring.
				else if (currentAngle < 0)
				{
					currentAngle = 0;
				}

				// Index iTimeBegin itself is never written and stays zero.
				Angle[i] = (float)(currentAngle * 360 / 2 / Math.PI);

				prevRotSpeed = rotspeed;
				prevAccel = accel;
			}

			ReportEvent(time[iTimeEnd], "Analysis complete.");
		}
	}
}
