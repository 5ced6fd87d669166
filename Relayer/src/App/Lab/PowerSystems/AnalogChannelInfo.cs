/*
 * Parses one comma-split analog channel line of a COMTRADE configuration and turns raw integer
 * samples into engineering values. The constructor keeps only fields 1, 4, 5 and 6 (name, unit, a,
 * b) and ignores the rest; Scale then applies a and b to each sample.
 */
using System;
using System.Globalization;

namespace App.Lab.PowerSystems
{
    /// <summary>
    /// One analog channel line of a COMTRADE configuration file:
    /// "An,ch_id,ph,ccbm,uu,a,b,skew,min,max[,primary,secondary,PS]".
    /// </summary>
    public class AnalogChannelInfo
    {
        private string name;
        private string unit;
        private double factor;
        private double offset;

        internal AnalogChannelInfo(string[] fields)
        {
            // Index 6 holds b, so at least seven fields are needed; the line is rejected here
            // before any field is read.
            if (fields.Length < 7)
            {
                throw new FormatException("Analog channel line has too few fields: " + string.Join(",", fields));
            }
            name = fields[1].Trim();
            unit = fields[4].Trim();
            // Invariant culture keeps '.' as the decimal separator whatever the machine locale; a
            // non-numeric a or b throws FormatException.
            factor = double.Parse(fields[5].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
            offset = double.Parse(fields[6].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Scales a raw sample: a * raw + b.
        /// </summary>
        public double Scale(int raw)
        {
            // With a = 0.01 and b = 0, a raw 2000 gives 20.
            return factor * raw + offset;
        }

        public string GetName()
        {
            return name;
        }

        public string GetUnit()
        {
            return unit;
        }
    }
}
