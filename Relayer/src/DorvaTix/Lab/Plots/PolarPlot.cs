/*
 * Turns a user formula for the radius into a polar curve. FillClassInfo emits a public method
 * f(double t) that implements IPolarFunction and has the Formula text as its body. Once that class
 * is compiled and assigned through FunctionOwner, the setter keeps it as the function
 * GetCurrentPoint calls for each sampled angle.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Radius as a function of the angle: r = f(t).
	/// </summary>
	public interface IPolarFunction
	{
		double f(double t);
	}

	/// <summary>
	/// Plots r = f(t) in polar coordinates by sampling t from TFirst to TLast in steps of TStep;
	/// each sample is drawn at (r cos t, r sin t).
	/// </summary>
	public class PolarPlot : Plot2DBase
	{
		private IPolarFunction function;
		/// <summary>
		/// With the default angle range, this formula draws a unit circle.
		/// </summary>
		private string formula = "return 1;";

		public PolarPlot()
		{
			mVarFirst = 0;
			mVarLast = (float)(2 * Math.PI);
			// π/90 is two degrees, so the default range spans 180 steps.
			mVarStep = (float)(Math.PI / 90);
		}

		[Description("First angle computed, in radians.")]
		[Category(Plot2DGeneric.mCategory)]
		public float TFirst
		{
			get {return mVarFirst;}
			set {mVarFirst = value;}
		}

		[Description("Last angle computed, in radians.")]
		[Category(Plot2DGeneric.mCategory)]
		public float TLast
		{
			get {return mVarLast;}
			set {mVarLast = value;}
		}

		[Description("The angle step, in radians.")]
		[Category(Plot2DGeneric.mCategory)]
		public float TStep
		{
			get {return mVarStep;}
			set {mVarStep = value;}
		}

		[Description("C#: double f(double t)\nVB: Function f(t as Double) As Double")]
		[Category(Plot2DGeneric.mCategory)]
		public string Formula
		{
			get {return formula;}
			set {formula = value;}
		}

		protected override void FillClassInfo(CodeTypeDeclaration ctd)
		{
			ctd.BaseTypes.Add(typeof(IPolarFunction));
			CodeMemberMethod m = new CodeMemberMethod();
			m.Name = "f";
			m.ImplementationTypes.Add(typeof(IPolarFunction));
			m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(double), "t"));
			m.ReturnType = new CodeTypeReference(typeof(double));
			m.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			// The formula text becomes the whole method body, so it must return a double and may
			// use t.
			m.Statements.Add(new CodeSnippetStatement(formula));
			ctd.Members.Add(m);
		}

		protected override PointF GetCurrentPoint()
		{
			double r = function.f(mCurrentVar);
			// For example, r = 1 at t = π/2 gives the point (0, 1).
			return new PointF((float)(r * Math.Cos(mCurrentVar)), (float)(r * Math.Sin(mCurrentVar)));
		}

		internal override IBatchCommands FunctionOwner
		{
			get {return base.FunctionOwner;}
			set
			{
				base.FunctionOwner = value;
				// The cast gives null for an owner that does not implement IPolarFunction.
				function = value as IPolarFunction;
			}
		}
	}
}
