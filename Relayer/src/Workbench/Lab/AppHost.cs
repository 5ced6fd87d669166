namespace Workbench.Lab
{
	using System;
	using System.ComponentModel;
	using System.ComponentModel.Design;
	using System.Diagnostics;
	using System.Drawing;
	using System.IO;
	using System.Globalization;
	using System.Reflection;
	using System.Resources;
	using System.Threading;
	using System.Windows.Forms;
	using System.Windows.Forms.Layout;
	using DocumentEditing;
	using MenuReaders.Lab.Forms;
	using Workbench.Lab.ToolPanes;


	/// <summary>
	/// Hosts the main application.
	/// </summary>
	public partial class AppHost
	{
		private static AppHost instance;

		/// <summary>
		/// Enables visual styles and applies the user interface culture
		/// given on the command line with <c>/lang:</c>.
		/// </summary>
		protected AppHost()
		{
			// Visual styles are enabled through reflection so the call only binds when the runtime
			// is newer than 1.1 and the method exists.
			if (Environment.Version.CompareTo(new Version(1, 1)) > 0) {
				typeof(Application).GetMethod("EnableVisualStyles").Invoke(null, null);
			}
			string culture;
			// The compatible text rendering default must be set before any window is created, so
			// it happens here in the constructor rather than later.
			if (Environment.Version.Major > 1) {
				MethodInfo method = typeof(Application).GetMethod("SetCompatibleTextRenderingDefault");
				method.Invoke(null, new object[] { false });
			}
			// Only the first /lang: argument counts; the constructor returns as soon as one is
			// applied. The culture is created without user overrides, so the exact named culture
			// is used.
			foreach (string arg in Environment.GetCommandLineArgs()) {
				if (arg.StartsWith("/lang:")) {
					culture = arg.Substring("/lang:".Length);
					Thread.CurrentThread.CurrentUICulture = new CultureInfo(culture, false);
					return;
				}
			}
		}

		/// <summary>
		/// Gets the single <see cref="AppHost"/> instance of the running application.
		/// </summary>
		/// <value>
		///		A readonly <see cref="AppHost"/> object, or a <c>null</c> reference
		///		until the application instance has been set up.
		/// </value>
		public static AppHost Instance {
			get { return instance; }
		}

		/// <summary>
		/// Guards the static configuration setters, which may only change before the single
		/// instance is assigned.
		/// </summary>
		private static void EnsureNotStarted()
		{
			if (instance != null) {
				throw new InvalidOperationException();
			}
		}

		private static string appTitle;

		/// <summary>
		/// Gets or sets the application title.
		/// </summary>
		/// <remarks>
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static string AppTitle {
			get { return appTitle; }
			set { EnsureNotStarted(); appTitle = value; }
		}


		private static string productTitle;

		/// <summary>
		/// Gets or sets the name of the product.
		/// </summary>
		/// <remarks>
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static string ProductTitle {
			get { return productTitle; }
			set { EnsureNotStarted(); productTitle = value; }
		}


		/// <summary>
		/// The default is a relative path. TempPath combines it with the system temporary
		/// directory, so it must be set before TempPath is first read.
		/// </summary>
		private static string dataFolderName = 
         "companyID\\productID";

		/// <summary>
		/// Gets or sets the relative folder name of the application's data.
		/// </summary>
		/// <value>
		/// A relative path. It is used to build the <see cref="TempPath"/> property.
		/// </value>
		/// <remarks>
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static string DataFolderName {
			get { return dataFolderName; }
			set { EnsureNotStarted(); dataFolderName = value; }
		}


		private static bool openReadOnly;

		/// <summary>
		/// Gets or sets whether files are opened read-only by default.
		/// </summary>
		/// <remarks>
		/// Defaults to <c>false</c>.
		///
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static bool OpenReadOnly {
			get { return openReadOnly; }
			set { EnsureNotStarted(); openReadOnly = value; }
		}


		private static bool allowDefaultEditors;

		/// <summary>
		/// Gets or sets whether the default editor components should be allowed.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the default editor components are allowed;
		///		otherwise, <c>false</c> and only loaded editors will be used.
		/// </value>
		/// <remarks>
		/// Defaults to <c>false</c>.
		///
		/// This property can only be set before the application instance exists.
		/// </remarks>
		public static bool AllowDefaultEditors {
			get { return allowDefaultEditors; }
			set { EnsureNotStarted(); allowDefaultEditors = value; }
		}


		/// <summary>
		/// Registers file filters.
		/// </summary>
		/// <param name="fileFilters">Where to register the filters.</param>
		protected virtual void OnRegisterFileFilters(FileTypeRegistry fileFilters)
		{
		}

		private static FileTypeRegistry fileFilters;

		/// <summary>
		/// Built lazily on first access. It calls OnRegisterFileFilters on the instance, so reading
		/// it before the instance exists throws a null reference. Registration runs between
		/// BeginInit and EndInit.
		/// </summary>
		internal static FileTypeRegistry FileFilters {
			get {
				if (fileFilters == null) {
					fileFilters = new FileTypeRegistry();
					fileFilters.BeginInit();
					instance.OnRegisterFileFilters(fileFilters);
					fileFilters.EndInit();
				}
				return fileFilters;
			}
		}


		internal static ProviderCollection CommandSets {
			get { return commandSets; }
		}
		private static ProviderCollection commandSets;

		/// <summary>
		/// Called for registration of command sets.
		/// </summary>
		/// <param name="commandSets">Where to register the command sets.</param>
		protected virtual void OnRegisterCommandSets(ProviderCollection commandSets)
		{
		}


		internal static ToolWindowRegistry ToolWindows {
			get { return toolWindows; }
		}
		private static ToolWindowRegistry toolWindows;

		/// <summary>
		/// Called for registration of tool windows.
		/// </summary>
		/// <param name="toolWindows">Where to register the tool windows.</param>
		protected virtual void OnRegisterToolWindows(ToolWindowRegistry toolWindows)
		{
		}


		/// <summary>
		/// Gets the currently open editor components.
		/// </summary>
		/// <value>
		/// A <see cref="DocumentCollection"/> containing all currently spawned editors.
		/// </value>
		public static DocumentCollection OpenEditors {
			get { return openEditors; }
		}
		private static DocumentCollection openEditors;


		/// <summary>
		/// Gets the main form.
		/// </summary>
		/// <value>A <see cref="MainForm"/> that represents the main form of the
		/// application.</value>
		public static MainForm MainWindow {
			get { return mainWindow; }
		}
		private static MainForm mainWindow;


		/// <summary>
		/// Gets the current active editor component.
		/// </summary>
		/// <value>
		/// A <see cref="DocumentForm"/> representing the current active editor.
		/// </value>
		public static DocumentForm ActiveEditor {
			get { return activeEditor; }
		}
		internal static DocumentForm activeEditor;


		/// <summary>
		/// Gets the current active tool window.
		/// </summary>
		/// <value>
		/// A <see cref="ToolPane"/> representing the current active tool window.
		/// </value>
		public static ToolPane ActiveWindow {
			get { return activeWindow; }
		}
		internal static ToolPane activeWindow;


		internal static ServiceHostContainer Components {
			get { return components; }
		}
		private static ServiceHostContainer components;


		/// <summary>
		/// Gets the application data directory of the current user.
		/// </summary>
		/// <value>
		/// A fully qualified path to the application data directory of the user.
		/// </value>
		public static string UserAppDataPath {
			get { return userAppDataPath; }
		}
		private static string userAppDataPath;


		/// <summary>
		/// Gets the private temporary directory of the running application.
		/// </summary>
		/// <value>
		/// A directory that can be used to create temporary files.
		/// </value>
		/// <remarks>
		/// Combines the system temporary directory with <see cref="DataFolderName"/>.
		/// </remarks>
		public static string TempPath {
			get {
				// The path is cached on first read, so later changes to DataFolderName have no
				// effect on it.
				if (tempPath == null) {
					tempPath = Path.Combine(Path.GetTempPath(), dataFolderName);
				}
				return tempPath;
			}
		}
		private static string tempPath;


		/// <summary>
		/// Gets the directory on which the CLR was launched.
		/// </summary>
		/// <value>
		/// A fully qualified path to the directory on which the CLR was launched.
		/// </value>
		/// <remarks>
		/// This may point to a different location than <see
		/// cref="Application.StartupPath"/>.
		/// </remarks>
		public static string DotNetDirectory {
			get {
				if (dotNetDirectory == null) {
					// This is the folder of the assembly that defines System.Object, which is the
					// runtime folder and not the application folder.
					dotNetDirectory = Path.GetDirectoryName(typeof(object).Assembly.Location);
				}
				return dotNetDirectory;
			}
		}
		private static string dotNetDirectory;


		/// <summary>
		/// Gets the user settings of the running application.
		/// </summary>
		/// <value>
		/// A persistent key/value set of application-user settings.
		/// </value>
		internal static UserSettings UserSettings {
			get { return userSettings; }
		}
		private static UserSettings userSettings;


		/// <summary>
		/// True for major version 6 and up, or for exactly 5.1. Version 5.2 is not treated as
		/// themed because the minor must be 1.
		/// </summary>
		private static bool themesAvailable = ((Environment.OSVersion.Version.Major > 5) || 
			((Environment.OSVersion.Version.Major == 5) && 
			(Environment.OSVersion.Version.Minor == 1)));

		/// <summary>
		/// Gets whether XP Visual Styles are available or not
		/// </summary>
		/// <value>
		/// 	<c>true</c> if the operating system is Windows XP or later,
		///		otherwise <c>false</c>.
		///		</value>
		/// <remarks>
		///		This property is read-only. Set
		///		<see cref="Application.VisualStyleState"/> if you want to
		///		explicitly manage Visual Style settings.
		///		</remarks>
		public static bool ThemesAvailable {
			get { return themesAvailable; }
		}


		private static bool clearCache;
		private static string startupArguments;

		/// <summary>
		/// Requests that the logo be suppressed and the caches be cleared.
		/// </summary>
		public static void EnableClearCache()
		{
			// This only records the request. The flag and the arguments string are read where the
			// application starts.
			clearCache = true;
			startupArguments = "/nologo /clearcache";
		}

		private static EventHandler starting;

		/// <summary>
		///		Occurs after main application UI has bootstrapped, but just
		///		before initial input is processed and (possibly) opened.
		/// </summary>
		public static event EventHandler Starting {
			add { starting += value; }
			remove { starting -= value; }
		}


		/// <summary>
		/// Confirms if the application loop should start.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if application should continue, <c>false</c> if it should
		/// be aborted.
		/// </returns>
		/// <remarks>
		/// Override this method if you want to ask the user if the
		/// application should continue running.
		/// </remarks>
		protected virtual bool ConfirmStart()
		{
			return true;
		}


		/// <summary>
		/// The event is re-raised with a null sender because it is static and not tied to any one
		/// settings object.
		/// </summary>
		private static void OnSettingsChanged(object sender, EventArgs e)
		{
			if (settingsChanged != null) {
				settingsChanged(null, e);
			}
		}


		private static EventHandler settingsChanged;
		/// <summary>
		///		Raised when the settings have changed.
		/// </summary>
		public static event EventHandler SettingsChanged
		{
			add { settingsChanged += value; }
			remove { settingsChanged -= value; }
		}


		/// <summary>
		/// Raised when the active editor is about to be disposed.
		/// </summary>
		public static event EventHandler ActiveEditorDisposing
		{
			add { activeEditorDisposing += value; }
			remove { activeEditorDisposing -= value; }
		}

		private static EventHandler activeEditorDisposing;

		private static EventHandler debuggerAttached;
		/// <summary>
		/// Raised when debugger has been attached.
		/// </summary>
		/// <seealso cref="LaunchDebugger()"/>
		public static event EventHandler DebuggerAttached
		{
			add { debuggerAttached += value; }
			remove { debuggerAttached -= value; }
		}


		/// <summary>
		/// Attaches the debugger.
		/// </summary>
		public static void LaunchDebugger()
		{
			if (!Debugger.IsAttached) {
				// Debugger.Launch blocks until the user answers the attach prompt, so it runs on
				// its own thread to keep the UI responsive.
				Thread t = new Thread(new ThreadStart(RunDebugger));
				t.Start();
			} else {
				ShowWarning(Strings.GetString("Text.DbgAlreadyHere"));
			}
		}

		private static void RunDebugger()
		{
			try {
				Debugger.Launch();
				// DebuggerAttached is raised on the debugger thread, not the UI thread, so
				// handlers that touch controls must marshal back to it.
				if (debuggerAttached != null) {
					debuggerAttached(instance, EventArgs.Empty);
				}
			} catch (System.Security.SecurityException ex) {
				ShowError(ex.Message);
			} catch (NotImplementedException ex) {
				// Mono has no Debugger.Launch; its Windows Forms only work on the main window's thread.
				MainWindow.Invoke(new MethodInvoker(delegate { ShowError(ex.Message); }));
			}
		}


		private static void RunConsole()
		{
			string consoleFileName = Path.Combine(
				AppDomain.CurrentDomain.BaseDirectory, "Console.exe");
			// Console.exe runs inside this AppDomain on the calling thread, and this call only
			// returns when that assembly's entry point returns.
			AppDomain.CurrentDomain.ExecuteAssembly(consoleFileName);
		}

		internal static void StopConsoleThread() 
		{
			if (consoleThread != null) {
				// Interrupting the thread only takes effect at a wait or sleep point. The handle
				// is reset so that the next show searches for the window again.
				consoleThread.Interrupt();
				consoleThread = null;
				consoleWindow = IntPtr.Zero;
			}
		}

		internal static void ActivateMainWindow() 
		{
			// Showing and then hiding the console forces it to be created and sized, and the main
			// window is then brought back to the front. This only happens while no console thread
			// exists yet.
			if (consoleThread == null) {
				// Do an initial resize
				ConsoleVisible = true;
				ConsoleVisible = false;

				// Activate main window
				MainWindow.Activate();
			}
		}


		private static Thread consoleThread;
		private static bool consoleVisible;

		/// <summary>
		/// Occurs when console visibility changes.
		/// </summary>
		public static event EventHandler ConsoleVisibilityChanged
		{
			add { consoleVisibilityChanged += value; }
			remove { consoleVisibilityChanged -= value; }
		}

		private static EventHandler consoleVisibilityChanged;

		/// <summary>
		/// Gets or sets whether the console should be visible or not.
		/// </summary>
		/// <value>
		///		<c>true</c> of this application's console should be visible,
		///		otherwise <c>false</c>.
		/// </value>
		/// <remarks>
		///		The console is started from Console.exe in the application
		///		directory, if that file exists.
		///	</remarks>
		public static bool ConsoleVisible {
			get { return consoleVisible; }
			set {
				// Setting the current value again does nothing, and the change event is not
				// raised.
				if (consoleVisible != value) {
					if (value) {
						string consoleFileName = Path.Combine(
							AppDomain.CurrentDomain.BaseDirectory, "Console.exe");
						// The thread is a background thread so that a running console does not
						// keep the process alive on exit.
						if (consoleThread == null && File.Exists(consoleFileName)) {
							consoleThread = new Thread(new ThreadStart(RunConsole));
							consoleThread.IsBackground = true;
							consoleThread.Start();
						}
						if (consoleThread != null && consoleWindow == IntPtr.Zero) {
							// The loop polls up to 51 times at 500 ms each, about 25.5 seconds,
							// blocking the caller while it waits. If no window is found, the
							// visibility stays false.
							for (int i = 0; i <= 50; i++) {
								Thread.Sleep(500);
								consoleWindow = NativeMethods.FindWindow(
									Environment.OSVersion.Platform == PlatformID.Win32NT ? "ConsoleWindowClass" : "tty", null);
								if (consoleWindow != IntPtr.Zero) {
									break;
								}
							}
						}
						if (consoleWindow != IntPtr.Zero) {
							NativeMethods.SetConsoleTitle(
								string.Format(Strings.GetString("Console.TitleFormat"),
								Application.ProductName));
							// The show commands are 1 to show and 0 to hide. The visibility flag
							// only changes when a window handle is known.
							NativeMethods.ShowWindow(consoleWindow, 1);
							consoleVisible = value;
						}
					} else if (consoleWindow != IntPtr.Zero) {
						NativeMethods.ShowWindow(consoleWindow, 0);
						consoleVisible = value;
					}
					// The event fires on every attempted change, even if the window was not found
					// and the visibility did not change.
					if (consoleVisibilityChanged != null) {
						consoleVisibilityChanged(instance, EventArgs.Empty);
					}
				}
			}
		}


		private static IntPtr consoleWindow = IntPtr.Zero;
		/// <summary>
		/// -1 means no recent-file index has been used yet.
		/// </summary>
		private static int lastRecentIndex = -1;


		/// <summary>
		/// Present a <see cref="MessageBoxIcon.Error"/> message box to the user.
		/// </summary>
		public static void ShowError(string message)
		{
			MessageBox.Show(message, Application.ProductName,
				MessageBoxButtons.OK, MessageBoxIcon.Error);
			// Besides the message box, each of these helpers also passes the text to the main
			// window. MainWindow must be set before they are called.
			MainWindow.SetStatusText(message);
		}


		/// <summary>
		/// Present a <see cref="MessageBoxIcon.Warning"/> message box to the user.
		/// </summary>
		public static void ShowWarning(string message)
		{
			MessageBox.Show(message, Application.ProductName,
				MessageBoxButtons.OK, MessageBoxIcon.Warning);
			MainWindow.SetStatusText(message);
		}


		/// <summary>
		/// Present a <see cref="MessageBoxIcon.Information"/> message box to the user.
		/// </summary>
		public static void ShowInfo(string message)
		{
			MessageBox.Show(message, Application.ProductName,
				MessageBoxButtons.OK, MessageBoxIcon.Information);
			MainWindow.SetStatusText(message);
		}


		/// <summary>
		/// Shows a <see cref="ToolPane"/> using the specified component name.
		/// </summary>
		/// <param name="name">The component name of the tool window</param> 
		/// <returns>The tool window, if <b>name</b> was valid, <c>null</c>
		/// if not, or if the window could not be spawned.</returns>
		public static ToolPane OpenToolWindow(string name)
		{
			ToolPane wnd = ToolWindows[name];
			if (wnd != null) {
				wnd.Show();
			}
			return wnd;
		}



		/// <summary>
		/// Open an item using the registered application for the item
		/// </summary>
		/// <param name="fileName">
		/// The name of the item to open.
		/// </param>
		/// <remarks>
		/// This method catches <see cref="System.ComponentModel.Win32Exception"/> thrown by <see cref="Process.Start(string)"/>.
		/// </remarks>
		public static void OpenFileExternally(string fileName)
		{
			try {
				Process.Start(fileName);
			} catch (System.ComponentModel.Win32Exception ex) {
				ShowError(string.Format("{0}:\n\n{1}", ex.Message, fileName));
			}
		}

		private static object CreateAmbientProperties(IServiceContainer c, Type service)
		{
			AmbientProperties ambientProperties = new AmbientProperties();
			ambientProperties.Font = SystemInformation.MenuFont;
			return ambientProperties;
		}


		/// <summary>
		/// Shows the startup dialog.
		/// </summary>
		public static DialogResult ShowStartupDialog()
		{
			return ShowStartupDialog(null);
		}

		/// <summary>
		/// Opens a new or already open editor using a file from the user
		/// settings' Recent list.
		/// </summary>
		/// <param name="index">The index in the user settings' Recent list.</param>
		public static void OpenRecentFile(int index)
		{
			// The index must be valid for the recent list or the indexer throws before the try
			// block. A missing file is reported and then removed, which shifts the later indices
			// down by one.
			string file = UserSettings.RecentFiles[index];
			try {
				if (File.Exists(file)) {
					// The reopened file moves to the top of the list.
					DocumentForm.RecentListPending = true;
					OpenFileWithFlags(file, openReadOnly ? DocumentAccess.ReadOnly : DocumentAccess.None);
				} else {
					Exception ex = new FileNotFoundException(null, file);
					ShowError(ex.Message);
					UserSettings.RecentFiles.RemoveAt(index);
				}
			} catch (DocumentException ex) {
				ShowError(ex.Message);
			} catch (TargetInvocationException ex) {
				// Reflection-created editors wrap their failures, so the inner exception holds the
				// message to show.
				ShowError(ex.InnerException.Message);
			}
		}


		/// <summary>
		/// Shows a dialog for opening an existing file or saving a file.
		/// </summary>
		/// <param name="fileName">The initial file name.</param>
		/// <param name="filter">The filter.</param>
		/// <param name="access"><see cref="FileAccess.Write"/> for a save dialog.</param>
		/// <param name="restoreDir">Whether the dialog restores the current directory.</param>
		/// <returns>The selected file name, or <c>null</c>.</returns>
		public static string ShowOpenOrSaveDialog(string fileName, string filter, FileAccess access, bool restoreDir)
		{
			FileDialog dlg;

			if (access == FileAccess.Write) {
				// Use save dialog
				dlg = new SaveFileDialog();
				dlg.CheckPathExists = true;
			} else {
				// Use open file dialog
				dlg = new OpenFileDialog();
				dlg.CheckFileExists = true;
			}

			/*
			 * Enables the Windows XP shell look'n'feel of the file dialog
			 * where the runtime supports it.
			 */
			if (Environment.Version.Major > 1) {
				// AutoUpgradeEnabled only exists on newer runtimes, so it is looked up by
				// reflection and skipped when absent.
				PropertyInfo p = typeof(FileDialog).GetProperty("AutoUpgradeEnabled");
				if (p != null) {
					p.SetValue(dlg, true, null);
				}
			}

			using (dlg) {
				dlg.RestoreDirectory = restoreDir;
				dlg.FileName = fileName;
				dlg.Filter = filter;

				// An empty name returned with OK is treated the same as a cancel.
				if (dlg.ShowDialog() == DialogResult.OK && dlg.FileName.Length > 0) {
					return dlg.FileName;
				}
			}
			return null;
		}


		/// <summary>
		/// Forces a reload of hilite.xml from the application data directory.
		/// </summary>
		internal static void ResetHighlightSettings()
		{
			HighlightSet.EnsureLoaded(
				"data\\hilite.xml",
				AppDomain.CurrentDomain.BaseDirectory, UserAppDataPath);
		}


		/// <summary>
		/// Opens one or more new editor components using the specified
		/// <see cref="EditorTypeInfo"/>.
		/// </summary>
		/// <param name="fileNames">An array of file names.</param>
		/// <param name="fh">Information on which type of editor to use.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		private static BatchFileOpener OpenFileBatch(string[] fileNames, EditorTypeInfo fh)
		{
			int numFiles = fileNames.Length;
			// The result is null when no handler is given or the list is empty. The caller's array
			// is changed: entries already open are set to null.
			if (fh != null && numFiles != 0) {
				BatchFileOpener editor = (fh.CreateInstance() as BatchFileOpener);

				if (editor != null) {
					for (int i = 0; i < fileNames.Length; i++) {
						string fileName = fileNames[i];
						if (File.Exists(fileName)) {
							foreach (DocumentForm ed in OpenEditors) {
								// The path comparison ignores case. An open match only counts when
								// the editor's type is exactly the handler's type, not a subclass.
								if (string.Compare(ed.FileName, fileName, true, 
									CultureInfo.InvariantCulture) == 0 &&
									fh.Type == ed.GetType()) {
									// Found the file open, make it active instead
									ed.Show();
									fileNames[i] = null;
									// The first matching editor is enough, so an entry is
									// counted once even when two editors hold the file.
									--numFiles;
									break;
								}
							}
						}
					}

					{
						string[] files = new String[numFiles];
						int k = 0;
						for (int j = 0; j < fileNames.Length; j++) {
							if (fileNames[j] != null) {
								files[k] = fileNames[j];
								k++;
							}
						}
						// The array that is formatted still holds null entries for files that were
						// already open.
						MainWindow.SetStatusText(String.Format(Strings.GetString("Text.Loading"), (object[]) fileNames));
						
						// Load it
						editor.OpenFiles(files);
					}
				}

				return editor;
			}
			return null;
		}

		/// <summary>
		/// Opens a new editor component using the specified <see cref="EditorTypeInfo"/> and flags.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="fh">Information on which type of editor to use.</param>
		/// <param name="flags">The new editor component's access flags.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		private static DocumentForm OpenFileCore(string fileName, EditorTypeInfo fh, DocumentAccess flags)
		{
			// An already open editor is reused only for a file that exists. A null handler matches
			// an editor of any type.
			if (File.Exists(fileName)) {
				foreach (DocumentForm ed in OpenEditors) {
					if (string.Compare(ed.FileName, fileName, true, 
						CultureInfo.InvariantCulture) == 0) {
						if (fh == null || fh.Type == ed.GetType()) {
							/* The file is already open: activate its editor
							 * unless the no-activate flag is set.
							 **/
							if ((flags & DocumentAccess.NoActivate) == 0) {
								ed.Show();
							}
							return ed;
						}
					}
				}
			}

			MainWindow.SetStatusText(String.Format(Strings.GetString("Text.Loading"), fileName));
			
			FileEditor editor = null;
			if (fh != null) {
				editor = (fh.CreateInstance() as FileEditor);
			}
			// The editor is resolved in this order: the given handler, then a filter matched by
			// file name, then a plain text document. A handler whose instance is not a FileEditor
			// falls through to the next step.
			if (editor == null) {
				/*
				 * If no entry is specified, try to resolve implicitly factory type based
				 * on filename.
				 */
				EditorTypeInfo fi = FileFilters.FindFilterForFile(fileName);
				if (fi != null) {
					editor = (fi.CreateInstance() as FileEditor);
				}
			}
			if (editor == null) {
				/*
				 * As a last resort, assign RAW editor which can open any type
				 * of file possible.
				 */
				editor = new TextDocument();
			}

			// Remember the active editor so it can be reactivated afterwards
			DocumentForm activeEditor = ActiveEditor;
			// The result is null if the editor is not a DocumentForm, even though the file was
			// opened.
			DocumentForm openedEditor = (editor as DocumentForm);

			/*
			 * Open the file, then apply the access flags to the new editor.
			 **/
			editor.OpenFile(fileName);
			if (openedEditor != null) {
				// The flags are applied only after OpenFile, so they do not affect the loading
				// itself; they are added to the access the editor set while loading.
				openedEditor.Access |= flags;
			}

			if (activeEditor != null && ((flags & DocumentAccess.NoActivate) != 0)) {
				// Reactivate previous editor
				activeEditor.Show();
			}
			
			return openedEditor;
		}


		/// <summary>
		/// Opens a new or already open editor using the specified filter name.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="filterName">The file filter name for which editor type to instantiate.</param>
		/// <param name="access">The new editor component's access flags.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		public static DocumentForm OpenFileWithFilter(string fileName, string filterName, DocumentAccess access)
		{
			return OpenFileCore(fileName, FileFilters.FindFilterByName(filterName), access);
	    }


		/// <summary>
		/// Opens a new or already open editor using the specified
		/// <see cref="DocumentAccess"/> flags.
		/// </summary>
		/// <param name="fileName">
		///		The filename of the editor to be loaded.
		/// </param>
		/// <param name="access">
		///		The new editor component's access flags.
		/// </param>
		/// <exception cref="Exception">
		///		If creating the editor fails.
		/// </exception>
		/// <returns>
		///		Either a newly created or an existing editor component.
		///	</returns>
		public static DocumentForm OpenFileWithFlags(string fileName, DocumentAccess access)
		{
			return OpenFileWithFilter(fileName, null, access);
		}


		/// <summary>
		/// Opens a new or already open editor using the specified filter name.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="filterName">The file filter name for which editor type to instantiate.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		/// <seealso cref="OpenFileWithFilter(String, String, DocumentAccess)"/>
		public static DocumentForm OpenFileNamedFilter(string fileName, string filterName)
		{
			return OpenFileWithFilter(fileName, filterName, OpenReadOnly ? DocumentAccess.ReadOnly : DocumentAccess.None);
		}


		/// <summary>
		/// Opens a new or already open editor depending on the filename.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		/// <remarks>
		/// Because the editor is based solely on the filename it's sometimes a good idea to
		/// force a specific type by using <see cref="OpenFileWithFilter(String, String, DocumentAccess)"/>.
		/// </remarks>
		public static DocumentForm OpenFile(string fileName)
		{
			return OpenFileWithFlags(fileName, OpenReadOnly ? DocumentAccess.ReadOnly : DocumentAccess.None);
		}


		/// <summary>
		/// Opens a new or already open editor using the specified
		/// <see cref="EditorTypeInfo"/>.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="fh">Information on which type of editor to use.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		internal static DocumentForm OpenFileWithHandler(string fileName, EditorTypeInfo fh)
		{
			return OpenFileCore(fileName, fh, OpenReadOnly ? DocumentAccess.ReadOnly : DocumentAccess.None);
		}


		/// <summary>
		/// Opens a new or already open editor using the specified editor type.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="editorType">A string with either the full type name, or just
		/// the relative name if <paramref name="assemblyFile"/> is specified.</param>
		/// <param name="assemblyFile">The filename to the assembly containing the editor.</param>
		/// <param name="access">The new editor component's access flags.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		public static DocumentForm OpenFileAsEditorType(string fileName, string editorType, string assemblyFile, DocumentAccess access)
		{
			// The file pattern *.* lets this handler take any file. The global read-only default
			// is OR-ed into the caller's flags rather than replacing them.
			return OpenFileCore(fileName, new EditorTypeInfo(null, null, "*.*", null, editorType, assemblyFile),
				OpenReadOnly ? DocumentAccess.ReadOnly | access : access);
		}


		/// <summary>
		/// Opens a new or already open editor using the specified editor type.
		/// </summary>
		/// <param name="fileName">The filename to be loaded.</param>
		/// <param name="type">The <see cref="Type"/> to create.</param>
		/// <param name="access">The new editor component's access flags.</param>
		/// <exception cref="Exception">If creating the editor fails.</exception>
		/// <returns>Either a newly created or an existing editor component.</returns>
		public static DocumentForm OpenFileAsType(string fileName, Type type, DocumentAccess access)
		{
			return OpenFileCore(fileName, new EditorTypeInfo(null, null, "*.*", null, type),
				OpenReadOnly ? DocumentAccess.ReadOnly | access : access);
		}
	}
}
