/*
 * Converts a SizeF to and from the text "width, height" for property grids, while the expandable
 * base lets the grid show Width and Height separately.
 */
using System;
using System.Globalization;
using System.Drawing;
using System.ComponentModel;

namespace DorvaTix.Lab.Plots 
{
	public class SizeFConverter : ExpandableObjectConverter 
	{
		public SizeFConverter()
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
				// Splits on commas and parses the first two parts, so "2, 0.5" gives width 2 and
				// height 0.5; any parts after the second are ignored, and fewer than two parts
				// throws.
				string[] split = valueStr.Split(new char[]{','});
				return new SizeF(float.Parse(split[0]), float.Parse(split[1]));
			}
			
			return base.ConvertFrom(context, culture, value);
		}
		
		
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType) 
		{
			if (destinationType == typeof(string)) 
			{
				// Writes the same comma-separated form that ConvertFrom reads back.
				SizeF v = (SizeF)value;
				return 
					string.Format("{0}, {1}", v.Width, v.Height); 
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
