/*
 * Converts between a series reference and its display name for the property grid, using the data
 * pool of the active editor when that editor is a SeriesDocument. The standard values come from
 * the pool's GetNumericalExcept, given the series being edited. The None text maps to and from
 * null, and any other name is looked up with FindNumericalByName.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Windows.Forms;
using System.ComponentModel;
using System.ComponentModel.Design;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
    /// <summary>
    /// Offers the numerical series of the active document's pool that can serve as the reference
    /// of a series, as a fixed drop-down list.
    /// </summary>
    internal class SeriesReferenceConverter : TypeConverter
    {
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return true;
        }

        public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            SeriesDocument plot = AppHost.ActiveEditor as SeriesDocument;
            if(plot != null)
            {            
                // The grid may edit one series or several; a single one is wrapped so the pool
                // always gets an array.
                DataSeries dataSeries = context.Instance as DataSeries;
                DataSeries[] editedSeries = context.Instance as DataSeries[];
                if(editedSeries == null && dataSeries !=null)
                {
                    editedSeries = new DataSeries[] { dataSeries };
                }
                // The edited series go to the pool as the exclusion list; the list is null when
                // the grid instance is neither a DataSeries nor an array of them.
                ICollection values = plot.DataPool.GetNumericalExcept(editedSeries); 
                return new StandardValuesCollection(values);
            }
            // Without an active SeriesDocument no drop-down list is offered.
            return null;
        }

        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType.Equals(typeof(string));
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) 
        {
            SeriesDocument plot = AppHost.ActiveEditor as SeriesDocument;
            string baseSeriesName = value as string;
            // The None text is checked first, so it maps to null even when no SeriesDocument is
            // active.
            if(baseSeriesName == Strings.GetString("Text.None"))
            { 
                return null;
            }
            if(plot != null && baseSeriesName != null)
            {
                return plot.DataPool.FindNumericalByName(baseSeriesName);
            }
            // Reached when there is no active SeriesDocument or the value is not a string.
            throw new NotSupportedException();
        }

        public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
        {
            if (destinationType.Equals(typeof(string)))
            { 
                return true;
            }
            return base.CanConvertTo(context, destinationType);
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            // Null is checked before the destination type, so a missing reference shows as the
            // None text whatever type is asked for.
            if(value == null) return Strings.GetString("Text.None");
            if (destinationType.Equals(typeof(string)))
            {
                // A non-null reference shows its ToString text, which is the name ConvertFrom
                // later looks up.
                return value.ToString();
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }
}
