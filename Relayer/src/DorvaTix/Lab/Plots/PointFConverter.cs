/*
 * Converts a PointF to and from the text "x, y" for property grids, while the expandable base lets
 * the grid show X and Y separately.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;

namespace DorvaTix.Lab.Plots 
{
	public class PointFConverter : ExpandableObjectConverter 
	{
		public PointFConverter()
		{
		}

		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
			if (sourceType == typeof(string)) {
				return true;
			}
			return base.CanConvertFrom(context, sourceType);
		}
		
		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
		{
			string valueStr = value as string;
			if (valueStr != null) 
			{
				// Splits on commas and parses the first two parts, so "1.5, 2" gives (1.5, 2); any
				// parts after the second are ignored, and fewer than two parts throws.
				string[] split = valueStr.Split(new char[]{','});
				return new PointF(float.Parse(split[0]), float.Parse(split[1]));
			}
			
			return base.ConvertFrom(context, culture, value);
		}
		
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(string)) 
			{
				// Writes the same comma-separated form that ConvertFrom reads back.
				PointF v = (PointF)value;
				return 
					string.Format("{0}, {1}", v.X, v.Y); 
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
