/*
 * Wraps a Plot2DBase so that its point character and font appear as one property in a property
 * grid. GlyphConverter turns the wrapper into text through ToString, and GlyphEditor opens a
 * GlyphSelectorForm on the owning plot. The form changes the plot directly and the wrapper holds
 * no value of its own, so the editor hands back the same object and only signals that the
 * component changed.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Globalization;
using System.Windows.Forms;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// The point symbol of a plot as the property grid shows it: the character with its font.
	/// Its editor opens the glyph selector, which writes the choice back to the plot.
	/// </summary>
	[Editor(typeof(PlotGlyph.GlyphEditor), typeof(UITypeEditor))]
	[TypeConverter(typeof(PlotGlyph.GlyphConverter))]
	public sealed class PlotGlyph
	{
		private Plot2DBase owner;

		public PlotGlyph(Plot2DBase owner)
		{
			this.owner = owner;
		}

		internal Plot2DBase Owner
		{
			get {return owner;}
		}

		public override string ToString()
		{
			// A '\0' point character shows as an empty string.
			if(owner.PointCharacter == '\0')
			{
				return "";
			}
			// 'o' with a DrawFont named Sans gives "o (Sans)"; without a font only the character
			// is shown.
			return owner.DrawFont != null ? String.Format("{0} ({1})", owner.PointCharacter, owner.DrawFont.Name) : owner.PointCharacter.ToString();
		}

		internal sealed class GlyphConverter : TypeConverter
		{
			public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
			{
				if(destinationType == typeof(string) && value is PlotGlyph)
				{
					return value.ToString();
				}
				return base.ConvertTo(context, culture, value, destinationType);
			}
		}

		internal sealed class GlyphEditor : UITypeEditor
		{
			public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
			{
				return UITypeEditorEditStyle.Modal;
			}

			public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
			{
				PlotGlyph glyph = value as PlotGlyph;
				if(glyph != null)
				{
					using(GlyphSelectorForm form = new GlyphSelectorForm(glyph.Owner))
					{
						// OnComponentChanged is raised only after OK and only when the grid
						// supplied a context, so the grid can refresh the shown text.
						if(form.ShowDialog() == DialogResult.OK && context != null)
						{
							context.OnComponentChanged();
						}
					}
				}
				// The same object is returned in every case; the selection lives in the owner.
				return value;
			}
		}
	}
}
