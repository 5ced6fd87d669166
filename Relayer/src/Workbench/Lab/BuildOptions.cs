using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.CSharp;

namespace Workbench.Lab
{
	/// <summary>
	/// Compiler settings of a code document (language, imported namespaces, file and assembly
	/// references, extra user code) and the result of its last build.
	/// </summary>
	public class BuildOptions
	{
		string language = "C#";
		string userCode = "";
		StringCollection imports = new StringCollection();
		StringCollection files = new StringCollection();
		StringCollection references = new StringCollection();
		string cacheKey;
		string fileName;
		bool buildSucceeded;
		CompilerErrorCollection errors = new CompilerErrorCollection();

		/// <summary>
		/// Set when the assembly references were edited; a cached assembly is then not used.
		/// </summary>
		internal bool referencesDirty;

		/// <summary>
		/// Name of the build options node in the fragments view.
		/// </summary>
		public static string DisplayName
		{
			get { return "Build Options"; }
		}

		/// <summary>
		/// The language the code fragments are written in.
		/// </summary>
		[DefaultValue("C#")]
		[Description("The language of the code fragments.")]
		public string Language
		{
			get { return language; }
			set
			{
				language = value;
				// Open code editors switch their highlighting to the new language.
				UpdateNotifier.RaiseUpdated(this);
			}
		}

		/// <summary>
		/// Code compiled beside the generated code (helper types, for instance).
		/// </summary>
		[Browsable(false)]
		[DefaultValue("")]
		public string UserCode
		{
			get { return userCode; }
			set { userCode = value; }
		}

		/// <summary>
		/// Namespaces imported by the generated code.
		/// </summary>
		[Editor(typeof(ImportsUITypeEditor), typeof(UITypeEditor))]
		[Description("The namespaces imported by the code.")]
		public StringCollection Imports
		{
			get { return imports; }
			set { imports = value != null ? value : new StringCollection(); }
		}

		/// <summary>
		/// Source files compiled with the code, relative to the document folder or to
		/// $(ProgramDir).
		/// </summary>
		[Editor(typeof(FileRefUITypeEditor), typeof(UITypeEditor))]
		[Description("Source files compiled with the code.")]
		public StringCollection SourceFiles
		{
			get { return files; }
			set { files = value != null ? value : new StringCollection(); }
		}

		/// <summary>
		/// Referenced assemblies: a .NET assembly by file name, others relative to the document
		/// folder or to $(ProgramDir).
		/// </summary>
		[Editor(typeof(AsmRefUITypeEditor), typeof(UITypeEditor))]
		[Description("The assemblies the code references.")]
		public StringCollection References
		{
			get { return references; }
			set { references = value != null ? value : new StringCollection(); }
		}

		/// <summary>
		/// Key of the assembly cached by the last build, saved with the document.
		/// </summary>
		[Browsable(false)]
		public string CacheKey
		{
			get { return cacheKey; }
			set { cacheKey = value; }
		}

		/// <summary>
		/// The file of the document; relative references are resolved against its folder.
		/// </summary>
		[XmlIgnore, Browsable(false)]
		public string FileName
		{
			get { return fileName; }
			set { fileName = value; }
		}

		/// <summary>
		/// True when the last build produced an assembly.
		/// </summary>
		[XmlIgnore, Browsable(false)]
		public bool BuildSucceeded
		{
			get { return buildSucceeded; }
		}

		/// <summary>
		/// Errors and warnings of the last build.
		/// </summary>
		[XmlIgnore, Browsable(false)]
		public CompilerErrorCollection Errors
		{
			get { return errors; }
		}

		static string CacheDirectory
		{
			get { return Path.Combine(Path.GetTempPath(), "RelayerBuildCache"); }
		}

		/// <summary>
		/// Returns the assembly the last build of the saved document left in the cache, or null
		/// when there is none or the references were edited since.
		/// </summary>
		public Assembly LoadCachedAssembly()
		{
			if (referencesDirty || string.IsNullOrEmpty(cacheKey))
			{
				return null;
			}
			string path = Path.Combine(CacheDirectory, cacheKey + ".dll");
			if (!File.Exists(path))
			{
				return null;
			}
			try
			{
				Assembly asm = Assembly.Load(File.ReadAllBytes(path));
				errors = new CompilerErrorCollection();
				buildSucceeded = true;
				return asm;
			}
			catch (BadImageFormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// Resolves a file or assembly reference as written by the reference editors.
		/// </summary>
		internal string ResolvePath(string name)
		{
			if (name.StartsWith("$(ProgramDir)"))
			{
				return Application.StartupPath + name.Substring("$(ProgramDir)".Length).Replace('\\', Path.DirectorySeparatorChar);
			}
			string path = name.Replace('\\', Path.DirectorySeparatorChar);
			if (!Path.IsPathRooted(path) && !string.IsNullOrEmpty(fileName))
			{
				string docPath = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(fileName)), path);
				if (File.Exists(docPath) || path.IndexOf(Path.DirectorySeparatorChar) >= 0)
				{
					return docPath;
				}
			}
			return path;
		}

		/// <summary>
		/// Source text of UserCode, marked so that errors point at its lines.
		/// </summary>
		string UserCodeSource()
		{
			StringBuilder sb = new StringBuilder();
			foreach (string ns in imports)
			{
				sb.AppendFormat("using {0};\n", ns);
			}
			sb.Append("#line 1 \"UserCode\"\n");
			sb.Append(userCode);
			sb.Append("\n");
			return sb.ToString();
		}

		/// <summary>
		/// Compiles a code unit with these options. The result goes to Errors and BuildSucceeded.
		/// </summary>
		/// <param name="unit">The generated code; the imports are added to its namespaces.</param>
		/// <returns>The built assembly, or null when the build failed.</returns>
		public Assembly Compile(CodeCompileUnit unit)
		{
			return Compile(unit, null);
		}

		/// <summary>
		/// Compiles a code unit with these options into a DLL, or in memory when outputFile is
		/// null. The result goes to Errors and BuildSucceeded.
		/// </summary>
		public Assembly Compile(CodeCompileUnit unit, string outputFile)
		{
			errors = new CompilerErrorCollection();
			buildSucceeded = false;

			foreach (CodeNamespace ns in unit.Namespaces)
			{
				foreach (string import in imports)
				{
					ns.Imports.Add(new CodeNamespaceImport(import));
				}
			}

			CodeDomProvider provider = CodeDomProvider.IsDefinedLanguage(language) ?
				CodeDomProvider.CreateProvider(language) : new CSharpCodeProvider();
			StringWriter sw = new StringWriter();
			provider.GenerateCodeFromCompileUnit(unit, sw, new CodeGeneratorOptions());

			StringCollection sources = new StringCollection();
			sources.Add(sw.ToString());
			if (!string.IsNullOrEmpty(userCode) && userCode.Trim().Length > 0)
			{
				sources.Add(UserCodeSource());
			}
			foreach (string file in files)
			{
				string path = ResolvePath(file);
				try
				{
					sources.Add(File.ReadAllText(path));
				}
				catch (IOException e)
				{
					errors.Add(new CompilerError(file, 0, 0, "", e.Message));
				}
			}
			if (errors.Count > 0)
			{
				return null;
			}

			CompilerParameters cp = new CompilerParameters();
			AddReference(cp, typeof(object).Assembly.Location);
			AddReference(cp, typeof(Uri).Assembly.Location);
			AddReference(cp, typeof(BuildOptions).Assembly.Location);
			foreach (AssemblyName an in typeof(BuildOptions).Assembly.GetReferencedAssemblies())
			{
				try
				{
					AddReference(cp, Assembly.Load(an).Location);
				}
				catch (IOException)
				{
				}
			}
			foreach (string r in references)
			{
				AddReference(cp, ResolvePath(r));
			}

			string key = null;
			if (outputFile != null)
			{
				cp.OutputAssembly = outputFile;
			}
			else
			{
				// In-memory builds are also written to the cache, so that reopening the saved
				// document can load them without compiling. A build that fails leaves none to load,
				// so the reopened document is built and shows its errors, not an older build.
				key = Hash(sources, cp.ReferencedAssemblies);
				cacheKey = null;
				Directory.CreateDirectory(CacheDirectory);
				cp.OutputAssembly = Path.Combine(CacheDirectory, key + ".dll");
			}
			cp.GenerateInMemory = (outputFile == null);
			cp.GenerateExecutable = false;
			cp.IncludeDebugInformation = false;

			string[] src = new string[sources.Count];
			sources.CopyTo(src, 0);
			CompilerResults results = provider.CompileAssemblyFromSource(cp, src);
			errors = results.Errors;
			// The compiler puts fragment names (#line) in the folder of its temporary sources;
			// errors name the bare fragment, as the fragments view does.
			string tempDir = Path.GetFullPath(string.IsNullOrEmpty(cp.TempFiles.TempDir) ? Path.GetTempPath() : cp.TempFiles.TempDir).TrimEnd(Path.DirectorySeparatorChar);
			foreach (CompilerError ce in errors)
			{
				if (!string.IsNullOrEmpty(ce.FileName) && Path.GetDirectoryName(ce.FileName) == tempDir)
				{
					ce.FileName = Path.GetFileName(ce.FileName);
				}
			}
			buildSucceeded = !results.Errors.HasErrors;
			if (!buildSucceeded)
			{
				return null;
			}
			if (key != null)
			{
				cacheKey = key;
				referencesDirty = false;
			}
			return results.CompiledAssembly;
		}

		static void AddReference(CompilerParameters cp, string path)
		{
			if (!string.IsNullOrEmpty(path) && !cp.ReferencedAssemblies.Contains(path))
			{
				cp.ReferencedAssemblies.Add(path);
			}
		}

		static string Hash(StringCollection sources, StringCollection refs)
		{
			StringBuilder sb = new StringBuilder();
			foreach (string s in sources)
			{
				sb.Append(s).Append('\0');
			}
			foreach (string s in refs)
			{
				sb.Append(s).Append('\0');
			}
			using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
			{
				byte[] h = sha.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString()));
				return BitConverter.ToString(h).Replace("-", "");
			}
		}
	}
}
