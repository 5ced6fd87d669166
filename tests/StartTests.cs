/*
 * Tests program start-up and several host services. The main test starts the whole program twice,
 * each time in a fresh AppDomain through StartOnce and Runner. Settings are kept under a
 * per-instance folder in the user's application data, so the second start reads what the first one
 * saved. Runner reports what it observes as "key=value" strings, which come back across the domain
 * as a plain array. The other tests cover the about box, the debugger launch error, the reload
 * notice link, a failed open, the recent-file limit and the fallback for unreadable settings.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using DocumentEditing;
using Workbench.Lab;
using Xunit;

namespace Relayer.Tests
{
	public class StartTests : IDisposable
	{
		/// <summary>
		/// id names this instance's settings folder under relayer-tests; dir is a separate temp
		/// folder for files the tests open.
		/// </summary>
		readonly string id = Guid.NewGuid().ToString("N");
		readonly string dir = Path.Combine(Path.GetTempPath(), "relayer-start-" + Guid.NewGuid().ToString("N"));

		static string TestsFolder
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "relayer-tests"); }
		}

		public void Dispose()
		{
			// Only this instance's folder is removed. The shared parent goes only when empty, so
			// other instances' folders stay.
			if (Directory.Exists(Path.Combine(TestsFolder, id)))
				Directory.Delete(Path.Combine(TestsFolder, id), true);
			if (Directory.Exists(TestsFolder) && Directory.GetFileSystemEntries(TestsFolder).Length == 0)
				Directory.Delete(TestsFolder);
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		/// <summary>
		/// Runs one start of the program (RelayerApp through AppHost.Run) in a fresh application
		/// domain, so AppHost's statics start empty as in a new process. When the main window is
		/// up (the Starting event), it records what it sees, does the given step, then closes the
		/// window so Run returns and saves the settings.
		/// </summary>
		public class Runner : MarshalByRefObject
		{
			public string[] Start(string dataFolder, string file, bool firstRun)
			{
				// A fixed en-us culture on the new domain's thread keeps culture-dependent text
				// from varying with the machine.
				Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
				var seen = new List<string>();
				AppHost app = new RelayerApp();
				// Set before Run, so settings are read from and saved to relayer-tests\id.
				AppHost.DataFolderName = dataFolder;
				// A message box would wait for a user: it is noted and closed.
				var closer = new System.Windows.Forms.Timer { Interval = 200 };
				// Each modal form is noted as "modal" and closed. The tests assert on how many
				// appeared.
				closer.Tick += delegate
				{
					// The forms are copied first, because closing one changes
					// Application.OpenForms while it is enumerated.
					foreach (Form form in new List<Form>(ToForms(Application.OpenForms)))
						if (form.Modal)
						{
							seen.Add("modal");
							form.Close();
						}
				};
				AppHost.Starting += delegate
				{
					closer.Start();
					MainForm main = AppHost.MainWindow;
					seen.Add("visible=" + main.Visible);
					seen.Add("menus=" + main.Menu.MenuItems.Count);
					seen.Add("theme=" + main.DockPanel.Theme.GetType().Name);
					seen.Add("size=" + main.Size.Width + "x" + main.Size.Height);
					seen.Add("recent=" + string.Join("|", new List<string>(ToArray(AppHost.UserSettings.RecentFiles))));
					// A null file selects the scenario of exceptions in UI events instead of
					// opening a file.
					if (file == null)
					{
						// Two UI events fail: a resize, which Mono runs in its window procedure, inside a
						// timer tick, which under Mono comes out of Application.Run. The window closes later.
						var fail = new System.Windows.Forms.Timer { Interval = 10, Enabled = true };
						// The window closes after one second, once both failures have been
						// handled.
						var later = new System.Windows.Forms.Timer { Interval = 1000, Enabled = true };
						EventHandler resized = null;
						// The handler unhooks itself before throwing, so only the first resize
						// fails.
						resized = delegate { main.SizeChanged -= resized; throw new InvalidOperationException("resized"); };
						main.SizeChanged += resized;
						// fail disposes itself so it ticks once. Widening the window triggers the
						// resize failure, then the tick throws its own, giving two error boxes in
						// all.
						fail.Tick += delegate { fail.Dispose(); main.Width += 10; throw new InvalidOperationException("boom"); };
						later.Tick += delegate { later.Dispose(); main.Close(); };
						return;
					}
					if (firstRun)
					{
						seen.Add("qaz=" + AppHost.FileFilters.FindFilterForFile("a.QAZ").Type.Name);
						seen.Add("filter=" + AppHost.FileFilters.BuildFilterString());
						// The second start expects this size back from the saved settings.
						main.Size = new Size(640, 480);
						// What File > Open does for the user's pick.
						DocumentForm.RecentListPending = true;
						seen.Add("opened=" + AppHost.OpenFile(file).GetType().Name);
					}
					else
					{
						// Index 0 is the file the first start opened, the newest entry in the
						// recent list.
						AppHost.OpenRecentFile(0);
						seen.Add("reopened=" + AppHost.OpenEditors[0].FileName);
					}
					// BeginInvoke closes the window after this handler returns, so Run ends and
					// saves the settings.
					main.BeginInvoke(new MethodInvoker(main.Close));
				};
				AppHost.Run(app);
				closer.Dispose();
				seen.Add("settings=" + File.Exists(Path.Combine(AppHost.UserAppDataPath, "UserSettings.xml")));
				return seen.ToArray();
			}

			static IEnumerable<Form> ToForms(FormCollection forms)
			{
				foreach (Form form in forms)
					yield return form;
			}

			static string[] ToArray(System.Collections.Specialized.StringCollection c)
			{
				string[] a = new string[c.Count];
				c.CopyTo(a, 0);
				return a;
			}
		}

		string[] StartOnce(string file, bool firstRun)
		{
			// The new domain copies this one's setup, so it loads the same assemblies from the
			// same base folder.
			AppDomain domain = AppDomain.CreateDomain("start-" + firstRun, null, AppDomain.CurrentDomain.SetupInformation);
			try
			{
				// Runner is created inside the new domain; the call through its proxy runs there.
				var runner = (Runner)domain.CreateInstanceAndUnwrap(typeof(Runner).Assembly.FullName, typeof(Runner).FullName);
				return runner.Start("relayer-tests\\" + id, file, firstRun);
			}
			finally
			{
				// Unloading discards the domain along with every AppHost static it set.
				AppDomain.Unload(domain);
			}
		}

		[Fact]
		public void StartShowsMainWindowAndKeepsSettingsAndRecentFilesOverRestart()
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "Notes.txt");
			File.WriteAllText(file, "hello");

			string[] first = StartOnce(file, true);
			Assert.Contains("visible=True", first);
			Assert.Contains("theme=RelayerDockTheme", first);
			Assert.DoesNotContain("menus=0", first);
			Assert.Contains("recent=", first);
			Assert.Contains("opened=TextDocument", first);
			Assert.Contains("settings=True", first);
			Assert.DoesNotContain("modal", first);
			Assert.Contains("qaz=QuickAnalyzerDocument", first);
			// The filter string has the COMTRADE entry and ends with the all-files entry.
			Assert.Contains(first, x => x.StartsWith("filter=") && x.Contains("COMTRADE Configurations (*.cfg)|*.cfg|") && x.EndsWith("|All Files (*.*)|*.*"));

			string[] second = StartOnce(file, false);
			Assert.Contains("size=640x480", second);
			Assert.Contains("recent=" + file, second);
			Assert.Contains("reopened=" + file, second);
			Assert.DoesNotContain("modal", second);
		}

		[Fact]
		public void ExceptionLeftInAUiEventIsShownAndTheProgramGoesOn()
		{
			string[] seen = StartOnce(null, false);
			// Each is shown in an error box and the program goes on to close as usual.
			Assert.Equal(2, Array.FindAll(seen, x => x == "modal").Length);
			Assert.Contains("settings=True", seen);
		}

		[Fact]
		public void AboutBoxClosesWhenTheMainWindowIsReady()
		{
			AboutDialog.ShowAboutBox();
			Assert.Contains(ToList(Application.OpenForms), f => f is AboutDialog && f.Visible);
			// RaiseReady is what makes an open about box close.
			AppHost.RaiseReady();
			Assert.DoesNotContain(ToList(Application.OpenForms), f => f is AboutDialog);
		}

		[Fact]
		public void LaunchDebuggerShowsItsErrorOnTheMainWindowsThreadAndTheProgramGoesOn()
		{
			TestHost.Ensure();
			// Stays null until the timer has seen a modal form.
			bool? onMainThread = null;
			using (var closer = new System.Windows.Forms.Timer { Interval = 50 })
			{
				closer.Tick += delegate
				{
					foreach (Form form in ToList(Application.OpenForms).FindAll(f => f.Modal))
					{
						// InvokeRequired false means the form belongs to this test's thread, the
						// one running the host.
						onMainThread = !form.InvokeRequired;
						form.Close();
					}
				};
				closer.Start();
				AppHost.LaunchDebugger();
				TestHost.WaitUntil(() => onMainThread != null, 500);
			}
			Assert.True(onMainThread);
		}

		[Fact]
		public void ReloadNoticeLinksTheReloadTextInEitherReadingOrder()
		{
			TestHost.Ensure();
			Directory.CreateDirectory(dir);
			foreach (RightToLeft rtl in new[] { RightToLeft.No, RightToLeft.Yes })
			{
				string path = Path.Combine(dir, "notes-" + rtl + ".txt");
				File.WriteAllText(path, "hello");
				var doc = new TextDocument();
				doc.OpenFile(path);
				doc.DockSite.RightToLeft = rtl;
				// Moving the write time a minute ahead makes CheckExternalChange see the file as
				// changed on disk.
				File.SetLastWriteTime(path, DateTime.Now.AddMinutes(1));
				doc.CheckExternalChange();
				var notice = (LinkLabel)typeof(DocumentForm).GetField("reloadNotice", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(doc);
				LinkArea area = notice.LinkArea;
				// The link area must lie inside the notice text in both reading orders; the
				// message gives the numbers if not.
				Assert.True(area.Start + area.Length <= notice.Text.Length, rtl + ": " + area.Start + "+" + area.Length + " past " + notice.Text.Length);
				Assert.Equal(Strings.GetString("Text.ReopenLink"), notice.Text.Substring(area.Start, area.Length));
				doc.CloseDockSite();
			}
		}

		[Fact]
		public void CodePaneDisposedAfterAFailedOpenLeavesTheUpdateEvent()
		{
			TestHost.Ensure();
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, "broken.qaz");
			File.WriteAllText(path, "not an analyzer");
			var doc = new QuickAnalyzerDocument();
			Assert.Throws<DocumentException>(() => doc.OpenFile(path));
			// After the failed open, no handler on the static updated event may target doc. A null
			// event counts as none.
			var updated = (EventHandler)typeof(UpdateNotifier).GetField("updated", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
			Assert.DoesNotContain(updated == null ? new Delegate[0] : updated.GetInvocationList(), h => h.Target == doc);
		}

		static List<Form> ToList(FormCollection forms)
		{
			var list = new List<Form>();
			foreach (Form form in forms)
				list.Add(form);
			return list;
		}

		[Fact]
		public void RecentFilesMoveToTopOnlyWhenSortedAndKeepThirtyTwo()
		{
			UserSettings settings = new UserSettings();
			// Each new name goes first and the list keeps 32, so after f0..f39 it runs f39 down to
			// f8.
			for (int i = 0; i < 40; i++)
				settings.AddRecentFile("f" + i, false);
			Assert.Equal(32, settings.RecentFiles.Count);
			Assert.Equal("f39", settings.RecentFiles[0]);
			Assert.Equal("f8", settings.RecentFiles[31]);

			// An existing name added with false stays in place; with true it moves to the top, and
			// the count stays 32.
			settings.AddRecentFile("f20", false);
			Assert.Equal("f39", settings.RecentFiles[0]);
			settings.AddRecentFile("f20", true);
			Assert.Equal("f20", settings.RecentFiles[0]);
			Assert.Equal(32, settings.RecentFiles.Count);
		}

		[Fact]
		public void UnreadableSettingsFileGivesDefaults()
		{
			Directory.CreateDirectory(dir);
			string file = Path.Combine(dir, "UserSettings.xml");
			// "Huge" is no FormWindowState, so the whole file is set aside and defaults come back.
			File.WriteAllText(file, "<UserSettings><WindowState>Huge</WindowState></UserSettings>");
			UserSettings settings = AppHost.LoadUserSettings(file);
			Assert.Equal(Size.Empty, settings.WindowSize);
			Assert.Equal(FormWindowState.Normal, settings.WindowState);
		}
	}
}
