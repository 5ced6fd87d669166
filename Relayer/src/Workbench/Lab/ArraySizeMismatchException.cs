namespace Workbench.Lab
{
	using System;

	/// <summary>
	/// Thrown by ArrayUtil.ValidateSameLength when an array's length differs from the first one's.
	/// </summary>
	[Serializable]
	public class ArraySizeMismatchException : ArgumentException
	{
		public ArraySizeMismatchException(string paramName)
			: base("The array's length differs from the others'.", paramName)
		{
		}
	}
}
