using System;
using System.ComponentModel;
using System.Globalization;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Shows an object's properties as an expandable node in the property grid; the node itself
	/// shows no text instead of the type name.
	/// </summary>
	public class BasicExpandableObjectConverter : ExpandableObjectConverter
	{
		public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
		{
			if(destinationType == typeof(string) && value != null)
			{
				return String.Empty;
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
	}
}
