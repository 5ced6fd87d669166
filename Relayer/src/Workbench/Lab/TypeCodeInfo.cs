using System;

namespace Workbench.Lab
{
	/// <summary>
	/// Element sizes and types of the value-type codes a <see cref="ValueTypeParameter"/> accepts.
	/// </summary>
	public sealed class TypeCodeInfo
	{
		private TypeCodeInfo()
		{
		}

		/// <summary>
		/// Gets the size in bytes of one element of the type; 0 for codes that are not value types.
		/// </summary>
		public static int SizeOf(TypeCode typeCode)
		{
			switch (typeCode)
			{
				case TypeCode.Boolean:
				case TypeCode.Byte:
				case TypeCode.SByte:
					return 1;
				case TypeCode.Char:
				case TypeCode.Int16:
				case TypeCode.UInt16:
					return 2;
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Single:
					return 4;
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Double:
					return 8;
				case TypeCode.Decimal:
					return 16;
				default:
					return 0;
			}
		}

		/// <summary>
		/// Gets the system type of the type code.
		/// </summary>
		public static Type SystemType(TypeCode typeCode)
		{
			return ArrayUtil.CreateArray(typeCode, 0).GetType().GetElementType();
		}
	}
}
