using System;
using System.ComponentModel;
using System.Xml.Serialization;

namespace Workbench.Lab
{
	#region ValueTypeParameter Class

	/// <summary>Represents a value-type parameter type.</summary>
	public class ValueTypeParameter : ICloneable
	{
		#region Fields

		private TypeCode typeCode = TypeCode.Int32;
		private string parameterName;

		#endregion

		#region Constructors

		/// <summary>Initializes a new instance of the <see cref="ValueTypeParameter"/> class.</summary>
		public ValueTypeParameter() {}

		/// <summary>Initializes a new instance of the <see cref="ValueTypeParameter"/> class.</summary>
		/// <param name="name">The parameter name.</param>
		/// <param name="typeCode">The type code of the parameter.</param>
		public ValueTypeParameter(string name, TypeCode typeCode)
		{
			this.parameterName = name;
			this.typeCode = typeCode;
		}

		#endregion

		#region Properties

		/// <summary>Gets or sets the <see cref="System.TypeCode"/> of the value-type parameter.</summary>
		/// <value>One of the members of the <see cref="TypeCode"/> enumeration. The
		/// default value is <see cref="TypeCode.Int32"/>.</value>
		/// <exception cref="NotSupportedException">All reference type codes are not supported.</exception>
		[XmlAttribute()]
		public TypeCode TypeCode
		{
			get
			{
				return this.typeCode;
			}
			set
			{
				// Only the numeric types and Boolean and Char are accepted; any other code throws
				// and leaves the current value unchanged.
				switch (value)
				{
				#region Prohibit Reference Types

				case TypeCode.DBNull:
				case TypeCode.DateTime:
				case TypeCode.Empty:
				case TypeCode.Object:
				case TypeCode.String:
					throw new NotSupportedException("DBNull, DateTime, Empty, Object, and String type codes are not supported.");
				default:
					this.typeCode = value;
					break;
	
				#endregion
				}
			}
		}

		/// <summary>Gets or sets the name of the parameter.</summary>
		[XmlAttribute()]
		public string Name
		{
			get
			{
				return this.parameterName;
			}
			set
			{
				this.parameterName = value;
			}
		}

		/// <summary>Gets a formatted header name.</summary>
		[Browsable(false)]
		public string HeaderName
		{
			get
			{
				// For example, a parameter named Count with type code Int32 gives "Count (Int32)".
				return string.Format("{0} ({1})", parameterName, typeCode.ToString());
			}
		}

		#endregion

		#region Methods

		/// <summary>Returns the string representation of this instance.</summary>
		public override string ToString()
		{
			return HeaderName;
		}

		object ICloneable.Clone()
		{
			return Duplicate();
		}

		/// <summary>Returns a copy.</summary>
		public ValueTypeParameter Duplicate()
		{
			// Both fields are a string and an enum, so the copy shares nothing that can be
			// changed.
			return new ValueTypeParameter(parameterName, typeCode);
		}

		#endregion
	}
	
	#endregion
}
