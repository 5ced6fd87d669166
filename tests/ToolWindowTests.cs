/*
 * UI tests for the workbench's documents and tool windows: closing documents in turn, docking and
 * hiding the Properties pane, the property grid following and editing a selection, the error
 * list's rows, sorting and go-to-line, the tool-window registry, resetting a property, and loading
 * user settings. Every UI step runs through UiSteps, which pumps pending window messages before
 * the step, so each assertion sees the effects of the step before it. All tests share the
 * process-wide AppHost state, so several close their documents or clear the grid in finally blocks
 * to leave it as they found it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using DorvaTix.Lab.Plots;
using MenuReaders.Lab.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using Xunit;

namespace Relayer.Tests
{
	public class ToolWindowTests
	{
		/// <summary>
		/// Holds no state; it only wraps each step in a message pump.
		/// </summary>
		readonly UiSteps app = new UiSteps();

		public ToolWindowTests()
		{
			// xUnit builds a new instance for every test, so this runs before each test method.
			TestHost.Ensure();
		}

		/// <summary>Runs a step after the windows have handled their pending messages.</summary>
		sealed class UiSteps
		{
			public T Ui<T>(Func<T> f)
			{
				// Pumping before the step rather than after means a step that only reads state
				// still sees what the previous step's queued messages did.
				Application.DoEvents();
				return f();
			}

			public void Ui(Action a)
			{
				Application.DoEvents();
				a();
			}
		}

		/// <summary>
		/// Depth-first search in Controls order that returns the first control of type T, or null
		/// if there is none.
		/// </summary>
		static T Find<T>(Control parent) where T : Control
		{
			foreach (Control c in parent.Controls)
			{
				// A control that matches is returned as it is, so its own children are never
				// searched.
				T t = c as T ?? Find<T>(c);
				if (t != null)
					return t;
			}
			return null;
		}

		/// <summary>
		/// Invokes a non-public instance method by name, such as the protected On… event raisers,
		/// so handlers run as they would for real mouse or keyboard input.
		/// </summary>
		static void Call(object target, Type type, string method, params object[] args)
		{
			type.GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		QuickAnalyzerDocument OpenAnalyzer(string name)
		{
			string file = Path.Combine(Path.GetTempPath(), name + ".qaz");
			// Removes any file left by an earlier run, so the analyzer opens empty; File.Delete
			// does nothing when the file is absent.
			File.Delete(file);
			return app.Ui(() => (QuickAnalyzerDocument)AppHost.OpenFileAsType(file, typeof(QuickAnalyzerDocument), DocumentAccess.None));
		}

		void Close(DocumentForm doc)
		{
			// Clears the modified flag before closing, the same step the close test takes on the
			// plot group.
			app.Ui(() => { doc.Modified = false; doc.DockSite.CloseForm(); });
		}

		[Fact]
		public void ClosingTheActiveDocumentMakesTheShownOneActiveUntilNoneIsLeft()
		{
			// A new GUID per run keeps the file name unique in the shared temp folder.
			string path = Path.Combine(Path.GetTempPath(), "close-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "b\n");
			// Documents other tests left open would be shown next instead.
			foreach (DocumentForm open in AppHost.OpenEditors.Cast<DocumentForm>().ToArray())
				Close(open);
			try
			{
				PlotGroupPane group = app.Ui(() => (PlotGroupPane)AppHost.OpenFileAsType("#X", typeof(PlotGroupPane), DocumentAccess.None));
				var manager = (PlotManagerPanel)app.Ui(() => AppHost.OpenToolWindow("PlotManager"));
				// Opened last, so the text document is the active one.
				DocumentForm text = app.Ui(() => AppHost.OpenFile(path));
				Assert.Same(text, AppHost.ActiveEditor);
				// File > Close, twice.
				CommandHandler menus = ((ProviderTypeInfo)AppHost.CommandSets.InnerList["App"]).Provider;
				// The first close removes the text document, which leaves the plot group as the
				// active editor, the active window and the manager's plot group.
				app.Ui(() => menus.CommandSet.GetCommandByName("CmdFileClose").Activate());
				Assert.Same(group, app.Ui(() => AppHost.ActiveEditor));
				Assert.Same(group, AppHost.ActiveWindow);
				Assert.Same(group, manager.GetActivePlotGroup());
				// Cleared so the second close isn't stopped by the group's unsaved state.
				group.Modified = false;
				app.Ui(() => menus.CommandSet.GetCommandByName("CmdFileClose").Activate());
				// Once the last document is closed, all three report null.
				Assert.Null(app.Ui(() => AppHost.ActiveEditor));
				Assert.Null(AppHost.ActiveWindow);
				Assert.Null(manager.GetActivePlotGroup());
				// Closes the plot manager so later tests don't find it still open.
				manager.CloseDockSite();
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void ToolWindowDocksFloatsHidesAndComesBack()
		{
			ToolPane pane = app.Ui(() => AppHost.OpenToolWindow("Properties"));
			Assert.IsType<PropertiesWindow>(pane);
			Assert.True(app.Ui(() => pane.Visible));
			Assert.Same(AppHost.MainWindow.DockPanel, pane.DockSite.DockPanel);
			// Properties opens docked on the right, and Dock later returns it to that side.
			Assert.Equal(DockState.DockRight, app.Ui(() => pane.DockSite.DockState));
			Assert.NotNull(Find<PropertyGrid>(pane.DockSite));

			// What a double-click on the caption does, then back to its side.
			app.Ui(() => pane.DockSite.Pane.Float());
			Assert.Equal(DockState.Float, app.Ui(() => pane.DockSite.DockState));
			app.Ui(() => pane.Dock());
			Assert.Equal(DockState.DockRight, app.Ui(() => pane.DockSite.DockState));
			app.Ui(() => pane.AutoHide());
			Assert.Equal(DockState.DockRightAutoHide, app.Ui(() => pane.DockSite.DockState));
			app.Ui(() => pane.Dock());

			// The caption's close button only hides it; the command shows the same pane again.
			app.Ui(() => pane.DockSite.Pane.CloseActiveContent());
			Assert.False(app.Ui(() => pane.Visible));
			Assert.Same(pane, app.Ui(() => AppHost.OpenToolWindow("Properties")));
			Assert.True(app.Ui(() => pane.Visible));
			Assert.Null(app.Ui(() => AppHost.OpenToolWindow("NoSuchWindow")));
		}

		[Fact]
		public void PropertiesShowsAndEditsTheSelectedSeries()
		{
			PropertiesWindow props = (PropertiesWindow)app.Ui(() => AppHost.OpenToolWindow("Properties"));
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade", "rec_ascii.cfg");
			SeriesDocument doc = app.Ui(() => (SeriesDocument)AppHost.OpenFile(file));
			try
			{
				PropertyGrid grid = Find<PropertyGrid>(props.DockSite);
				ComboBox combo = Find<ComboBox>(props.DockSite);
				ListView list = Find<ListView>(doc.DockSite);
				// Row 1 is the second series; each row keeps its series object in Tag.
				object series = app.Ui(() => list.Items[1].Tag);
				// What a click on the series in the list does.
				app.Ui(() => doc.SetSelection(series));
				Assert.Same(series, app.Ui(() => grid.SelectedObject));
				// The combo box offers one entry for each series row.
				Assert.Equal(list.Items.Count, app.Ui(() => combo.Items.Count));

				// A name typed into the grid renames the series; the grid keeps showing it.
				app.Ui(() =>
				{
					// Name is found among the siblings of the grid's selected row.
					GridItem name = grid.SelectedGridItem.Parent.GridItems.Cast<GridItem>().First(g => g.PropertyDescriptor.Name == "Name");
					string old = (string)name.Value;
					name.PropertyDescriptor.SetValue(series, "IPhaseA");
					// The value is set first and the changed event is raised afterwards with the
					// old value, the same order the grid follows after an edit; this is what
					// renames the list row.
					Call(grid, typeof(PropertyGrid), "OnPropertyValueChanged", new PropertyValueChangedEventArgs(name, old));
				});
				Assert.Equal("IPhaseA", app.Ui(() => list.Items[1].Text));
				Assert.Same(series, app.Ui(() => grid.SelectedObject));

				// Picking another series in the combo box shows it.
				app.Ui(() => combo.SelectedIndex = 2);
				Assert.Same(combo.Items[2], app.Ui(() => grid.SelectedObject));
			}
			finally
			{
				Close(doc);
			}
		}

		[Fact]
		public void PropertiesOpenedAfterTheDocumentShowsItsSelection()
		{
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade", "rec_ascii.cfg");
			SeriesDocument doc = app.Ui(() => (SeriesDocument)AppHost.OpenFile(file));
			try
			{
				object series = app.Ui(() => Find<ListView>(doc.DockSite).Items[1].Tag);
				app.Ui(() => doc.SetSelection(series));
				// F4 with the document active, then again after the caption's cross hid the pane.
				for (int i = 0; i < 2; i++)
				{
					ToolPane props = app.Ui(() => AppHost.OpenToolWindow("Properties"));
					Assert.Same(series, app.Ui(() => Find<PropertyGrid>(props.DockSite).SelectedObject));
					app.Ui(() => props.DockSite.Pane.CloseActiveContent());
				}
			}
			finally
			{
				Close(doc);
			}
		}

		[Fact]
		public void ErrorListListsFailedBuildSortsAndGoesToTheLine()
		{
			ErrorListPane errors = (ErrorListPane)app.Ui(() => AppHost.OpenToolWindow("ErrorList"));
			QuickAnalyzerDocument doc = OpenAnalyzer("tw-errors");
			try
			{
				ListView list = Find<ListView>(errors.DockSite);
				QuickAnalyzerBuilder builder = (QuickAnalyzerBuilder)doc.Document;
				app.Ui(() =>
				{
					builder.Code = "int a = 1;\n  undefinedOne();\nundefinedTwo();";
					builder.Build();
					// Activating the document is what makes the error list load its build results.
					WindowEvents.RaiseWindowActivated(doc, EventArgs.Empty);
				});
				Assert.False(doc.Document.BuildOptions.BuildSucceeded);
				Assert.Equal(2, app.Ui(() => list.Items.Count));
				// The third column names the fragment each error belongs to.
				Assert.Equal(new[] { "Code", "Code" }, app.Ui(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray()));
				Assert.Contains("2 errors", app.Ui(() => list.Columns[1].Text));
				// Activating a tool window (this list, Properties) keeps the document's errors.
				app.Ui(() => WindowEvents.RaiseWindowActivated(errors, EventArgs.Empty));
				Assert.Equal(2, app.Ui(() => list.Items.Count));

				// A click on the location column sorts by it; a second click reverses the order.
				Func<string[]> lines = () => app.Ui(() => list.Items.Cast<ListViewItem>().Select(i => i.SubItems[3].Text.Split(',')[0]).ToArray());
				// The first click sorts by line in ascending order (2, 3); the second click
				// reverses it to (3, 2).
				app.Ui(() => Call(list, typeof(ListView), "OnColumnClick", new ColumnClickEventArgs(3)));
				Assert.Equal(new[] { "2", "3" }, lines());
				app.Ui(() => Call(list, typeof(ListView), "OnColumnClick", new ColumnClickEventArgs(3)));
				Assert.Equal(new[] { "3", "2" }, lines());

				// Activating the line-2 error selects the Code fragment and puts the caret there.
				CompilerErrorInfo(list, 1, out int line, out int column);
				app.Ui(() =>
				{
					list.Items[1].Selected = true;
					Call(list, typeof(ListView), "OnItemActivate", EventArgs.Empty);
				});
				int caret = app.Ui(() => doc.TextControl.SelectionStart);
				string text = app.Ui(() => doc.TextControl.Text);
				Assert.Equal(2, line);
				Assert.Equal(text.Split('\n')[0].Length + 1 + column - 1, caret);
				Assert.StartsWith("undefinedOne", text.Substring(caret));
			}
			finally
			{
				Close(doc);
			}
		}

		[Fact]
		public void RegistryGivesNoPaneForATypeThatIsNoToolPane()
		{
			var registry = new ToolWindowRegistry();
			// Any type can be registered; the indexer then gives null for a type that isn't a tool
			// pane, and doesn't throw.
			registry.Register("NotAPane", typeof(object));
			Assert.Null(app.Ui(() => registry["NotAPane"]));
		}

		[Fact]
		public void PropertiesResetsAValueToANullDefault()
		{
			PropertiesWindow props = (PropertiesWindow)app.Ui(() => AppHost.OpenToolWindow("Properties"));
			PropertyGrid grid = Find<PropertyGrid>(props.DockSite);
			// A command's Tag defaults to null: Reset takes it back there and tells the listeners.
			ActionItem command = new ActionItem { Tag = "note" };
			int changed = 0;
			// Counts every PropertyValueChanged the window raises during the reset.
			PropertyValueChangedEventHandler count = delegate { changed++; };
			props.PropertyValueChanged += count;
			try
			{
				app.Ui(() =>
				{
					grid.SelectedObject = command;
					// Selects the Tag row among the siblings of the row the grid picked by
					// default.
					grid.SelectedGridItem = grid.SelectedGridItem.Parent.GridItems.Cast<GridItem>().First(g => g.Label == "Tag");
					props.ResetSelectedValue();
				});
				Assert.Null(command.Tag);
				Assert.NotEqual(0, changed);
			}
			finally
			{
				props.PropertyValueChanged -= count;
				// Unsubscribes and clears the grid so the shared Properties window doesn't keep
				// the command for later tests.
				app.Ui(() => grid.SelectedObject = null);
			}
		}

		[Fact]
		public void SettingsWrittenUnderABareFileNameAreReadWhileAnotherHoldsThemForWriting()
		{
			// The bare file name resolves against the current directory, so it is saved here and
			// restored later.
			string old = Environment.CurrentDirectory;
			string dir = Path.Combine(Path.GetTempPath(), "xml-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			try
			{
				Environment.CurrentDirectory = dir;
				ObjectStorage.WriteXmlFile(new UserSettings { StatusBarVisible = false }, new UserSettingsSerializer(), "UserSettings.xml");
				// Another instance saving its settings holds the file open for writing.
				using (new FileStream("UserSettings.xml", FileMode.Open, FileAccess.Write, FileShare.Read))
					Assert.False(AppHost.LoadUserSettings("UserSettings.xml").StatusBarVisible);
			}
			finally
			{
				// Restored before the temporary directory is removed.
				Environment.CurrentDirectory = old;
				Directory.Delete(dir, true);
			}
		}

		/// <summary>
		/// Reads the line and column from the CompilerError kept in the row's Tag.
		/// </summary>
		void CompilerErrorInfo(ListView list, int index, out int line, out int column)
		{
			var ce = app.Ui(() => (System.CodeDom.Compiler.CompilerError)list.Items[index].Tag);
			line = ce.Line;
			column = ce.Column;
		}
	}
}
