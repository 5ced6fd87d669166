using System.ComponentModel;
using System.IO;
using System.Collections;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
    /// <summary>
    /// Represents a single channel of test data represented by bits.
    /// </summary>
    public class BitSeries : DataSeries
    {
        private BitArray bits;

        /// <summary>
        /// Gets a <b>BitArray</b> object used to store the data for this <b>BitSeries</b>.
        /// </summary>
        [Browsable(false)]
        public BitArray Bits
        {
            get { return this.bits; }
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="BitSeries"/> class.
        /// </summary>
        /// <param name="name">The name of the new data series.</param>
        /// <param name="bits">The bits to place in the new series.</param>
        public BitSeries(string name, BitArray bits)
        {
            this.seriesName = name;
            this.bits = bits;
        }

        /// <summary>
        /// Gets the unit of this series, which is always empty.
        /// </summary>
        [Browsable(false)]
        public string Unit
        {
            get { return string.Empty; }
            set { }
        }

        internal override int DataLength
        {
            get
            {
                if (this.bits == null)
                {
                    return 0;
                }

                return this.bits.Length;
            }
            // Resizing a BitArray truncates bits or pads with false; this throws when no array is
            // set.
            set
            {
                this.bits.Length = value;
            }
        }

        internal override object DataHolder
        {
            get { return bits; }
        }

        internal BitSeries CloneBitSeries()
        {
            // The copy has its own bits but no reference series.
            BitArray newBits = this.bits.Clone() as BitArray;
            BitSeries newItem = new BitSeries(this.Name, newBits);
            newItem.CopyMetadataFrom(this);

            return newItem;
        }

        /// <summary>
        /// Clones this instance of <see cref="BitSeries"/>.
        /// </summary>
        /// <returns>A new <see cref="BitSeries"/> object whose properties have the same values as this object.</returns>
        public override DataSeries Clone()
        {
            return CloneBitSeries();
        }

        /// <summary>
        /// Writes the data to the specified <see cref="BinaryWriter"/>.
        /// </summary>
        /// <param name="writer">The stream to which to write the data.</param>
        public override void WriteData(BinaryWriter writer)
        {
            writer.Write(ArrayUtil.BitArrayToBytes(bits));
        }
    }
}
