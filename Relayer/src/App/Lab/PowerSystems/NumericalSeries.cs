using System;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
    /// <summary>
    /// A data series backed by an array of numbers.
    /// </summary>
    public class NumericalSeries : DataSeries
    {
        /// <summary>
        /// Start at the empty-range sentinels; with no non-NaN values Minimum stays +Infinity and
        /// Maximum -Infinity.
        /// </summary>
        private double minimum = double.PositiveInfinity;
        private double maximum = double.NegativeInfinity;
        private Array data;
        private bool sortedDetermined;
        private bool sorted;
        private EventHandler baseTypeChanged=null;

        /// <summary>
        /// Initializes a new instance of the <see cref="NumericalSeries"/> class.
        /// </summary>
        /// <param name="name">The name of the series.</param>
        /// <param name="data">The array containing numerical data.</param>
        public NumericalSeries(string name,Array data)
        {
            base.seriesName = name;
            this.data = data;
            try
            {
                ComputeStatistics();
            }
            catch(InvalidCastException)
            {
            }
        }

        /// <summary>
        /// Gets a <see cref="System.Array"/> containing data points.
        /// </summary>
        [Browsable(false)]
        public Array Data
        {
            get
            {
                return data;
            }
        }

        /// <summary>
        /// Gets the smallest value stored in the series.
        /// </summary>
        /// <value>The smallest value stored in the series.</value>
        public double Minimum
        {
            get
            {
                return minimum;
            }
        }

        /// <summary>
        /// Gets the greatest value stored in the series
        /// </summary>
        /// <value>The greatest value stored in the series.</value>
        public double Maximum
        {
            get
            {
                return maximum;
            }
        }

        internal void ComputeStatistics()
        {
            maximum = double.NegativeInfinity;
            minimum = double.PositiveInfinity;

            bool isSorted=true;
            // prev starts at the first element; a leading NaN does not break sortedness because
            // NaN compares false.
            Double prev=data.Length > 0 ? Convert.ToDouble(data.GetValue(0)) : Double.NaN;
            for(int i=0;i<data.Length;i++)
            {
                Double val=Convert.ToDouble(data.GetValue(i));
                if(!Double.IsNaN(val))
                {
                    if(val > maximum)
                        maximum = val;
                    if(val < minimum)
                        minimum = val;
                    // Sorted means strictly increasing over the non-NaN values; equal neighbours,
                    // as in 1, 2, 2, clear it.
                    if(isSorted)
                        if(i != 0 && prev>=val)
                            isSorted = false;
                    prev = val;
                }
            }

            sorted = isSorted;
            sortedDetermined = true;
        }

        internal override int DataLength
        {
            set
            {
                // Resizing keeps the leading min(old, new) elements; when grown, the extra
                // elements keep the new array's default values.
                Array buf=ArrayUtil.CreateArray(BaseType,value);
                Array.Copy(data,0,buf,0, Math.Min(value,data.Length));
                data = buf;
            }
            get
            {
                // The getter tolerates a null array, but the setter does not.
                return data == null ? 0 : data.Length;
            }
        }

        internal override object DataHolder
        {
            get
            {
                return data;
            }
        }

        /// <summary>
        /// Gets or sets the base type.
        /// </summary>
        /// <value>The base type.</value>
        public TypeCode BaseType
        {
            set
            {
                data = ArrayUtil.ConvertArray(data,value);
                // A type conversion can change ordering through rounding, so sortedness must be
                // computed again.
                sortedDetermined = false;
                OnBaseTypeChanged();
            }
            get
            {
                return Type.GetTypeCode(data.GetType().GetElementType());
            }
        }

        internal bool SortedDetermined
        {
            get
            {
                return sortedDetermined;
            }
        }

        internal bool Sorted
        {
            get
            {
                return sorted;
            }
        }

        internal NumericalSeries CopySeries()
        {
            // Clone is shallow for the array, which is enough for arrays of value-type elements
            // such as numbers.
            Array newdata = Data.Clone() as Array;
            NumericalSeries newset = new NumericalSeries(Name,newdata);
            newset.CopyMetadataFrom(this);
            return newset;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <returns>A <see cref="NumericalSeries"/> object that has the same 
        /// data as, but is independent from the original.</returns>
        public override DataSeries Clone()
        {
            return CopySeries();
        }

        internal override void OnDataChanged() 
        {
            base.OnDataChanged ();
            // Data edits invalidate sortedness only; Minimum and Maximum stay as they were until
            // ComputeStatistics runs again.
            sortedDetermined = false;
        }

        internal event EventHandler BaseTypeChanged
        {
            add 
            {
                baseTypeChanged += value;
            }
            remove 
            {
                baseTypeChanged -= value;
            }
        }

        internal virtual void OnBaseTypeChanged() 
		{
            if(baseTypeChanged != null)
                baseTypeChanged(this,EventArgs.Empty);
		}

        /// <summary>
        /// Writes data to a <see cref="BinaryWriter"/>. The format of the data can 
        /// vary depending on when <see cref="NumericalSeries"/> is inherited.
        /// </summary>
        /// <param name="writer">A <see cref="BinaryWriter"/> writer.</param>
        public override void WriteData(BinaryWriter writer)
        {
            ArrayUtil.WriteArray(data,writer);
        }
    }
}
