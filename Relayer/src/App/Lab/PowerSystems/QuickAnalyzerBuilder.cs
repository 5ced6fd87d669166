using System;
using System.CodeDom;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// A quick analyzer: code fragments and inputs that are built into a DataAnalyzer with a public
	/// Analyze method taking one array per input. Saved as a .qaz file (XML of this class).
	/// </summary>
	public class QuickAnalyzerBuilder : BuildFileWriter
	{
		internal const string Namespace = "QuickAnalyzers";

		private string name = "QuickAnalyzer";
		private bool useIndex;
		private ValueTypeParameter[] arguments = new ValueTypeParameter[0];
		private StringPair[] outputs = new StringPair[0];
		private string declarations = "";
		private string initializer = "";
		private string analysisInitializer = "";
		private string code = "";
		private Assembly assembly;

		/// <summary>
		/// A new, empty analyzer.
		/// </summary>
		public QuickAnalyzerBuilder()
		{
		}

		#region Properties

		/// <summary>
		/// The analyzer name: its registered name, class name and default DLL name.
		/// </summary>
		[Description("The name of the analyzer; also its class name and the default DLL name.")]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		/// <summary>
		/// When true, Code runs once per sample with index and one value per input.
		/// </summary>
		[DefaultValue(false)]
		[Description("Runs the code once per sample, with index and one value of each input.")]
		public bool UseIndex
		{
			get { return useIndex; }
			set { useIndex = value; }
		}

		/// <summary>
		/// The inputs: each becomes an array argument of Analyze.
		/// </summary>
		[Editor(typeof(QazArgsEditor), typeof(UITypeEditor))]
		[Description("The input series of the analyzer.")]
		public ValueTypeParameter[] Arguments
		{
			get { return arguments; }
			set { arguments = value != null ? value : new ValueTypeParameter[0]; }
		}

		/// <summary>
		/// The outputs: a name and the expression (an array) that GetOutput returns.
		/// </summary>
		[Editor(typeof(QazOutputEditor), typeof(UITypeEditor))]
		[Description("The output series: a name and an expression giving the array.")]
		public StringPair[] Outputs
		{
			get { return outputs; }
			set { outputs = value != null ? value : new StringPair[0]; }
		}

		/// <summary>
		/// Class members.
		/// </summary>
		[Browsable(false)]
		public string Declarations
		{
			get { return declarations; }
			set { declarations = value; }
		}

		/// <summary>
		/// Constructor code.
		/// </summary>
		[Browsable(false)]
		public string Initializer
		{
			get { return initializer; }
			set { initializer = value; }
		}

		/// <summary>
		/// Code run at the start of each analysis.
		/// </summary>
		[Browsable(false)]
		public string AnalysisInitializer
		{
			get { return analysisInitializer; }
			set { analysisInitializer = value; }
		}

		/// <summary>
		/// The analysis: the body of Analyze, or of the per-sample method when UseIndex is set.
		/// </summary>
		[Browsable(false)]
		public string Code
		{
			get { return code; }
			set { code = value; }
		}

		#endregion

		#region Loading and building

		/// <summary>
		/// Loads a .qaz file.
		/// </summary>
		public static QuickAnalyzerBuilder Load(string file)
		{
			return ObjectStorage.ReadXmlFile(file, typeof(QuickAnalyzerBuilder)) as QuickAnalyzerBuilder;
		}

		/// <summary>
		/// Builds the analyzer in memory.
		/// </summary>
		public void Build()
		{
			assembly = BuildOptions.Compile(GenerateUnit());
		}

		/// <summary>
		/// Builds the analyzer into a DLL.
		/// </summary>
		public void Build(string dllPath)
		{
			assembly = BuildOptions.Compile(GenerateUnit(), dllPath);
		}

		/// <summary>
		/// A new instance of the last built analyzer, or null when the last build failed.
		/// </summary>
		public DataAnalyzer CreateAnalyzer()
		{
			if (assembly == null)
			{
				return null;
			}
			Type t = assembly.GetType(Namespace + "." + ClassName);
			return t != null ? Activator.CreateInstance(t) as DataAnalyzer : null;
		}

		#endregion

		protected override void WriteFile(string fileName)
		{
			ObjectStorage.WriteXmlFile(this, fileName);
		}

		#region Code generation

		/// <summary>
		/// The class name: the analyzer name with every character that is not allowed in an
		/// identifier replaced by '_'.
		/// </summary>
		internal string ClassName
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (char c in (name != null ? name : ""))
				{
					sb.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');
				}
				if (sb.Length == 0 || char.IsDigit(sb[0]))
				{
					sb.Insert(0, '_');
				}
				return sb.ToString();
			}
		}

		static CodeSnippetStatement Statement(string text, string fragment)
		{
			CodeSnippetStatement s = new CodeSnippetStatement(text != null ? text : "");
			s.LinePragma = new CodeLinePragma(fragment, 1);
			return s;
		}

		static CodeTypeReference ArgType(ValueTypeParameter p, bool array)
		{
			Type t = TypeCodeInfo.SystemType(p.TypeCode);
			return array ? new CodeTypeReference(t.MakeArrayType()) : new CodeTypeReference(t);
		}

		/// <summary>
		/// The analyzer class, after the pattern of Plot2DGeneric.GenerateClass: the declarations
		/// pasted into the class, one method per fragment.
		/// </summary>
		internal CodeCompileUnit GenerateUnit()
		{
			CodeTypeDeclaration ctd = new CodeTypeDeclaration(ClassName);
			ctd.IsClass = true;
			ctd.TypeAttributes = TypeAttributes.Public;
			ctd.BaseTypes.Add(typeof(DataAnalyzer));

			CodeSnippetTypeMember decl = new CodeSnippetTypeMember(declarations != null ? declarations : "");
			decl.LinePragma = new CodeLinePragma("Declarations", 1);
			ctd.Members.Add(decl);

			CodeConstructor ctor = new CodeConstructor();
			ctor.Attributes = MemberAttributes.Public;
			ctor.Statements.Add(Statement(initializer, "Initializer"));
			ctd.Members.Add(ctor);

			CodeMemberMethod analyze = new CodeMemberMethod();
			analyze.Name = "Analyze";
			analyze.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			foreach (ValueTypeParameter p in arguments)
			{
				analyze.Parameters.Add(new CodeParameterDeclarationExpression(ArgType(p, true), p.Name));
			}
			analyze.Statements.Add(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "BeginAnalysis"));
			analyze.Statements.Add(Statement(analysisInitializer, "AnalysisInitializer"));
			ctd.Members.Add(analyze);

			if (useIndex)
			{
				// Analyze calls the code once per sample, up to the length of the shortest input.
				CodeMemberMethod sample = new CodeMemberMethod();
				sample.Name = "AnalyzeSample";
				sample.Attributes = MemberAttributes.Private | MemberAttributes.Final;
				sample.Parameters.Add(new CodeParameterDeclarationExpression(typeof(int), "index"));
				StringBuilder call = new StringBuilder("AnalyzeSample(index");
				for (int i = 0; i < arguments.Length; i++)
				{
					sample.Parameters.Add(new CodeParameterDeclarationExpression(ArgType(arguments[i], false), arguments[i].Name));
					call.AppendFormat(", {0}[index]", arguments[i].Name);
				}
				analyze.Statements.Add(new CodeSnippetStatement("int count = " + CountExpression() + ";"));
				analyze.Statements.Add(new CodeSnippetStatement(
					"for (int index = 0; index < count; index++) " + call.ToString() + ");"));
				sample.Statements.Add(Statement(code, "Code"));
				ctd.Members.Add(sample);
			}
			else
			{
				analyze.Statements.Add(Statement(code, "Code"));
			}

			if (outputs.Length > 0)
			{
				CodeMemberMethod output = new CodeMemberMethod();
				output.Name = "GetOutput";
				output.Attributes = MemberAttributes.Public | MemberAttributes.Override;
				output.ReturnType = new CodeTypeReference(typeof(Array[]));
				CodeMemberMethod names = new CodeMemberMethod();
				names.Name = "GetOutputNames";
				names.Attributes = MemberAttributes.Public | MemberAttributes.Override;
				names.ReturnType = new CodeTypeReference(typeof(string[]));
				names.Parameters.Add(new CodeParameterDeclarationExpression(typeof(string), "baseName"));
				CodeArrayCreateExpression arrays = new CodeArrayCreateExpression(typeof(Array));
				CodeArrayCreateExpression texts = new CodeArrayCreateExpression(typeof(string));
				foreach (StringPair sp in outputs)
				{
					arrays.Initializers.Add(new CodeSnippetExpression(
						string.IsNullOrEmpty(sp.Value) ? "null" : "(System.Array)(" + sp.Value + ")"));
					texts.Initializers.Add(new CodePrimitiveExpression(sp.Name));
				}
				output.Statements.Add(new CodeMethodReturnStatement(arrays));
				names.Statements.Add(new CodeMethodReturnStatement(texts));
				ctd.Members.Add(output);
				ctd.Members.Add(names);
			}

			CodeNamespace ns = new CodeNamespace(Namespace);
			ns.Imports.Add(new CodeNamespaceImport("System"));
			ns.Imports.Add(new CodeNamespaceImport("App.Lab.PowerSystems"));
			ns.Types.Add(ctd);
			CodeCompileUnit unit = new CodeCompileUnit();
			unit.Namespaces.Add(ns);
			return unit;
		}

		/// <summary>
		/// The length of the shortest input, as an expression.
		/// </summary>
		string CountExpression()
		{
			if (arguments.Length == 0)
			{
				return "0";
			}
			string expr = arguments[0].Name + ".Length";
			for (int i = 1; i < arguments.Length; i++)
			{
				expr = string.Format("Math.Min({0}, {1}.Length)", expr, arguments[i].Name);
			}
			return expr;
		}

		#endregion
	}

	/// <summary>
	/// A name and a text value; an output of a quick analyzer (name and array expression).
	/// </summary>
	public class StringPair : ICloneable
	{
		private string name;
		private string value;

		public StringPair()
		{
		}

		public StringPair(string name, string value)
		{
			this.name = name;
			this.value = value;
		}

		[XmlAttribute]
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		[XmlAttribute]
		public string Value
		{
			get { return value; }
			set { this.value = value; }
		}

		public object Clone()
		{
			return new StringPair(name, value);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
