namespace Workbench.Lab
{
	using System;
	using System.Collections;
	using System.IO;


	/// <summary>
	/// Provides tools to deal with raw data arrays such as the ones we use in Relayer.
	/// </summary>
	public sealed class ArrayUtil
	{
		private ArrayUtil()
		{
		}


		/// <summary>
		/// Verifies that the length of the specified arrays are all the same.
		/// </summary>
		/// <param name="arrays">The arrays to inspect.</param>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="arrays"/> is <c>null</c>, or one of the arrays in it is <c>null</c>.
		/// </exception>
		/// <exception cref="ArraySizeMismatchException">
		/// If an array with a mismatching size is found.
		/// </exception>
		public static void ValidateSameLength(params Array[] arrays)
		{
			if (arrays == null) {
				throw new ArgumentNullException("arrays");
			}
			if (arrays.Length != 0) {
				/*
				 * Assume the first array is of correct dimensions by
				 * checking first and then comparing subsequent (including
				 * the first one) with this one. We do it this way to avoid
				 * a useless loop when the first array is indeed correct.
				 */
				int length = 0;
				// A null first entry leaves the length at 0, and the loop then throws for index 0.
				// The first array is checked against itself too.
				if (arrays[0] != null) {
					length = arrays[0].Length;
				}

				for (int i = 0; i < arrays.Length; i++) {
					if (arrays[i] == null) {
						// The reported name is "array" plus the index, for example array2 for the
						// third entry.
						throw new ArgumentNullException("array" + i);
					}
					if (arrays[i].Length != length) {
						throw new ArraySizeMismatchException("array" + i);
					}
				}
			}
		}


		/// <summary>
		/// Gets whether the specified array is empty or null.
		/// </summary>
		/// <param name="value">The <see cref="Array"/> to inspect.</param>
		/// <returns>
		/// 	<c>true</c> if the specified <paramref name="value"/> is empty or null;
		/// otherwise, <c>false</c>.
		/// </returns>
		public static bool IsNullOrEmpty(Array value)
		{
			return value == null || value.Length == 0;
		}


		/// <summary>
		/// Gets the index of the first element in the specified array that
		/// is not smaller than the specified value.
		/// </summary>
		/// <param name="v">The value to compare.</param>
		/// <param name="data">The source array.</param>
		/// <param name="indexFirst">The index to start from.</param>
		/// <param name="indexLast">The index where too stop.</param>
		/// <returns>
		///		The index of a value in <paramref name="data"/> that is not smaller than
		///		<paramref name="v"/> in the range <paramref name="indexFirst"/> to
		///		<paramref name="indexLast"/>, or the nearest index within the range of the
		///		array.
		///	</returns>
		/// <remarks>
		///		Take caution when using it as it does not check the input values,
		///		thus might raise exceptions.
		///	</remarks>
		public static int LowerBound(float v, Array data, int indexFirst, int indexLast)
		{
			// Go through the array until the value falls within the given range
			int i = Math.Max(0, indexFirst);
			// The end is clamped to the last index. If the scan reaches end without finding a
			// value, end is returned even if that element is still smaller than v.
			int end = Math.Min(indexLast, data.Length - 1);
			// Every element is converted to float, so the array must hold values that
			// Convert.ToSingle accepts. The search is linear, not binary.
			while ((i < end) && ((float) Convert.ToSingle(data.GetValue(i)) < v)) {
				i++;
			}
			return i;
		}


		/// <summary>
		/// Writes the array structure to a binary stream (no dimensionality information included).
		/// </summary>
		/// <param name="writer">The output stream.</param>
		/// <param name="data">The source array.</param>
		/// <remarks>
		/// <para>The full structure is not sent, do inspect the <paramref name="data"/>'s
		/// Rank prior to calling.</para>
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="data"/> or <paramref name="writer"/> is <c>null</c>.
		/// </exception>
		public static void WriteArray(Array data, BinaryWriter writer)
		{
			if (data == null) {
				throw new ArgumentNullException("data");
			}
			if (writer == null) {
				throw new ArgumentNullException("writer");
			}
			// An empty array writes nothing, so its element type cannot be told apart from an
			// absent one when reading.
			if (data.Length == 0) {
				return;
			}

			// The type comes from the first element's runtime type. A null first element throws
			// here.
			switch (Type.GetTypeCode(data.GetValue(0).GetType())) {
				// DBNull, Empty, DateTime and String arrays are skipped silently and write no
				// bytes.
				case TypeCode.DBNull:
					break;

				case TypeCode.Empty:
					break;

				case TypeCode.Boolean:
					bool[] boolData = data as bool[];
					for (int i = 0; i < boolData.Length; i++) {
						writer.Write(boolData[i]);
					}
					break;

				case TypeCode.Byte:
					byte[] byteData = data as byte[];
					// The byte and char overloads write the whole array at once. The char form is
					// encoded by the writer's encoding, so it may use more than one byte per char.
					writer.Write(byteData);
					break;

				case TypeCode.Char:
					char[] charData = data as char[];
					writer.Write(charData);
					break;

				case TypeCode.DateTime:
					break;

				case TypeCode.Decimal:
					decimal[] decData = data as decimal[];
					for (int i = 0; i < decData.Length; i++) {
						writer.Write(decData[i]);
					}
					break;

				case TypeCode.Double:
					double[] doubleData = data as double[];
					for (int i = 0; i < doubleData.Length; i++) {
						writer.Write(doubleData[i]);
					}
					break;

				case TypeCode.Int16:
					short[] shortData = data as short[];
					for (int i = 0; i < shortData.Length; i++) {
						writer.Write(shortData[i]);
					}
					break;

				case TypeCode.Int32:
					int[] intData = data as int[];
					for (int i = 0; i < intData.Length; i++) {
						writer.Write(intData[i]);
					}
					break;

				case TypeCode.Int64:
					long[] longData = data as long[];
					for (int i = 0; i < longData.Length; i++) {
						writer.Write(longData[i]);
					}
					break;

				case TypeCode.SByte:
					sbyte[] sbyteData = data as sbyte[];
					for (int i = 0; i < sbyteData.Length; i++) {
						writer.Write(sbyteData[i]);
					}
					break;

				case TypeCode.Single:
					float[] floatData = data as float[];
					for (int i = 0; i < floatData.Length; i++) {
						writer.Write(floatData[i]);
					}
					break;

				case TypeCode.String:
					break;

				case TypeCode.UInt16:
					ushort[] ushortData = data as ushort[];
					for (int i = 0; i < ushortData.Length; i++) {
						writer.Write(ushortData[i]);
					}
					break;

				case TypeCode.UInt32:
					uint[] uintData = data as uint[];
					for (int i = 0; i < uintData.Length; i++) {
						writer.Write(uintData[i]);
					}
					break;

				case TypeCode.UInt64:
					ulong[] ulongData = data as ulong[];
					for (int i = 0; i < ulongData.Length; i++) {
						writer.Write(ulongData[i]);
					}
					break;
			}
		}


		/// <summary>
		/// Returns a simple array structure from a binary stream (no dimensionality information included).
		/// </summary>
		/// <param name="reader">The input stream.</param>
		/// <param name="typeCode">The type code of the data to be found in the stream.</param>
		/// <param name="length">The length of the data inside the stream.</param>
		/// <exception cref="ArgumentNullException">
		/// If <paramref name="reader"/> is <c>null</c>.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// If <paramref name="length"/> is negative or zero.
		/// </exception>
		public static Array ReadArray(BinaryReader reader, TypeCode typeCode, int length)
		{
			if (reader == null) {
				throw new ArgumentNullException("reader");
			}
			// A length of zero is rejected, which matches WriteArray writing nothing for empty
			// arrays.
			if (length <= 0) {
				throw new ArgumentOutOfRangeException("length");
			}

			switch (typeCode) {
				case TypeCode.DBNull:
					break;

				case TypeCode.Empty:
					break;

				case TypeCode.Boolean:
					bool[] vB = new bool[length];
					for (int i = 0; i < vB.Length; i++) {
						vB[i] = reader.ReadBoolean();
					}
					return vB;

				case TypeCode.Byte:
					// ReadBytes and ReadChars may return fewer items than requested at end of
					// stream. The other cases throw EndOfStreamException.
					return reader.ReadBytes(length);

				case TypeCode.Char:
					return reader.ReadChars(length);

				case TypeCode.DateTime:
					break;

				case TypeCode.Decimal:
					decimal[] vD = new decimal[length];
					for (int i = 0; i < vD.Length; i++) {
						vD[i] = reader.ReadDecimal();
					}
					return vD;

				case TypeCode.Double:
					double[] vF8 = new double[length];
					for (int i = 0; i < vF8.Length; i++) {
						vF8[i] = reader.ReadDouble();
					}
					return vF8;

				case TypeCode.Int16:
					short[] vI16 = new short[length];
					for (int i = 0; i < vI16.Length; i++) {
						vI16[i] = reader.ReadInt16();
					}
					return vI16;

				case TypeCode.Int32:
					int[] vI32 = new int[length];
					for (int i = 0; i < vI32.Length; i++) {
						vI32[i] = reader.ReadInt32();
					}
					return vI32;

				case TypeCode.Int64:
					long[] vI64 = new long[length];
					for (int i = 0; i < vI64.Length; i++) {
						vI64[i] = reader.ReadInt64();
					}
					return vI64;

				case TypeCode.SByte:
					sbyte[] vI8 = new sbyte[length];
					for (int i = 0; i < vI8.Length; i++) {
						vI8[i] = reader.ReadSByte();
					}
					return vI8;

				case TypeCode.Single:
					float[] vF4 = new float[length];
					for (int i = 0; i < vF4.Length; i++) {
						vF4[i] = reader.ReadSingle();
					}
					return vF4;

				case TypeCode.String:
					break;

				case TypeCode.UInt16:
					ushort[] vUI16 = new ushort[length];
					for (int i = 0; i < vUI16.Length; i++) {
						vUI16[i] = reader.ReadUInt16();
					}
					return vUI16;

				case TypeCode.UInt32:
					uint[] vUI32 = new uint[length];
					for (int i = 0; i < vUI32.Length; i++) {
						vUI32[i] = reader.ReadUInt32();
					}
					return vUI32;

				case TypeCode.UInt64:
					ulong[] vUI64 = new ulong[length];
					for (int i = 0; i < vUI64.Length; i++) {
						vUI64[i] = reader.ReadUInt64();
					}
					return vUI64;

				default:
					return null;
			}

			// This is reached for the type codes that break out of the switch: DBNull, Empty,
			// DateTime and String.
			return null;
		}


		/// <summary>
		/// Creates a new simple array of the specified type and size.
		///	</summary>
		/// <param name="typeCode">The type code.</param>
		/// <param name="length">The length.</param>
		public static Array CreateArray(TypeCode typeCode, int length)
		{
			switch (typeCode) {
				case TypeCode.Boolean:
					return new bool[length];

				case TypeCode.Byte:
					return new byte[length];

				case TypeCode.Char:
					return new char[length];

				case TypeCode.Decimal:
					return new decimal[length];

				case TypeCode.Double:
					return new double[length];

				case TypeCode.Int16:
					return new short[length];

				case TypeCode.Int32:
					return new int[length];

				case TypeCode.Int64:
					return new long[length];

				case TypeCode.SByte:
					return new sbyte[length];

				case TypeCode.Single:
					return new float[length];

				case TypeCode.UInt16:
					return new ushort[length];

				case TypeCode.UInt32:
					return new uint[length];

				case TypeCode.UInt64:
					return new ulong[length];

				default:
					throw new NotSupportedException();
			}
		}


		/// <summary>
		/// Converts the specified array to another type.
		/// </summary>
		/// <param name="source">The source array.</param>
		/// <param name="typeCode">The target type code.</param>
		/// <returns>An array of the target type.</returns>
		public static Array ConvertArray(Array source, TypeCode typeCode)
		{
			Array dest = CreateArray(typeCode, source.Length);
			try {
				// Array.Copy handles widening primitive conversions. Types it cannot copy between
				// fall back to converting each element, which may still throw.
				Array.Copy(source, dest, source.Length);
			} catch (ArrayTypeMismatchException) {
				for (int i = 0; i < source.Length; i++) {
					dest.SetValue(Convert.ChangeType(source.GetValue(i), typeCode), i);
				}
			}
			return dest;
		}


		/// <summary>
		/// Reads a bit array from the binary stream.
		/// </summary>
		/// <param name="reader">The input stream.</param>
		/// <param name="length">The number of bits.</param>
		/// <returns>A BitArray containing the data.</returns>
		public static BitArray ReadBitArray(BinaryReader reader, int length)
		{
			// Read 8 bit-pixels per byte
			int byteLen = (((length - 1) + 8) / 8);
			byte[] byteData = reader.ReadBytes(byteLen);

			BitArray bits = new BitArray(byteData);
			// Truncating to the requested length drops the unused high bits of the last byte.
			bits.Length = length; // Throw away garbage from last byte read

			return bits;
		}

		/// <summary>
		/// Packs a bit array into bytes, 8 bits per byte with the lowest bit first, as
		/// <see cref="ReadBitArray"/> reads them.
		/// </summary>
		public static byte[] BitArrayToBytes(BitArray bits)
		{
			byte[] bytes = new byte[(bits.Length + 7) / 8];
			bits.CopyTo(bytes, 0);
			return bytes;
		}
	}
}
