using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Describes one series of a .dpf project: <c>Caption</c> is the series name, <c>Index</c> its
	/// position in the pool and <c>DataType</c> the element type; <c>Data</c> holds the values as
	/// written by <see cref="DataSeries.WriteData"/>.
	/// </summary>
	public class DataSeriesInfo : AnalyzerParameter
	{
		private int length;
		private string unit;
		private string description;
		private string reference;
		private bool bits;
		private bool defaultReference;
		private byte[] data;

		[XmlAttribute]
		public int Length
		{
			get { return length; }
			set { length = value; }
		}

		[XmlAttribute]
		public string Unit
		{
			get { return unit; }
			set { unit = value; }
		}

		[XmlAttribute]
		public string Description
		{
			get { return description; }
			set { description = value; }
		}

		/// <summary>
		/// Gets or sets the name of the reference series, null for none.
		/// </summary>
		[XmlAttribute]
		public string Reference
		{
			get { return reference; }
			set { reference = value; }
		}

		/// <summary>
		/// Gets or sets whether the series is a <see cref="BitSeries"/>.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool Bits
		{
			get { return bits; }
			set { bits = value; }
		}

		/// <summary>
		/// Gets or sets whether the series is the default reference of the pool.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(false)]
		public bool DefaultReference
		{
			get { return defaultReference; }
			set { defaultReference = value; }
		}

		public byte[] Data
		{
			get { return data; }
			set { data = value; }
		}
	}
}
