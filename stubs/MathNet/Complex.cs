// Stand-in for the old MathNet.Numerics Complex struct: the served MathNet.Numerics versions use
// System.Numerics.Complex and lack these names, so this replacement holds only the members that
// Relayer calls, working on System.Numerics.Complex.
namespace MathNet.Numerics
{
	using System;

	[Serializable]
	public struct Complex
	{
		readonly System.Numerics.Complex value;

		Complex(System.Numerics.Complex value)
		{
			this.value = value;
		}

		public static Complex FromRealImaginary(double real, double imag)
		{
			return new Complex(new System.Numerics.Complex(real, imag));
		}

		public double Real { get { return value.Real; } }

		public double Imag { get { return value.Imaginary; } }

		public double Modulus { get { return value.Magnitude; } }

		public static implicit operator Complex(double real)
		{
			return FromRealImaginary(real, 0);
		}

		public static Complex operator +(Complex a, Complex b)
		{
			return new Complex(a.value + b.value);
		}

		public static Complex operator -(Complex a, Complex b)
		{
			return new Complex(a.value - b.value);
		}

		public static Complex operator *(Complex a, Complex b)
		{
			return new Complex(a.value * b.value);
		}

		public static Complex operator /(Complex a, Complex b)
		{
			return new Complex(a.value / b.value);
		}
	}
}
