/*
 * Checks the command framework: command sets read from XML, the menus and toolbar bands built from
 * them, and the handlers a command reaches when it is activated. Tests that need the running
 * program call TestHost.Ensure first, then take the handler the program registered through Handler
 * and fire commands with Run, which attaches the target pane before activating. The other tests
 * build a handler or a set directly and never touch the host. Read parses a set but leaves it
 * uninitialized, so a test that needs its menus or bands calls Initialize itself.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using DorvaTix.Lab.Plots;
using DorvaTix.Lab.Menus;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using Xunit;

namespace Relayer.Tests
{
	public class CommandTests
	{
		/// <summary>
		/// xUnit creates a new instance for every test, so each test starts with this culture on
		/// its thread.
		/// </summary>
		public CommandTests()
		{
			// The resource lookup needs a culture with a two-letter name, as Main sets.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
		}

		/// <summary>A pane with a movable split part, as SplitMenus drives it.</summary>
		class SplitPane : ToolPane, IDataView
		{
			/// <summary>
			/// Set by the split commands; it starts at DockStyle.None, the enum's zero value, which
			/// the disabled-command test relies on.
			/// </summary>
			public DockStyle OrientationSelect { get; set; }
		}

		/// <summary>
		/// Encodes the XML as UTF-8 and lets the serializer read the set from a memory stream that
		/// is disposed afterwards. A parse error or bad attribute surfaces here as an exception,
		/// which the key and band tests expect.
		/// </summary>
		static CommandSet Read(string xml)
		{
			using (Stream s = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
				return (CommandSet)ObjectStorage.ReadXmlStream(s, new CommandSetSerializer());
		}

		/// <summary>
		/// Ampersands are stripped before comparing, so "&amp;View" matches "View"; First throws
		/// when no item matches, which fails the test.
		/// </summary>
		static MenuItem Find(Menu menu, string text)
		{
			return menu.MenuItems.Cast<MenuItem>().First(m => m.Text.Replace("&", "") == text);
		}

		[Theory]
		[InlineData(typeof(WfmMenus), "AppCommand")]
		[InlineData(typeof(TextMenus), "TextCommand")]
		[InlineData(typeof(SplitMenus), "DockCommand")]
		[InlineData(typeof(FragmCodeMenus), "FragmentCommand")]
		[InlineData(typeof(WfmPlotMenus), "PlotCommand")]
		[InlineData(typeof(DataPoolMenus), "DataPoolCommand")]
		[InlineData(typeof(QazMenus), "QazCommand")]
		public void EachSetLoadsOneCommandPerEnumValueInOrder(Type handlerType, string enumName)
		{
			// The true argument lets Activator use a non-public constructor.
			var handler = (CommandHandler)Activator.CreateInstance(handlerType, true);
			ActionItem[] items = handler.CommandSet.GetItems();
			// The binding flags find only a non-public nested enum; the enum's names give the
			// expected count and order.
			string[] names = Enum.GetNames(handlerType.GetNestedType(enumName, BindingFlags.NonPublic));
			// One command per enum value, each numbered by its position and owned by this
			// handler's set.
			Assert.Equal(names.Length, items.Length);
			for (int i = 0; i < items.Length; i++)
			{
				Assert.Equal(i, items[i].Index);
				Assert.Same(handler.CommandSet, items[i].Group);
			}
			// Where the ids follow the enum, each command sits at its enum position.
			if (handlerType != typeof(SplitMenus) && handlerType != typeof(FragmCodeMenus) && handlerType != typeof(QazMenus))
				Assert.Equal(names, items.Select(c => c.Name).ToArray());
		}

		[Fact]
		public void SplitMenuItemClickRunsTheHandler()
		{
			var handler = new SplitMenus();
			var pane = new SplitPane();
			handler.AttachWindow(pane);
			MainMenu menu = handler.CommandSet.GetMainMenu("Split");
			// Walks the main menu View, then Split, then Left, and clicks that item as a user
			// would.
			Find(Find(Find(menu, "View"), "Split"), "Left").PerformClick();
			Assert.Equal(DockStyle.Left, pane.OrientationSelect);
			// A toolbar button of the same set goes the same way.
			var button = (CommandButton)handler.CommandSet.FindToolBands("Split").Cast<ToolBarGroup>().Single().Buttons[3];
			button.Command.Activate();
			Assert.Equal(DockStyle.Bottom, pane.OrientationSelect);
		}

		/// <summary>The handler the program created for a registered set.</summary>
		static CommandHandler Handler(string set)
		{
			// Requires TestHost.Ensure to have registered the sets; the cast throws if the entry
			// is not a ProviderTypeInfo.
			return ((ProviderTypeInfo)AppHost.CommandSets.InnerList[set]).Provider;
		}

		static void Run(CommandHandler handler, string id, ToolPane pane)
		{
			// A null pane leaves the handler's current window as it is, which the recent-file
			// command uses.
			if (pane != null)
				handler.AttachWindow(pane);
			// The command is looked up by its id and activated through the command, not through a
			// menu item or button.
			handler.CommandSet.GetCommandByName(id).Activate();
		}

		[Fact]
		public void RecentFileCommandOpensTheListedFile()
		{
			TestHost.Ensure();
			// A unique temp name keeps parallel or repeated runs from sharing a file.
			string path = Path.Combine(Path.GetTempPath(), "relayer-cmd-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "recent");
			try
			{
				// Puts the path at the head of the recent list, so CmdFileRecent1 stands for it.
				AppHost.UserSettings.AddRecentFile(path, true);
				Run(Handler("App"), "CmdFileRecent1", null);
				// File names are compared without case, as Windows paths are.
				Assert.Contains(AppHost.OpenEditors.Cast<DocumentForm>(), d => string.Equals(d.FileName, path, StringComparison.OrdinalIgnoreCase));
				// The command refreshes the recent list captions afterwards.
				ActionItem first = Handler("App").CommandSet.GetCommandByName("CmdFileRecent1");
				Assert.True(first.Visible);
				// The caption is the ampersand-prefixed position, a space, then the full path.
				Assert.Equal("&1 " + path, first.Caption);
			}
			finally
			{
				// Deleted even when an assertion fails; the opened editor itself is left open.
				File.Delete(path);
			}
		}

		[Fact]
		public void DataPoolCommandDrivesTheSeriesEditor()
		{
			TestHost.Ensure();
			var doc = new SeriesDocument();
			// The sample record is read from data/comtrade under the output folder.
			doc.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade", "rec_ascii.cfg"));
			CommandHandler handler = Handler("DataPool");
			Run(handler, "CmdViewRows", doc);
			Assert.True(doc.ShowRows);
			Assert.True(handler.CommandSet.GetCommandByName("CmdViewRows").Checked);
			// The sort commands act as one group: choosing Length sorts by column 3, checks Length
			// and unchecks Name.
			Run(handler, "CmdSortLength", doc);
			Assert.Equal(3, doc.SortedColumn);
			Assert.True(handler.CommandSet.GetCommandByName("CmdSortLength").Checked);
			Assert.False(handler.CommandSet.GetCommandByName("CmdSortName").Checked);
		}

		[Fact]
		public void TextCommandDrivesTheTextEditor()
		{
			TestHost.Ensure();
			string path = Path.Combine(Path.GetTempPath(), "relayer-cmd-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "some text");
			try
			{
				var doc = (TextDocument)AppHost.OpenFile(path);
				// The current state is read first so the toggle is checked whatever the default
				// wrap is.
				bool wrap = doc.TextControl.WordWrap;
				Run(Handler("Text"), "CmdFormatWordWrap", doc);
				Assert.Equal(!wrap, doc.TextControl.WordWrap);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public void FragmentAndPlotCommandsDriveTheirDocuments()
		{
			TestHost.Ensure();
			var analyzer = new QuickAnalyzerDocument();
			analyzer.OpenFile("#X", true);
			Run(Handler("FragmCode"), "CmdViewFragments", analyzer);
			Assert.Equal(ViewMode.Fragments, analyzer.CurrentViewMode);
			var plot = new PlotGroupPane();
			plot.OpenFile("#X", true);
			// This plot command switches the pane to the horizontal-resize tool.
			Run(Handler("Plot"), "CmdViewRangeSetCH2", plot);
			Assert.Equal(PlotTool.ResizeHorizontal, plot.CurrentTool);
			// Closed, so the group's pending render does not outlive the run.
			plot.CloseDockSite();
			analyzer.CloseDockSite();
		}

		[Fact]
		public void WrappedToolBarButtonsShowInTheExpandPopup()
		{
			MainForm main = TestHost.Ensure();
			DocumentForm doc = AppHost.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade", "rec_ascii.cfg"));
			CommandToolBar bar = main.ToolBar;
			Rectangle drawn = Rectangle.Empty;
			// Keeps the last invalidated rectangle, to see whether a resize redrew the full width.
			bar.ToolBar.Invalidated += (s, e) => drawn = e.InvalidRect;
			try
			{
				// Widened and back at the default width, the series and Split buttons wrap below the strip.
				foreach (int width in new[] { 1278, 800 })
				{
					drawn = Rectangle.Empty;
					main.Width = width;
					// Runs the layout and paint messages the resize queued before the assertions
					// look at the toolbar.
					Application.DoEvents();
					// The buttons wrapped anew are drawn again across the toolbar.
					Assert.Equal(bar.ToolBar.Width, drawn.Width);
					// The pointer on the more-rows arrow.
					typeof(Control).GetMethod("OnMouseEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { EventArgs.Empty });
					// Once the popup has opened, every visible button lies within the toolbar's
					// height; the button text names a failing button.
					foreach (ToolBarButton button in bar.ToolBar.Buttons)
						Assert.True(!button.Visible || button.Rectangle.Top < bar.ToolBar.Height, button.Text);
				}
			}
			finally
			{
				// Restores the default width and clears Modified so closing the document asks
				// nothing.
				main.Width = 800;
				doc.Modified = false;
				doc.DockSite.CloseForm();
			}
		}

		[Fact]
		public void ToolBarWithAFocusedBoxGoesBackToTheStripWhenItsPopupCloses()
		{
			MainForm main = TestHost.Ensure();
			string path = Path.Combine(Path.GetTempPath(), "toolbar-" + Guid.NewGuid().ToString("N") + ".txt");
			File.WriteAllText(path, "apple\n");
			DocumentForm doc = AppHost.OpenFile(path);
			CommandToolBar bar = main.ToolBar;
			// The private Collapse method is fetched so the finally block can always return the
			// toolbar to its strip.
			MethodInfo collapse = typeof(CommandToolBar).GetMethod("Collapse", BindingFlags.Instance | BindingFlags.NonPublic);
			try
			{
				// The Find box has the focus, as after Ctrl+F.
				Control find = Handler("Text").CommandSet.GetItems()[2].HostControl;
				// The Find box is the third item of the Text set and is hosted directly on the
				// toolbar.
				Assert.Same(bar.ToolBar, find.Parent);
				find.Focus();
				Application.DoEvents();
				bar.Expand();
				// Expanding moves the toolbar out of the strip into the popup, so its parent is no
				// longer the bar.
				Assert.NotSame(bar, bar.ToolBar.Parent);
				// The focus entering the popup handles no pending message, such as a click's button-up.
				bool handled = false;
				// Posts a message; had OnEnter pumped the queue, the flag would be set by the time
				// of the check.
				main.BeginInvoke(new MethodInvoker(() => handled = true));
				typeof(Control).GetMethod("OnEnter", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar.ToolBar, new object[] { EventArgs.Empty });
				Assert.False(handled);
				// A click in the document.
				((TextDocument)doc).TextControl.Focus();
				Application.DoEvents();
				// Moving focus into the document collapses the popup, putting the toolbar back in
				// the bar exactly once.
				Assert.Same(bar, bar.ToolBar.Parent);
				Assert.Single(bar.Controls.Cast<Control>(), c => c == bar.ToolBar);
				// Expanding again after the collapse shows the toolbar can still move back into
				// the popup.
				bar.Expand();
				Assert.NotSame(bar, bar.ToolBar.Parent);
			}
			finally
			{
				// Collapsing in finally returns the toolbar to the strip even when an assertion
				// fails mid-way.
				collapse.Invoke(bar, null);
				doc.DockSite.CloseForm();
				File.Delete(path);
			}
		}

		[Fact]
		public void DisabledCommandDoesNotReachTheHandler()
		{
			var handler = new SplitMenus();
			var pane = new SplitPane();
			handler.AttachWindow(pane);
			ActionItem top = handler.CommandSet.GetItems()[0];
			top.Enabled = false;
			// A disabled command ignores Activate, so the pane keeps its starting DockStyle.None.
			top.Activate();
			Assert.Equal(DockStyle.None, pane.OrientationSelect);
		}

		[Fact]
		public void ShortcutsApplyToMainMenuItemsOnly()
		{
			var handler = new TextMenus();
			MenuItem find = Find(Find(handler.CommandSet.GetMainMenu("Text"), "Edit"), "Find Next");
			Assert.Equal(Shortcut.F3, find.Shortcut);
			// The same command in the context menu carries no shortcut, so F3 has one owner in the
			// main menu.
			MenuItem context = Find(handler.CommandSet.GetContextMenu("Text"), "Find Next");
			Assert.Equal(Shortcut.None, context.Shortcut);
		}

		[Fact]
		public void MergedItemsTakeTheCommandStateWhenTheirMenuOpens()
		{
			// Command A, captioned "&Wrap", sits inside a Format menu of main menu M.
			CommandSet set = Read("<CommandSet><Command Id='A' Text='&amp;Wrap'/>"
				+ "<MainMenu Name='M'><Menu Text='&amp;Format' MergeOrder='5'><Menu Id='A'/></Menu></MainMenu></CommandSet>");
			set.Initialize();
			var merged = new MainMenu();
			// MergeMenu copies the items, so later state changes on the command do not reach the
			// copies until the menu is updated.
			merged.MergeMenu(set.GetMainMenu("M"));
			MenuItem format = merged.MenuItems[0];
			// Window lists add plain items to a menu; they are passed over.
			format.MenuItems.Add(new MenuItem("1 note.txt"));
			set.GetItems()[0].Checked = true;
			Assert.False(format.MenuItems[0].Checked);
			// Updating the menu as it opens pushes the command's Checked state onto the merged
			// copy.
			CommandMenuItem.UpdateNativeMenu(format, false);
			Assert.True(format.MenuItems[0].Checked);
		}

		[Fact]
		public void KeysNamesParseAndUnknownNamesAreRejected()
		{
			CommandSet set = Read("<CommandSet><Command Id='A' Keys='CtrlShiftF3'/><Command Id='B' Keys='AltBksp'/></CommandSet>");
			// Key names are the Shortcut enum's own names, joined without separators.
			Assert.Equal(Shortcut.CtrlShiftF3, set.GetItems()[0].Shortcut);
			Assert.Equal(Shortcut.AltBksp, set.GetItems()[1].Shortcut);
			// Only the listed names pass; numbers and other spellings do not reach Enum.Parse.
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><Command Id='A' Keys='Ctrl+F'/></CommandSet>"));
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><Command Id='A' Keys='131142'/></CommandSet>"));
		}

		[Fact]
		public void ToolBandItemsTakeTheirKindFromType()
		{
			// Three items use command A: a separator by text "-", a hosted control by type, and a
			// button showing its text.
			CommandSet set = Read("<CommandSet><Command Id='A' Text='&amp;Go'/>"
				+ "<ToolBand Name='X' Alignment='Opposite'><Item Id='A' Text='-'/><Item Id='A' Type='Control'/><Item Id='A' ShowText='true'/></ToolBand></CommandSet>");
			set.Initialize();
			ToolBarGroup band = set.FindToolBands("X").Cast<ToolBarGroup>().Single();
			// The Opposite alignment puts the band on the right side.
			Assert.Equal(ToolBarSide.Right, band.Alignment);
			Assert.Equal(ToolBarButtonStyle.Separator, band.Buttons[0].Style);
			// A hosted-control item is no button: no image and never enabled.
			Assert.Equal(ItemKind.DropDown, band.Buttons[1].Type);
			Assert.False(band.Buttons[1].Enabled);
			// The button shows the command caption with its ampersand removed.
			Assert.Equal("Go", band.Buttons[2].Text);
			Assert.True(band.Buttons[2].Enabled);
			// A band item typed Button whose command A is not declared in the set makes reading
			// throw.
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><ToolBand Name='X'><Item Id='A' Type='Button'/></ToolBand></CommandSet>"));
		}

		[Fact]
		public void CaptionOfAHostedControlCommandFollowsBeforeItsButtonIsOnAToolBar()
		{
			CommandSet set = Read("<CommandSet><Command Id='A' Text='&amp;Find'/>"
				+ "<ToolBand Name='X'><Item Id='A' Type='Control'/></ToolBand></CommandSet>");
			set.Initialize();
			ActionItem find = set.GetItems()[0];
			find.HostControl = new ComboBox();
			find.Caption = "&Search";
			// Changing the caption after a host control is attached still updates the band
			// button's tooltip, without the ampersand.
			Assert.Equal("Search", set.FindToolBands("X").Cast<ToolBarGroup>().Single().Buttons[0].ToolTipText);
		}

		[Fact]
		public void ColumnEditorsOfOtherKindsShowOnTheSelectedRow()
		{
			using (Form form = new Form())
			{
				var list = new ReorderableListView();
				list.Columns.Add("Name");
				list.Columns.Add("Used");
				list.Items.Add(new ListViewItem(new[] { "IA", "yes" }));
				form.Controls.Add(list);
				// The form is shown so the list and editor controls have handles before the
				// selection changes.
				form.Show();
				var check = new CheckBox();
				// A null entry leaves the Name column without an editor; the check box edits the
				// Used column.
				new ColumnEditorBinder(list, new Control[] { null, check });
				list.Items[0].Selected = true;
				Assert.True(check.Visible);
			}
		}

		[Fact]
		public void MainMenuItemsShowTheCaptionsOfTheShownDocumentAndView()
		{
			MainForm main = TestHost.Ensure();
			var doc = new QuickAnalyzerDocument();
			doc.OpenFile("#X", true);
			// Switches the document to its fragments view before the captions are read.
			doc.CurrentViewMode = ViewMode.Fragments;
			// The merged View menu is built before the handler sets the captions; opening it shows them.
			MenuItem view = Find(main.Menu, "View");
			CommandMenuItem.UpdateNativeMenu(view, false);
			MenuItem[] items = view.MenuItems.Cast<MenuItem>().ToArray();
			// The item with the F6 shortcut is captioned after the current fragments view.
			Assert.Equal("&Fragments", items.Single(m => m.Shortcut == Shortcut.F6).Text);
			Assert.Contains("&Refresh " + doc.ShortFileName, items.Select(m => m.Text));
		}
	}
}
