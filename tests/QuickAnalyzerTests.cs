/*
 * Tests the quick analyzer path from a saved .qaz to a working analyzer. Each test writes a
 * threshold-crossing analyzer with QuickAnalyzerBuilder into a per-instance temp folder and opens
 * it as a QuickAnalyzerDocument. It then builds, saves, reopens or registers it. Builder reaches
 * the builder behind the document, whose BuildOptions hold the errors and success flag the
 * assertions read. The constructor makes the folder and calls TestHost.Ensure before any document
 * exists. Dispose deletes the folder with its contents, and each test closes its document's dock
 * site at the end.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using Workbench.Lab;
using Xunit;

namespace Relayer.Tests
{
	public class QuickAnalyzerTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for every test, so the GUID gives each test its own folder
		/// and its files never meet another test's.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "relayer-qaz-" + Guid.NewGuid().ToString("N"));

		public QuickAnalyzerTests()
		{
			Directory.CreateDirectory(dir);
			TestHost.Ensure();
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes a .qaz of an analyzer that reports each sample rising above Threshold, and opens
		/// it as the program does.
		/// </summary>
		QuickAnalyzerDocument OpenThresholdAnalyzer(string code)
		{
			var b = new QuickAnalyzerBuilder();
			// The random six-character suffix keeps names apart across tests. The registration
			// test looks its entry up by this name with Single, which would throw on two matches.
			b.Name = "Threshold " + Guid.NewGuid().ToString("N").Substring(0, 6);
			b.UseIndex = true;
			// The Code fragment reads its inputs by these names. The reopen test expects their
			// header names back as "time (Int32)" and "value (Double)".
			b.Arguments = new[] { new ValueTypeParameter("time", TypeCode.Int32), new ValueTypeParameter("value", TypeCode.Double) };
			b.Declarations = "public double Threshold { get; set; }\nbool above;";
			b.Initializer = "Threshold = 1.5;";
			b.AnalysisInitializer = "above = false;";
			b.Code = code;
			string path = Path.Combine(dir, "threshold.qaz");
			b.SaveToFile(path);
			var doc = new QuickAnalyzerDocument();
			doc.OpenFile(path);
			return doc;
		}

		/// <summary>
		/// An event is reported only on the sample where value first goes above Threshold, because
		/// `above` keeps the previous comparison. With Threshold 1.5 and values 0, 2.0, 3.0, 0.5,
		/// 1.6, 1.0 at times 0..500, events fall at 100 and 400. The 3.0 at 200 is skipped because
		/// `above` is already true.
		/// </summary>
		const string ThresholdCode = "if (value > Threshold && !above)\n\tReportEvent(time, \"passed \" + Threshold);\nabove = value > Threshold;";

		static QuickAnalyzerBuilder Builder(QuickAnalyzerDocument doc)
		{
			// Throws InvalidCastException if the document holds anything other than a
			// QuickAnalyzerBuilder.
			return (QuickAnalyzerBuilder)doc.Document;
		}

		[Fact]
		public void RefreshBuildsAnAnalyzerThatReportsThresholdCrossings()
		{
			QuickAnalyzerDocument doc = OpenThresholdAnalyzer(ThresholdCode);
			// The output expression counts the events, so the crossings traced above give { 2 }.
			Builder(doc).Outputs = new[] { new StringPair("Crossings", "new int[] { Events.Count }") };
			doc.BuildCode();
			Assert.True(Builder(doc).BuildOptions.BuildSucceeded);

			DataAnalyzer analyzer = Builder(doc).CreateAnalyzer();
			// Analyze is called through reflection, with one array per argument in the order time,
			// then value.
			analyzer.GetType().GetMethod("Analyze").Invoke(analyzer, new object[] {
				new[] { 0, 100, 200, 300, 400, 500 }, new[] { 0.0, 2.0, 3.0, 0.5, 1.6, 1.0 } });
			Assert.Equal(new[] { 100, 400 }, analyzer.Events.Cast<AnalysisEvent>().Select(e => e.Time));
			// The analysis dialog names the outputs through either overload.
			Assert.Equal(new[] { "Crossings" }, analyzer.GetOutputNames());
			Assert.Equal(new[] { 2 }, (int[])analyzer.GetOutput()[0]);
			doc.CloseDockSite();
		}

		[Fact]
		public void SyntaxErrorIsReportedAtItsFragmentLine()
		{
			QuickAnalyzerDocument doc = OpenThresholdAnalyzer("above = false;\nif (value > Threshold\n\tabove = true;");
			using (TestHost.CloseModals())
			{
				doc.BuildCode();
			}
			BuildOptions options = Builder(doc).BuildOptions;
			Assert.False(options.BuildSucceeded);
			// Warnings may come first, so the first non-warning entry is the error checked.
			CompilerError error = options.Errors.Cast<CompilerError>().First(e => !e.IsWarning);
			Assert.Equal("Code", error.FileName);
			Assert.Equal(3, error.Line);
			// After a failed build, CreateAnalyzer gives null rather than an analyzer.
			Assert.Null(Builder(doc).CreateAnalyzer());
			doc.CloseDockSite();
		}

		[Fact]
		public void SavedDocumentReopensWithItsFragmentsAndInputs()
		{
			QuickAnalyzerDocument doc = OpenThresholdAnalyzer(ThresholdCode);
			Builder(doc).Outputs = new[] { new StringPair("Levels", "levels") };
			Builder(doc).BuildOptions.Imports.Add("System.Text");
			doc.Save(false);
			string path = doc.FileName;
			doc.CloseDockSite();

			var reopened = new QuickAnalyzerDocument();
			reopened.OpenFile(path);
			QuickAnalyzerBuilder b = Builder(reopened);
			// Line endings may come back as CRLF, so carriage returns are dropped before
			// comparing.
			Assert.Equal(ThresholdCode, b.Code.Replace("\r", ""));
			Assert.Equal("above = false;", b.AnalysisInitializer);
			Assert.True(b.UseIndex);
			Assert.Equal(new[] { "time (Int32)", "value (Double)" }, b.Arguments.Select(p => p.HeaderName));
			Assert.Equal("levels", b.Outputs.Single().Value);
			Assert.Equal(new[] { "System.Text" }, b.BuildOptions.Imports.Cast<string>());
			reopened.CloseDockSite();
		}

		[Fact]
		public void ImportsAndReferencesReachTheCompiler()
		{
			QuickAnalyzerDocument doc = OpenThresholdAnalyzer(ThresholdCode);
			QuickAnalyzerBuilder b = Builder(doc);
			// StringBuilder needs the System.Text import and DataTable needs the System.Data.dll
			// reference. That gives exactly two errors until both are added below.
			b.Declarations += "\nStringBuilder log = new StringBuilder(); System.Data.DataTable table;";
			b.Build();
			Assert.Equal(2, b.BuildOptions.Errors.Cast<CompilerError>().Count(e => !e.IsWarning));

			b.BuildOptions.Imports.Add("System.Text");
			b.BuildOptions.References.Add("System.Data.dll");
			b.Build();
			Assert.True(b.BuildOptions.BuildSucceeded);
			doc.CloseDockSite();
		}

		/// <summary>
		/// Answers the save dialog (Mono's file dialog form) with the given path.
		/// </summary>
		internal static Timer AnswerSaveDialog(string path)
		{
			// A Windows Forms timer ticks on the UI thread, which keeps pumping while the save
			// dialog's modal loop runs, so it can find and answer the dialog.
			var timer = new Timer { Interval = 100 };
			timer.Tick += delegate
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal);
				object dialog = form == null ? null : form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
					.Select(f => f.GetValue(form)).OfType<FileDialog>().FirstOrDefault();
				// The dialog may not be up yet; the next tick tries again.
				if (dialog == null)
					return;
				// Stopped before answering, so the dialog is filled in once.
				timer.Stop();
				Func<string, object> field = n => typeof(FileDialog).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(dialog);
				((ComboBox)field("fileNameComboBox")).Text = path;
				((Button)field("openSaveButton")).PerformClick();
			};
			timer.Start();
			// Returned so the caller disposes it with using once the dialog call returns.
			return timer;
		}

		[Fact]
		public void RegisteringWritesTheDllAndItsEntry()
		{
			// The registry of a copy of the shipped list (the test host's startup folder is the runner's).
			FieldInfo listPath = typeof(DataAnalyzerCollection).GetField("filePath", BindingFlags.NonPublic | BindingFlags.Static);
			// The list path is static, so the original is kept and restored in finally for the
			// tests that follow.
			object shipped = listPath.GetValue(null);
			string list = Path.Combine(dir, "DataAnalyzers.xml");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "DataAnalyzers.xml"), list);
			listPath.SetValue(null, list);
			try
			{
				QuickAnalyzerDocument doc = OpenThresholdAnalyzer(ThresholdCode);
				string dll = Path.Combine(dir, "Threshold.dll");
				using (AnswerSaveDialog(dll))
				{
					doc.RegisterAnalyzer();
				}
				Assert.True(File.Exists(dll));

				DataAnalyzerCollection col = DataAnalyzerCollection.Load();
				DataAnalyzerInfo info = col.Analyzers.Single(a => a.Name == Builder(doc).Name);
				Assert.Equal(dll, info.AssemblyFile);
				// Spaces in the name become underscores, e.g. "Threshold 1a2b3c" gives
				// "QuickAnalyzers.Threshold_1a2b3c".
				Assert.Equal("QuickAnalyzers." + Builder(doc).Name.Replace(' ', '_'), info.TypeName);
				// The analysis dialog creates it from the registry entry.
				Assert.NotNull(info.Analyzer.GetType().GetMethod("Analyze"));
				doc.CloseDockSite();
			}
			finally
			{
				listPath.SetValue(null, shipped);
			}
		}
	}
}
