using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DocumentEditing;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Xunit;

// The tests share one main window and its documents, as the program does, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Relayer.Tests
{
	/// <summary>
	/// Sets up, once, what AppHost.Run gives the program before its message loop: the application
	/// instance, settings, services, open-document list, command sets, main window and tool windows.
	/// Documents and tool windows then show themselves in the main window's dock panel as they do
	/// in the program.
	/// </summary>
	static class TestHost
	{
		static readonly Type Host = typeof(AppHost);

		static void Set(string name, object value)
		{
			Host.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, value);
		}

		static void Register(object app, string method, object registry)
		{
			app.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(app, new[] { registry });
		}

		public static MainForm Ensure()
		{
			// The resource lookup needs a culture with a two-letter name, as Main sets.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-us", false);
			if (AppHost.MainWindow != null)
				return AppHost.MainWindow;
			object app = Activator.CreateInstance(Host.Assembly.GetType("Workbench.Lab.RelayerApp"), true);
			Set("instance", app);
			Set("userSettings", new UserSettings());
			Set("components", Activator.CreateInstance(Host.Assembly.GetType("Workbench.Lab.ServiceHostContainer"), true));
			Set("openEditors", new DocumentCollection());
			var commandSets = new ProviderCollection();
			Set("commandSets", commandSets);
			Register(app, "OnRegisterCommandSets", commandSets);
			MainForm main = new MainForm();
			Set("mainWindow", main);
			MenuToolBarMerger.SetActiveMerger("Application");
			MenuToolBarMerger.UpdateMainMenu(main, null);
			var toolWindows = new Workbench.Lab.ToolPanes.ToolWindowRegistry();
			Set("toolWindows", toolWindows);
			Register(app, "OnRegisterToolWindows", toolWindows);
			main.Show();
			// A dialog that no test answers would wait for a user for ever and stop the run: one still
			// open a tick later is named in the output and closed.
			var seen = new System.Collections.Generic.List<Form>();
			unanswered.Tick += delegate
			{
				Form[] open = Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray();
				foreach (Form form in open.Where(seen.Contains))
				{
					Console.WriteLine("Unanswered dialog closed: " + form.Text + " " + form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form));
					form.Close();
				}
				seen.Clear();
				seen.AddRange(open);
			};
			unanswered.Start();
			return main;
		}

		/// <summary>
		/// Lets the windows handle their messages until <paramref name="done"/> holds, at most
		/// <paramref name="tries"/> times 10 ms.
		/// </summary>
		public static void WaitUntil(Func<bool> done, int tries)
		{
			for (int i = 0; i < tries && !done(); i++)
			{
				Thread.Sleep(10);
				Application.DoEvents();
			}
		}

		static readonly System.Windows.Forms.Timer unanswered = new System.Windows.Forms.Timer { Interval = 5000 };

		/// <summary>
		/// Closes, while the returned object lives, every modal window that opens (message boxes,
		/// prompts), answering with <paramref name="answer"/> within <paramref name="interval"/> ms;
		/// counts how many it closed.
		/// </summary>
		public static ModalCloser CloseModals(DialogResult answer = DialogResult.OK, int interval = 50)
		{
			return new ModalCloser(answer, interval);
		}

		public sealed class ModalCloser : IDisposable
		{
			readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			public int Closed;

			internal ModalCloser(DialogResult answer, int interval)
			{
				timer.Interval = interval;
				timer.Tick += delegate
				{
					foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToArray())
					{
						form.DialogResult = answer;
						form.Close();
						Closed++;
					}
				};
				timer.Start();
			}

			public void Dispose()
			{
				timer.Dispose();
			}
		}
	}
}
