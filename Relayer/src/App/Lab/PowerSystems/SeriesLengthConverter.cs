/*
 * Int32 converter that returns the shared defaultValue when the shared display flag is set and
 * otherwise formats through Int32Converter.
 */
using System.ComponentModel;
using System.Globalization;

namespace App.Lab.PowerSystems
{
    internal class SeriesLengthConverter : Int32Converter
    {
        static bool display;
        static object defaultValue;

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, System.Type destinationType)
        {
            if(display) return defaultValue;
            return base.ConvertTo (context, culture, value, destinationType);
        }
    }
}
