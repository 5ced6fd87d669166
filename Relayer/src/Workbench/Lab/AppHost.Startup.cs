namespace Workbench.Lab
{
	using System;
	using System.ComponentModel.Design;
	using System.Diagnostics;
	using System.IO;
	using System.Windows.Forms;
	using DocumentEditing;
	using MenuReaders.Lab.Forms;
	using Workbench.Lab.ToolPanes;

	/// <summary>
	/// Start-up, shut-down and the short accessors of the application host.
	/// </summary>
	public partial class AppHost
	{
		private static string infoText;

		/// <summary>
		/// Gets or sets the text shown by the startup dialog; an empty text shows no dialog.
		/// </summary>
		/// <remarks>
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static string InfoText {
			get { return infoText; }
			set { EnsureNotStarted(); infoText = value; }
		}


		private static string edition = string.Empty;

		/// <summary>
		/// Gets or sets the edition name shown in the about box.
		/// </summary>
		public static string Edition {
			get { return edition; }
			set { EnsureNotStarted(); edition = value; }
		}


		private static bool isIntegrated;

		/// <summary>
		/// Gets or sets whether the application runs integrated in another host. Only a
		/// stand-alone application offers "All files" in its open dialog.
		/// </summary>
		public static bool IsIntegrated {
			get { return isIntegrated; }
			set { EnsureNotStarted(); isIntegrated = value; }
		}


		private static EventHandler ready;

		/// <summary>
		/// Occurs when the main window has been shown for the first time.
		/// </summary>
		public static event EventHandler Ready {
			add { ready += value; }
			remove { ready -= value; }
		}

		private static EventHandler shuttingDown;

		/// <summary>
		/// Occurs when the main window closes, or when the start is not confirmed.
		/// </summary>
		public static event EventHandler ShuttingDown {
			add { shuttingDown += value; }
			remove { shuttingDown -= value; }
		}

		internal static void RaiseReady()
		{
			if (ready != null) {
				ready(instance, EventArgs.Empty);
			}
		}

		internal static void RaiseShuttingDown()
		{
			if (shuttingDown != null) {
				shuttingDown(instance, EventArgs.Empty);
			}
		}


		/// <summary>
		/// Shows the startup dialog with <see cref="InfoText"/>.
		/// </summary>
		/// <param name="title">The dialog title; <c>null</c> for the application title.</param>
		/// <returns>The button the user chose, or <see cref="DialogResult.None"/> when there is no
		/// text to show.</returns>
		public static DialogResult ShowStartupDialog(string title)
		{
			if (TextUtil.IsEmpty(infoText)) {
				return DialogResult.None;
			}
			return MessageBox.Show(mainWindow, infoText, title != null ? title : AppTitle,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
		}


		/// <summary>
		/// Gets the file that keeps the user settings.
		/// </summary>
		internal static string UserSettingsFile {
			get { return Path.Combine(userAppDataPath, "UserSettings.xml"); }
		}

		/// <summary>
		/// Loads the user settings; a missing or unreadable file gives the defaults.
		/// </summary>
		internal static UserSettings LoadUserSettings(string fileName)
		{
			UserSettings settings = null;
			if (File.Exists(fileName)) {
				try {
					settings = ObjectStorage.ReadXmlFile(fileName, new UserSettingsSerializer()) as UserSettings;
				} catch (InvalidOperationException) {
				} catch (IOException) {
				}
			}
			return settings != null ? settings : new UserSettings();
		}

		/// <summary>
		/// Saves the user settings of the running application.
		/// </summary>
		internal static void SaveUserSettings()
		{
			try {
				ObjectStorage.WriteXmlFile(userSettings, new UserSettingsSerializer(), UserSettingsFile);
			} catch (IOException ex) {
				Trace.WriteLine(ex.Message);
			} catch (UnauthorizedAccessException ex) {
				Trace.WriteLine(ex.Message);
			}
		}


		/// <summary>
		/// Sets up the application around <paramref name="app"/>, runs the main window and saves
		/// the user settings when it closes.
		/// </summary>
		protected internal static void Run(AppHost app)
		{
			instance = app;

			// DataFolderName is written with Windows separators.
			userAppDataPath = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
				dataFolderName.Replace('\\', Path.DirectorySeparatorChar));
			Directory.CreateDirectory(userAppDataPath);
			userSettings = LoadUserSettings(UserSettingsFile);

			components = new ServiceHostContainer();
			components.Services.AddService(typeof(AmbientProperties),
				new ServiceCreatorCallback(CreateAmbientProperties));
			openEditors = new DocumentCollection();

			commandSets = new ProviderCollection();
			app.OnRegisterCommandSets(commandSets);

			mainWindow = new MainForm();
			MenuToolBarMerger.SetActiveMerger("Application");
			MenuToolBarMerger.UpdateMainMenu(mainWindow, null);
			MenuToolBarMerger.UpdateToolBar(null);

			toolWindows = new ToolWindowRegistry();
			app.OnRegisterToolWindows(toolWindows);

			if (!app.ConfirmStart()) {
				RaiseShuttingDown();
				mainWindow.Dispose();
				return;
			}

			mainWindow.Show();
			if (starting != null) {
				starting(app, EventArgs.Empty);
			}
			// An exception left in a UI event is shown and the program goes on: under Mono it would
			// end the program, as a shortcut's exception comes out of Application.Run.
			Application.ThreadException += delegate(object sender, System.Threading.ThreadExceptionEventArgs e) { ShowError(e.Exception.Message); };
			for (bool running = true; running; ) {
				try {
					Application.Run(mainWindow);
					running = false;
				} catch (Exception ex) {
					ShowError(ex.Message);
					running = !mainWindow.IsDisposed;
				}
			}

			SaveUserSettings();
			components.Dispose();
		}
	}
}
