/*
 * Lets a property grid edit a MathNet Complex value as text and expand it into its parts.
 * ConvertFrom splits the text at commas, parses the first part as the real part and the second,
 * with trailing 'i' trimmed, as the imaginary part. ConvertTo writes the same "real, imagi" shape,
 * so 3 and -4 become "3, -4i", which parses back to the same value. Other source and destination
 * types go to ExpandableObjectConverter.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using MathNet.Numerics;
using DorvaTix.Lab.Plots;

namespace App.Lab.PowerSystems
{
	public class ComplexConverter : ExpandableObjectConverter
	{
        public ComplexConverter()
            : base()
        {
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }
            return base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
        {
            string s = value as string;
            if (s != null)
            {
                string[] vals = s.Split(',');
                double real = Double.Parse(vals[0]);
                string imaginaryString = vals[1];
                // TrimEnd removes every trailing 'i', so both "-4i" and "-4" give -4.
                double imaginary = Double.Parse(imaginaryString.TrimEnd('i'));
                return Complex.FromRealImaginary(real, imaginary);
            }
            return base.ConvertFrom(context, culture, value);
        }

        public override object ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                Complex complex = (Complex) value;
                return String.Format("{0}, {1}i", complex.Real, complex.Imag);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
	}
}
