using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DocumentEditing;
using DorvaTix.Lab.Menus;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;
using Xunit;

namespace Relayer.Tests
{
	public class CommandTests
	{
		public CommandTests()
		{
			// The resource lookup needs a culture with a two-letter name, as Main sets.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
		}

		/// <summary>A pane with a movable split part, as SplitMenus drives it.</summary>
		class SplitPane : ToolPane, IDataView
		{
			public DockStyle PreferredDockStyle { get; set; }
			public DockStyle OrientationSelect { get; set; }
		}

		static CommandSet2 Read(string xml)
		{
			using (Stream s = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
				return (CommandSet2)ObjectStorage.ReadXmlStream(s, new CommandSetSerializer());
		}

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
			var handler = (CommandHandler)Activator.CreateInstance(handlerType, true);
			ActionItem[] items = handler.CommandSet.GetItems();
			string[] names = Enum.GetNames(handlerType.GetNestedType(enumName, BindingFlags.NonPublic));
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
			Find(Find(Find(menu, "View"), "Split"), "Left").PerformClick();
			Assert.Equal(DockStyle.Left, pane.OrientationSelect);
			// A toolbar button of the same set goes the same way.
			var button = (CommandButton)handler.CommandSet.FindToolBands("Split").Cast<ToolBarGroup>().Single().Buttons[3];
			button.Command.Activate();
			Assert.Equal(DockStyle.Bottom, pane.OrientationSelect);
		}

		[Fact]
		public void DisabledCommandDoesNotReachTheHandler()
		{
			var handler = new SplitMenus();
			var pane = new SplitPane();
			handler.AttachWindow(pane);
			ActionItem top = handler.CommandSet.GetItems()[0];
			top.Enabled = false;
			top.Activate();
			Assert.Equal(DockStyle.None, pane.OrientationSelect);
		}

		[Fact]
		public void ShortcutsApplyToMainMenuItemsOnly()
		{
			var handler = new TextMenus();
			MenuItem find = Find(Find(handler.CommandSet.GetMainMenu("Text"), "Edit"), "Find Next");
			Assert.Equal(Shortcut.F3, find.Shortcut);
			MenuItem context = Find(handler.CommandSet.GetContextMenu("Text"), "Find Next");
			Assert.Equal(Shortcut.None, context.Shortcut);
		}

		[Fact]
		public void KeysNamesParseAndUnknownNamesAreRejected()
		{
			CommandSet2 set = Read("<CommandSet><Command Id='A' Keys='CtrlShiftF3'/><Command Id='B' Keys='AltBksp'/></CommandSet>");
			Assert.Equal(Shortcut.CtrlShiftF3, set.GetItems()[0].Shortcut);
			Assert.Equal(Shortcut.AltBksp, set.GetItems()[1].Shortcut);
			// Only the listed names pass; numbers and other spellings do not reach Enum.Parse.
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><Command Id='A' Keys='Ctrl+F'/></CommandSet>"));
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><Command Id='A' Keys='131142'/></CommandSet>"));
		}

		[Fact]
		public void ToolBandItemsTakeTheirKindFromType()
		{
			CommandSet2 set = Read("<CommandSet><Command Id='A' Text='&amp;Go'/>"
				+ "<ToolBand Name='X' Alignment='Opposite'><Item Id='A' Text='-'/><Item Id='A' Type='Control'/><Item Id='A' ShowText='true'/></ToolBand></CommandSet>");
			set.M16();
			ToolBarGroup band = set.FindToolBands("X").Cast<ToolBarGroup>().Single();
			Assert.Equal(ToolBarSide.Right, band.Alignment);
			Assert.Equal(ToolBarButtonStyle.Separator, band.Buttons[0].Style);
			// A hosted-control item is no button: no image and never enabled.
			Assert.Equal(ItemKind.DropDown, band.Buttons[1].Type);
			Assert.False(band.Buttons[1].Enabled);
			Assert.Equal("Go", band.Buttons[2].Text);
			Assert.True(band.Buttons[2].Enabled);
			Assert.ThrowsAny<Exception>(() => Read("<CommandSet><ToolBand Name='X'><Item Id='A' Type='Button'/></ToolBand></CommandSet>"));
		}
	}
}
