/*
 * Holds the state that every 2D plot shares (title, visibility, user declarations and batch hook
 * code) and turns it into a CodeDOM class. GenerateClass first clears the current owner, then
 * emits a sealed class deriving from FunctionOwnerBase and implementing IBatchCommands. That class
 * holds the declarations snippet and three batch methods whose bodies are the user's strings, and
 * FillClassInfo lets a subclass add further members. An instance of the compiled class comes back
 * through SetFunctionOwner. CanRender requires that instance for programmable plots, Parameters
 * shows it in a property grid, and LoadParameters and SaveParameters copy its properties to and
 * from ParameterItems for XML persistence.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Reflection;
using System.Xml.Serialization;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots 
{
	public abstract partial class Plot2DGeneric : IDisposable 
	{
		protected internal const string mCategory = "[Plot]";
		private const string paramsCategory = "[ Params. ]";
		private const string batchCategory = "Batch";
		/// <summary>
		/// The chart this plot belongs to; subclasses read its axes to clip their drawing range.
		/// </summary>
		internal SurfacePlot chart;
		private string title;
		private bool visible;
		private bool showCursor;
		private string declarations;
		/// <summary>
		/// Compiled instance of the generated class; null until SetFunctionOwner runs, and reset to
		/// null by GenerateClass.
		/// </summary>
		private IBatchCommands functionOwner;
		private string initializer;
		private bool highlighted;
		// For serialization
		[XmlArray("Parameters")]
		[XmlArrayItem("Param")]
		public FolderEntry[] ParameterItems;
		// Batch
		// Initialization
		private string batchInit;
		// Processing
		private string batchStep;
		// Shutdown
		private string batchExit;
		private bool batchDrawing;
		/// <summary>
		/// Initial step, final step and increment for batch drawing. For example, 0, 3 and 1 draw
		/// the curve three times, and BatchStep is called with 1, 2 and 3 after the successive
		/// passes.
		/// </summary>
		private StepRange batchSetup;

		[Browsable(false)]
		[XmlIgnore]
		public bool IsHighlighted 
		{
			get {return highlighted;}
			set {highlighted = value;}
		}
		#region High-level methods

		~Plot2DGeneric() 
		{
			Dispose(false);
		}
		#endregion

		#region Properties

		[DefaultValue("")]
		public string Title 
		{
			get {return title;}
			set {title = value;}
		}

		[DefaultValue(true)]
		public bool Visible 
		{
			get {return visible;}
			set {visible = value;}
		}

		[DefaultValue("")]
		[Category(paramsCategory)]
		public string Declarations 
		{
			get {return declarations;}
			set 
			{
				declarations = value;
			}
		}

		[DefaultValue(false)]
		[XmlIgnore]
		public bool ShowCursor 
		{
			get {return showCursor;}
			set {showCursor = value;}
		}

		[TypeConverter(typeof(BasicExpandableObjectConverter))]
		[XmlIgnore]
		[Category(paramsCategory)]
		[Description("Displays properties listed in the Declarations section")]
		public object Parameters 
		{
			// Returns the compiled owner itself, so the expandable converter shows the properties
			// that the declarations define; null before compilation.
			get {return FunctionOwner;}
		}

		// batch
		[Category(batchCategory)]
		[DefaultValue(false)]
		public bool BatchDrawing 
		{
			get {return batchDrawing;}
			set {batchDrawing = value;}
		}

		[Category(batchCategory)]
		[DefaultValue("")]
		public string BatchInit 
		{
			get {return batchInit;}
			set {batchInit = value;}
		}

		[DefaultValue("")]
		[Category(batchCategory)]
		public string BatchStep 
		{
			get {return batchStep;}
			set {batchStep = value;}
		}

		[DefaultValue("")]
		[Category(batchCategory)]
		public string BatchExit 
		{
			get {return batchExit;}
			set {batchExit = value;}
		}

		[TypeConverter(typeof(BasicExpandableObjectConverter))]
		[Category(batchCategory)]
		public StepRange BatchSetup 
		{
			get {return batchSetup;}
			set {batchSetup = value;}
		}
		[Category(paramsCategory)]
		[DefaultValue("")]
		public string Initializer 
		{
			get {return initializer;}
			set 
			{
				initializer = value;
			}
		}

		#endregion

		#region DOM initialization

		internal void GenerateClass(CodeTypeDeclaration ctd) 
		{
			// Clearing the owner first means a programmable plot cannot render until
			// SetFunctionOwner supplies an instance of the newly compiled class.
			FunctionOwner = null;
			// The declarations text is inserted verbatim as raw class members, so it can define
			// fields and properties that the batch bodies and the formula use.
			CodeSnippetTypeMember declarationsSnippet = new CodeSnippetTypeMember(declarations);
			ctd.Members.Add(declarationsSnippet);

			ctd.IsClass = true;
			ctd.TypeAttributes |= TypeAttributes.Sealed;
			ctd.BaseTypes.Add(typeof(FunctionOwnerBase));
			ctd.BaseTypes.Add(typeof(IBatchCommands));

			// batch		
			string[] ma = new [] {"BatchInit", "BatchStep", "BatchExit"};
			string[] ia = new [] {batchInit, batchStep, batchExit};
			// Only BatchStep gets the int n parameter, which matches the signatures of the
			// IBatchCommands methods.
			bool[] boolA = new [] {false, true, false};
			for(int i = 0; i < ma.Length; i++)
			{
				CodeMemberMethod m = new CodeMemberMethod();
				m.Name = ma[i];
				m.ImplementationTypes.Add(typeof(IBatchCommands));
				if(boolA[i])
				{
					m.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "n"));
				}
				m.ReturnType = new CodeTypeReference(typeof(void));
				m.Attributes = MemberAttributes.Public | MemberAttributes.Final;
				// Each user string is inserted verbatim as the method body; an empty string gives
				// an empty method.
				m.Statements.Add(new CodeSnippetStatement(ia[i]));
				ctd.Members.Add(m);
			}

			// Runs last so subclasses can add members and base types, as FXPlot adds f and
			// IFormulaFunction.
			FillClassInfo(ctd);
		}

		/// <summary>
		/// Generates special methods
		/// </summary>
		/// <param name="ctd"></param>
		protected virtual void FillClassInfo(CodeTypeDeclaration ctd) 
		{
		}
		#endregion

		#region Other internal helpers

		/// <summary>
		/// The specific object that owns functions we must draw
		/// </summary>
		internal virtual IBatchCommands FunctionOwner 
		{
			get {return functionOwner;}
			set {functionOwner = value;}
		}

		/// <summary>
		/// To initiate functions from a main programm
		/// </summary>
		/// <param name="value">A valid instance of the file in which this function is declared</param>
		public void SetFunctionOwner(IBatchCommands value) 
		{
			FunctionOwner = value;
		}

		protected virtual bool CanRender() 
		{
			// Non-programmable subclasses can draw without an owner, while programmable ones need
			// the compiled instance. This reads the field, not the virtual property.
			return visible && (functionOwner != null || !Programmable);
		}

		internal virtual bool Programmable 
		{
			get {return true;}
		}
		#endregion

		#region Persistence

		/// <summary>
		/// Initializes the parameter array from the function owner instance
		/// </summary>
		internal void LoadParameters() 
		{
			if(FunctionOwner != null) 
			{
				// Does nothing when no owner exists, which leaves ParameterItems as it was;
				// SaveParameters below follows the same rule.
				ParameterItems = ObjectStorage.ReadProperties(FunctionOwner);
			}
		}

		/// <summary>
		/// Sets values in the function owner instance from the parameter array
		/// </summary>
		internal void SaveParameters() 
		{
			if(FunctionOwner != null) 
			{
				ObjectStorage.WriteProperties(FunctionOwner, ParameterItems);
			}
		}
		#endregion

		#region Destructor
		public void Dispose() 
		{
			Dispose(true);
			// Suppressing finalization after an explicit dispose keeps the finalizer from running
			// Dispose(false) again.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
		#endregion

		protected Plot2DGeneric() 
		{
			// These initial values match the DefaultValue attributes, so properties left untouched
			// are omitted when XmlSerializer writes the plot.
			title = "";
			visible = true;
			declarations = "";
			initializer = "";
			FolderEntry[] emptyParams = new FolderEntry[0];
			ParameterItems = emptyParams;
			batchInit = "";
			batchStep = "";
			batchExit = "";
			batchSetup = new StepRange();
		}
	}
}
