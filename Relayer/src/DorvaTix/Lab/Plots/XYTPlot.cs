/*
 * Plots a parametric curve whose x and y coordinates are user-written formulas of t. FillClassInfo
 * writes the two formula texts into methods X and Y of a generated class that implements
 * IParametricCurve. Once an instance of that class is assigned to FunctionOwner, the setter keeps
 * it as mF, and GetCurrentPoint evaluates both methods at the inherited current variable value.
 * TFirst, TLast and TStep expose the inherited variable range fields under time names.
 */
using System;
using System.Drawing;
using System.CodeDom;
using System.ComponentModel;

namespace DorvaTix.Lab.Plots
{
    public class XYTPlot : Plot2DBase
    {
        private IParametricCurve mF;
        private string mXFormula = "return 3 * Math.Sin(2 * t);";
        private string mYFormula = "return 2 * Math.Cos(3 * t);";

        public XYTPlot()
            : base()
        {
        }

        [CategoryAttribute("[Plot]"),
        DescriptionAttribute("First time value computed.")]
        public float TFirst
        {
            get { return mVarFirst; }
            set { mVarFirst = value; }
        }

        [CategoryAttribute("[Plot]"),
        DescriptionAttribute("Last time value computed.")]
        public float TLast
        {
            get { return mVarLast; }
            set { mVarLast = value; }
        }

        [CategoryAttribute("[Plot]"),
        DescriptionAttribute("The time step.")]
        public float TStep
        {
            get { return mVarStep; }
            set { mVarStep = value; }
        }

        [CategoryAttribute("[Plot]"),
        DescriptionAttribute("C#: double X(double t)\nVB: Function X(t as Double) As Double")]
        public string XFormula
        {
            get { return mXFormula; }
            set { mXFormula = value; }
        }

        [CategoryAttribute("[Plot]"),
        DescriptionAttribute("C#: double Y(double t)\nVB: Function Y(t as Double) As Double")]
        public string YFormula
        {
            get { return mYFormula; }
            set { mYFormula = value; }
        }

        protected override void FillClassInfo(CodeTypeDeclaration ctd)
        {
            string[] functionNames = new string[] { "X", "Y" };
            string[] functions = new string[] { mXFormula, mYFormula };

            ctd.BaseTypes.Add(typeof(IParametricCurve));
            for (int i = 0; i < functionNames.Length; i++)
            {
                CodeMemberMethod method = new CodeMemberMethod();
                method.Name = functionNames[i];
                method.ImplementationTypes.Add(typeof(IParametricCurve));
                method.Parameters.Add(
                    new CodeParameterDeclarationExpression(typeof(double), "t"));
                method.ReturnType = new CodeTypeReference(typeof(double));
                method.Attributes =
                    MemberAttributes.Public | MemberAttributes.Final;
                // Each formula is pasted verbatim as the method body, so it must be complete
                // statements ending in a return, in the language the generated code is built in,
                // as the defaults show.
                method.Statements.Add(new CodeSnippetStatement(functions[i]));
                ctd.Members.Add(method);
            }
        }

        protected override PointF GetCurrentPoint()
        {
            // mF must be set through FunctionOwner before this runs; both double results are
            // narrowed to float.
            PointF pnt = new PointF(Convert.ToSingle(mF.X(mCurrentVar)),
                Convert.ToSingle(mF.Y(mCurrentVar)));
            return pnt;
        }


        internal IParametricCurve ParamFunctionOwner
        {
            get { return mF; }
        }

        /// <summary>
        /// The compiled owner (or an ImpedanceCircle) also supplies X and Y.
        /// </summary>
        internal override IBatchCommands FunctionOwner
        {
            get { return base.FunctionOwner; }
            set
            {
                base.FunctionOwner = value;
                // The as cast leaves mF null when the owner does not implement IParametricCurve,
                // while the base owner is still set.
                mF = value as IParametricCurve;
            }
        }
    }
}
