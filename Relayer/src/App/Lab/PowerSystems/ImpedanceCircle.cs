/*
 * Traces a circle in the impedance plane whose diameter runs from the origin to the zone
 * impedance. The ZoneImpedance setter stores half the modulus as the radius and half the real and
 * imaginary parts as the centre, and X and Y give the point at angle t. For 6+8j the centre is (3,
 * 4) and the radius 5.
 */
using System;
using System.ComponentModel;
using MathNet.Numerics;
using DorvaTix.Lab.Plots;

namespace App.Lab.PowerSystems
{
    internal class ImpedanceCircle : BasicFunctionOwner, IParametricCurve
    {
        private Complex impedance;
        private double magnitude;
        private double real;
        private double imaginary;

        public ImpedanceCircle(Complex zoneImpedance)
        {
            ZoneImpedance = zoneImpedance;
        }
        
        [TypeConverter(typeof(ComplexConverter))]
        public Complex ZoneImpedance
        {
            get
            {
                return impedance;
            }
            set
            {
                impedance = value;
                magnitude = (float)value.Modulus / 2.0;
                real = (float)value.Real / 2.0;
                imaginary = (float)value.Imag / 2.0;
            }
        }

        public double X(double t)
        {
            return magnitude * Math.Cos(t) + real;
        }

        public double Y(double t)
        {
            return magnitude * Math.Sin(t) + imaginary;
        }
    }
}
