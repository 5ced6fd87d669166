/*
 * Plots y = f(x), where f is code the user writes as the Formula text. During class generation,
 * FillClassInfo adds a public f(double x) method to the generated class, using the formula as its
 * body, and marks the class as implementing IFormulaFunction. Once an instance of the compiled
 * class is assigned to FunctionOwner, it is also kept as the function that GetCurrentPoint
 * evaluates at each abscissa. Initialize clips the start and end to the chart's x axis along the
 * direction of the step, and IsComplete stops at that clipped end rather than at XLast.
 * FunctionOwner must be set to an instance that has f before drawing starts.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace DorvaTix.Lab.Plots 
{
	public class FXPlot : Plot2DBase 
	{

		private IFormulaFunction function;
		/// <summary>
		/// End abscissa after clipping to the visible x axis; Initialize sets it and IsComplete
		/// reads it.
		/// </summary>
		private float lastVar;
		/// <summary>
		/// The default body makes f the identity, so a new plot draws y = x.
		/// </summary>
		private string formula = "return x;";
		
		#region Constructor

		public FXPlot() {
		}

		#endregion

		#region Properties

		/// <summary>
		/// Abscissa where drawing starts
		/// </summary>
		[Description("Abscissa where drawing starts.")]
		[Category(Plot2DGeneric.mCategory)]
		public float XFirst
		{
		  get {return mVarFirst;}
		  set 
		  {
			  mVarFirst = value;
		  }
		}

		/// <summary>
		/// Abscissa where drawing ends
		/// </summary>
		[Description("Abscissa where drawing ends.")]
		[Category(Plot2DGeneric.mCategory)]
		public float XLast
		{
		  get {return mVarLast;}
		  set 
		  {
			  mVarLast = value;
		  }
		}

		/// <summary>
		/// How to increment X between each point
		/// </summary>
		[Description("How to increment X between each point.")]
		[Category(Plot2DGeneric.mCategory)]
		public float XStep
		{
		  get {return mVarStep;}
		  set 
		  {
			  mVarStep = value;
		  }
		}

		[Description("C#: double f(double x)\nVB: Function f(x as Double) As Double")]
		[Category(Plot2DGeneric.mCategory)]
		public string Formula 
		{
			get {return formula;}
			set {formula = value;}
		}
		#endregion

		#region DOM initialization

		protected override void FillClassInfo(CodeTypeDeclaration ctd) 
		{
			ctd.BaseTypes.Add(typeof(IFormulaFunction));
			
			CodeMemberMethod m = new CodeMemberMethod();
			m.Name = "f";
			m.ImplementationTypes.Add(typeof(IFormulaFunction));
			m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(double), "x"));
			m.ReturnType = new CodeTypeReference(typeof(double));
			m.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			// The formula text becomes the whole method body verbatim, so it must contain its own
			// return statement.
			m.Statements.Add(new CodeSnippetStatement(formula));
			ctd.Members.Add(m);
		}
		#endregion

		#region Helpers
		protected override void Initialize() 
		{
			// With a positive step, XFirst -5, XLast 5 and an axis from -2 to 3, drawing runs from
			// -2 to 3. With a negative step the roles swap: the start is clipped to the axis
			// maximum and the end to the axis minimum.
			lastVar = mVarStep > 0 ? Math.Min(chart.XAxis.Maximum, mVarLast) : Math.Max(chart.XAxis.Minimum, mVarLast);
			mCurrentVar = mVarStep > 0 ? Math.Max(chart.XAxis.Minimum, mVarFirst) : Math.Min(chart.XAxis.Maximum, mVarFirst);
		}

		protected override PointF GetCurrentPoint() 
		{
			// f returns a double that is narrowed to float here; a NaN result makes DrawCurve skip
			// the point.
			PointF pt = new PointF(mCurrentVar, (float)function.f(mCurrentVar));
			return pt;
		}

		protected override bool IsComplete() 
		{
			// This is the same half-step test as the base class, but against the clipped end. With
			// step 0.05 and an end of 3, the loop stops once x + 0.025 > 3, so the last point
			// drawn is close to 3.
			return mVarStep > 0 ? mCurrentVar + mVarStep / 2 > lastVar : mCurrentVar + mVarStep / 2 < lastVar;
		}

		internal IFormulaFunction FxFunctionOwner 
		{
			get {return function;}
		}

		/// <summary>
		/// The compiled owner also supplies f.
		/// </summary>
		internal override IBatchCommands FunctionOwner
		{
			get {return base.FunctionOwner;}
			set
			{
				base.FunctionOwner = value;
				// The as-cast yields null for an owner without f, so function follows the base
				// owner, including when the owner is cleared to null.
				function = value as IFormulaFunction;
			}
		}
		#endregion
	}
}
