/*
 * Tests the text editor and the command sets driving it. They cover opening, editing, saving and
 * closing a TextDocument, find, replace and go-to through the Text command set, highlighting from
 * the shipped hilite.xml, undo, printing, drops, and split layout of a series document. Keys,
 * typed characters and drops are simulated by calling the editor's protected handlers through
 * reflection. Command items are reached by position in the set's item array, so the indexes below
 * follow the order the set defines. The command handlers come from AppHost and are shared across
 * tests, so a test that changes a toggle sets it back.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using DorvaTix.Lab.Menus;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Xunit;

namespace Relayer.Tests
{
	public class TextEditorTests : IDisposable
	{
		readonly string temp = Path.Combine(Path.GetTempPath(), "text-tests-" + Guid.NewGuid().ToString("N"));

		public TextEditorTests()
		{
			TestHost.Ensure();
			Directory.CreateDirectory(temp);
		}

		public void Dispose()
		{
			Directory.Delete(temp, true);
		}

		/// <summary>The command handler the program made for a context name.</summary>
		static T Handler<T>(string name) where T : CommandHandler
		{
			// The handler the program made for this context is shared by every test that asks for
			// it.
			return (T)((ProviderTypeInfo)AppHost.CommandSets.InnerList[name]).Provider;
		}

		TextDocument Open(string text, string name = "notes.txt")
		{
			string path = Path.Combine(temp, name);
			File.WriteAllText(path, text);
			TextDocument doc = new TextDocument();
			doc.OpenFile(path);
			return doc;
		}

		static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>TextMenus attached to the document, with its find, replace and go-to boxes.</summary>
		static TextMenus Menus(TextDocument doc, string find, string replace, string line)
		{
			TextMenus menus = Handler<TextMenus>("Text");
			// The handler must be attached to the document before its boxes are filled. Items 2, 9
			// and 11 host the find, replace and line boxes.
			menus.AttachWindow(doc);
			ActionItem[] items = menus.CommandSet.GetItems();
			items[2].HostControl.Text = find;
			items[9].HostControl.Text = replace;
			items[11].HostControl.Text = line;
			return menus;
		}

		[Fact]
		public void OpenEditSaveWritesTheEditedTextAndClearsTheMark()
		{
			TextDocument doc = Open("alpha beta\nsecond line\n");
			HighlightingEditor editor = doc.TextControl;
			Assert.Equal("alpha beta\nsecond line\n", editor.Text);
			Assert.False(doc.Modified);
			Assert.Equal("notes.txt", doc.DockSite.Text);

			// Offset 6, length 4 selects "beta".
			editor.Select(6, 4);
			editor.SelectedText = "gamma";
			Assert.True(doc.Modified);
			// An asterisk in the title marks unsaved changes and clears after saving.
			Assert.Equal("notes.txt*", doc.DockSite.Text);
			Assert.Contains(doc, AppHost.OpenEditors.GetSavableItems());

			doc.Save(false);
			byte[] bytes = File.ReadAllBytes(doc.FileName);
			// UTF-8 with a byte order mark, the whole edited text.
			Assert.Equal(new byte[] { 0xEF, 0xBB, 0xBF }, bytes.Take(3).ToArray());
			Assert.Equal("alpha gamma\nsecond line\n", Encoding.UTF8.GetString(bytes, 3, bytes.Length - 3));
			Assert.False(doc.Modified);
			Assert.Equal("notes.txt", doc.DockSite.Text);
			Assert.DoesNotContain(doc, AppHost.OpenEditors.GetSavableItems());
		}

		[Fact]
		public void ClosingAModifiedDocumentAsksFirst()
		{
			TextDocument doc = Open("keep\n");
			doc.TextControl.AppendText("x");
			// Cancel in the save prompt closes nothing; No below closes without writing.
			using (var closer = TestHost.CloseModals(DialogResult.Cancel))
			{
				doc.CloseDockSite();
				Assert.Equal(1, closer.Closed);
			}
			// Cancel keeps the window and its changes.
			Assert.True(doc.Visible);
			Assert.True(doc.Modified);

			using (TestHost.CloseModals(DialogResult.No))
				doc.CloseDockSite();
			Assert.False(doc.Visible);
			Assert.DoesNotContain(doc, AppHost.OpenEditors.Cast<DocumentForm>());
			Assert.Equal("keep\n", File.ReadAllText(doc.FileName));
		}

		[Fact]
		public void FindNextWalksTheMatchesAndReplaceAllReplacesEach()
		{
			TextDocument doc = Open("one alpha\ntwo Alpha\nthree alpha\n");
			HighlightingEditor editor = doc.TextControl;
			editor.Select(0, 0);
			TextMenus menus = Menus(doc, "alpha", "beta", "");
			ActionItem[] items = menus.CommandSet.GetItems();
			// Match Case is turned off first, since the shared handler may keep it on from an
			// earlier test.
			items[3].Checked = false;

			items[1].Activate();	// Find Next
			Assert.Equal(4, editor.SelectionStart);
			Assert.Equal(5, editor.SelectionLength);
			items[1].Activate();	// case-insensitive by default: "Alpha" on line 2
			Assert.Equal(14, editor.SelectionStart);
			items[3].Activate();	// Match Case on
			items[1].Activate();
			Assert.Equal(26, editor.SelectionStart);

			// Matching case, only the matches at 4 and 26 are replaced.
			items[8].Activate();	// Replace All, still matching case
			Assert.Equal("one beta\ntwo Alpha\nthree beta\n", editor.Text);
			Assert.True(doc.Modified);
			// Match Case is turned off again, leaving the shared handler as it started.
			items[3].Activate();
			Assert.False(items[3].Checked);
		}

		[Fact]
		public void GoToSelectsTheFirstCharacterOfTheLine()
		{
			TextDocument doc = Open("first\nsecond\nthird\n");
			HighlightingEditor editor = doc.TextControl;
			TextMenus menus = Menus(doc, "", "", "3");
			// Line "3" counts from 1; it starts after "first\n" and "second\n", at 13.
			// SelectionStartLine counts from 0, hence 2.
			menus.CommandSet.GetItems()[10].Activate();
			Assert.Equal(13, editor.SelectionStart);
			Assert.Equal(1, editor.SelectionLength);
			Assert.Equal(2, editor.SelectionStartLine);
			Assert.Equal(0, editor.SelectionStartCol);

			// A line past the end goes to the start of the text.
			menus.CommandSet.GetItems()[11].HostControl.Text = "40";
			menus.CommandSet.GetItems()[10].Activate();
			Assert.Equal(0, editor.SelectionStart);
		}

		/// <summary>The shipped data\hilite.xml, found from this source file's folder.</summary>
		static string ShippedHiliteFile([CallerFilePath] string source = null)
		{
			// CallerFilePath fills in this source file's path when compiled; one folder up leads
			// to the Relayer project.
			return Path.Combine(Path.GetDirectoryName(source), "..", "Relayer", "data", "hilite.xml");
		}

		[Fact]
		public void CSharpRulesColourKeywordsCommentsAndStrings()
		{
			HighlightSet set = (HighlightSet)ObjectStorage.ReadXmlFile(ShippedHiliteFile(), new HighlightFileSerializer());
			HighlightConfiguration cs = set.Configurations.Single(c => c.Extensions.Contains(".cs;"));
			Assert.Contains("C#", cs.Languages);
			using (Form form = new Form())
			{
				HighlightingEditor editor = new HighlightingEditor();
				form.Controls.Add(editor);
				form.Show();
				editor.Text = "int n; // int\nstring s = \"int\";\n";
				editor.Highlighter = cs;
				editor.RefreshHighlight();
				// Selects one character and reads its colour. FromArgb(ToArgb()) below drops
				// named-colour identity so only ARGB values compare.
				Func<int, Color> at = i => { editor.Select(i, 1); return editor.SelectionColor; };
				Assert.Equal(Color.FromArgb(0, 0, 255), Color.FromArgb(at(0).ToArgb()));		// int
				Assert.Equal(Color.FromArgb(0, 128, 0), Color.FromArgb(at(10).ToArgb()));		// // int
				Assert.Equal(Color.FromArgb(0xA3, 0x15, 0x15), Color.FromArgb(at(27).ToArgb()));	// "int"
				Assert.NotEqual(Color.FromArgb(0, 0, 255), Color.FromArgb(at(4).ToArgb()));	// n
				// Highlighting must leave the text itself unchanged.
				Assert.Equal("int n; // int\nstring s = \"int\";\n", editor.Text);
			}
		}

		[Fact]
		public void TypedBraceLinesAreSavedAsTypedAfterTheirLineIsHighlighted()
		{
			TextDocument doc = Open("", "code.cs");
			HighlightingEditor editor = doc.TextControl;
			editor.SelectedText = "int f() { return 1; }";
			// Enter re-highlights the typed line; saving re-highlights the last one, whose last
			// character was deleted.
			typeof(HighlightingEditor).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
			// Braces and a backslash must come back literally in the saved file.
			editor.SelectedText = "{ \\{} }x";
			// The trailing x is deleted, so the last line's final character is gone when it is
			// saved.
			editor.Select(editor.TextLength - 1, 1);
			editor.SelectedText = "";
			doc.Save(false);
			Assert.Equal("int f() { return 1; }\n{ \\{} }", File.ReadAllText(doc.FileName));
			// Offset 12 lies inside "return", which must keep its keyword colour after the save.
			editor.Select(12, 1);
			Assert.Equal(Color.FromArgb(0, 0, 255), Color.FromArgb(editor.SelectionColor.ToArgb()));	// return
		}

		[Fact]
		public void NonAsciiTextOfAHighlightedFileReadsBackAsLoadedAndAfterATypedLineIsHighlighted()
		{
			// Accented, euro and CJK characters, braces and a backslash sequence must all read
			// back exactly as loaded.
			string text = "// caf\u00e9 \u00fc \u20ac \u4e2d {x}\nstring s = \"\u00e9{\"; // \u20ac10 a\\'E9\n";
			HighlightingEditor editor = Open(text, "code.cs").TextControl;
			Assert.Equal(text, editor.Text);
			editor.Select(editor.TextLength, 0);
			editor.SelectedText = "int \u00e9;";
			// Enter re-highlights the typed line.
			typeof(HighlightingEditor).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new KeyEventArgs(Keys.Enter) });
			Assert.Equal(text + "int \u00e9;\n", editor.Text);
		}

		[Fact]
		public void UndoAfterTypingAtTwoPlacesUndoesOnlyTheSecond()
		{
			HighlightingEditor editor = Open("alpha line\nbeta line\ngamma line\n").TextControl;
			MethodInfo wndProc = typeof(HighlightingEditor).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance);
			// Each character goes through WndProc as a WM_CHAR message, the way keyboard typing
			// arrives, so undo groups it as typed input.
			Action<string> type = s => { foreach (char c in s) wndProc.Invoke(editor, new object[] { Message.Create(editor.Handle, 0x0102, (IntPtr)c, IntPtr.Zero) }); };	// WM_CHAR
			// Offset 10 is the end of "alpha line".
			editor.Select(10, 0);
			type(" one");
			// The caret moves to the end of line 3 by a key.
			editor.Select(editor.GetFirstCharIndexFromLine(3) - 1, 0);
			typeof(HighlightingEditor).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new KeyEventArgs(Keys.End) });
			type(" two");
			editor.UndoEdit();
			Assert.Equal("alpha line one\nbeta line\ngamma line\n", editor.Text);
		}

		[Fact]
		public void HighlightingATypedLineKeepsTheFirstVisibleLine()
		{
			HighlightingEditor editor = Open(string.Concat(Enumerable.Range(1, 150).Select(i => "int n" + i + ";\n")), "long.cs").TextControl;
			// The line under the client area's top-left point is the first one visible.
			Func<int> top = () => editor.GetLineFromCharIndex(editor.GetCharIndexFromPosition(Point.Empty));
			editor.Select(editor.TextLength, 0);
			int first = top();
			editor.Select(editor.GetFirstCharIndexFromLine(first + 1), 0);
			editor.SelectedText = "x";
			// A caret key re-highlights the typed line.
			typeof(HighlightingEditor).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { new KeyEventArgs(Keys.Down) });
			// The first visible line must be past 1, proving the view had scrolled before the
			// typed line was highlighted.
			Assert.InRange(first, 1, 140);
			Assert.Equal(first, top());
		}

		[Fact]
		public void XmlFileWithADeclarationGetsTheXmlColours()
		{
			HighlightingEditor editor = Open("<?xml version=\"1.0\"?>\n<!-- c -->\n<a b=\"s\"/>\n", "data.xml").TextControl;
			Func<int, Color> at = i => { editor.Select(i, 1); return Color.FromArgb(editor.SelectionColor.ToArgb()); };
			// Offset 24 is in the comment, 33 at the tag, 38 in the attribute value and 36 in the
			// attribute name.
			Assert.Equal(Color.FromArgb(0, 128, 0), at(24));		// <!-- c -->
			Assert.Equal(Color.FromArgb(0xA3, 0x15, 0x15), at(33));	// <a
			Assert.Equal(Color.FromArgb(0, 0, 255), at(38));		// "s"
			Assert.Equal(Color.FromArgb(editor.ForeColor.ToArgb()), at(36));	// b
		}

		[Fact]
		public void PrintToFillsAPageAndTellsWhereTheNextOneStarts()
		{
			using (Form form = new Form())
			using (Bitmap page = new Bitmap(300, 100))
			using (Graphics g = Graphics.FromImage(page))
			{
				HighlightingEditor editor = new HighlightingEditor();
				form.Controls.Add(editor);
				form.Show();
				editor.Text = string.Join("\n", Enumerable.Range(1, 30).Select(i => "line " + i));
				// Prints into an 80-pixel-high area, far too small for 30 lines, so several pages
				// are needed.
				var e = new PrintPageEventArgs(g, new Rectangle(10, 10, 280, 80), new Rectangle(0, 0, 300, 100), null);
				// PrintTo gives the offset where the next page must start; a full print ends at
				// TextLength.
				int next = editor.PrintTo(0, editor.TextLength, e);
				Assert.InRange(next, 1, editor.TextLength - 1);
				int pages = 1;
				// The 100-page cap stops the loop should PrintTo stop advancing.
				while (next < editor.TextLength && pages < 100)
				{
					next = editor.PrintTo(next, editor.TextLength, e);
					pages++;
				}
				Assert.Equal(editor.TextLength, next);
				Assert.InRange(pages, 3, 30);
			}
		}

		[Fact]
		public void FindNextSearchesTheTypedTextNeverTheHint()
		{
			TextDocument doc = Open("Find alpha\n");
			HighlightingEditor editor = doc.TextControl;
			// A fresh handler, so this test's box state is not shared with the program's own.
			TextMenus menus = new TextMenus();
			menus.AttachWindow(doc);
			ActionItem[] items = menus.CommandSet.GetItems();
			Control find = items[2].HostControl, replace = items[9].HostControl;
			Action<Control, string, EventArgs> raise = (c, name, e) => typeof(Control).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { e });
			// Enter followed by a left mouse press acts like a click into the box.
			Action<Control> click = c => { raise(c, "OnEnter", EventArgs.Empty); raise(c, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0)); };
			// Typed in, cleared and left, the find box shows its hint again.
			click(find);
			find.Text = "zzz";
			find.Text = "";
			raise(find, "OnLeave", EventArgs.Empty);
			Assert.Equal("Find", find.Text);
			editor.Select(0, 0);
			items[1].Activate();	// Find Next
			// The text begins with "Find", so searching the hint would select it; nothing selected
			// shows only typed text is searched.
			Assert.Equal(0, editor.SelectionLength);
			// Typed text stays on a click after the replace box was entered (by Tab) with its hint selected.
			click(find);
			find.Text = "alpha";
			raise(find, "OnLeave", EventArgs.Empty);
			raise(replace, "OnEnter", EventArgs.Empty);
			click(find);
			items[1].Activate();
			// "alpha" starts after "Find ", at 5.
			Assert.Equal(5, editor.SelectionStart);
			Assert.Equal(5, editor.SelectionLength);
		}

		[Fact]
		public void DropOfRtfOnlyDataIsTaken()
		{
			HighlightingEditor editor = Open("int n;\n", "code.cs").TextControl;
			// The data object carries only the Rtf format.
			var e = new DragEventArgs(new DataObject(DataFormats.Rtf, @"{\rtf1 int m;}"), 0, 0, 0, DragDropEffects.Copy, DragDropEffects.None);
			typeof(HighlightingEditor).GetMethod("OnDragEnter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { e });
			Assert.Equal(DragDropEffects.Copy, e.Effect);
			// Cleared so the assertion after the drop shows that the drop itself set Copy.
			e.Effect = DragDropEffects.None;
			typeof(HighlightingEditor).GetMethod("OnDragDrop", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(editor, new object[] { e });
			Assert.Equal(DragDropEffects.Copy, e.Effect);
		}

		[Fact]
		public void SplitCommandsMoveTheListKeepingItsShareUnlessFlipped()
		{
			SeriesDocument doc = new SeriesDocument();
			doc.OpenFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade", "rec_ascii.cfg"));
			Control list = Field<Control>(doc, "seriesList");
			// The parent's client size is measured before any move, to compare the list's share
			// against it.
			Size client = list.Parent.ClientSize;
			SplitMenus menus = Handler<SplitMenus>("Split");
			menus.AttachWindow(doc);
			ActionItem[] items = menus.CommandSet.GetItems();	// Top, Left, Right, Bottom

			// Docking at the top first makes the list's height the share that a left dock turns
			// into width.
			items[0].Activate();
			list.Height = client.Height / 4;
			items[1].Activate();
			Assert.Equal(DockStyle.Left, list.Dock);
			Assert.Equal(DockStyle.Left, doc.OrientationSelect);
			// A quarter of the height becomes a quarter of the width.
			Assert.InRange(list.Width, client.Width / 4 - 2, client.Width / 4 + 2);
			int width = list.Width;
			items[2].Activate();
			Assert.Equal(DockStyle.Right, list.Dock);
			Assert.Equal(width, list.Width);	// the opposite edge keeps the pixels
		}
	}
}
