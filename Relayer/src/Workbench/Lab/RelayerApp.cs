/*
 * Defines and starts the Relayer application on an AppHost base. Three overrides fill the
 * registries they are given: named command sets, tool windows, and file types bound to their
 * document classes. Main builds the host, fixes the thread culture, sets the static data folder,
 * title, console flag and startup handler, may show the About box, and only then calls Run.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using DocumentEditing;
using Workbench.Lab;
using MenuReaders.Lab.Forms;
using DorvaTix.Lab.Plots;
using Workbench.Lab.ToolPanes;
using App.Lab.PowerSystems;
using DorvaTix.Lab.Menus;
namespace Workbench.Lab
{
	class RelayerApp : AppHost
	{
		public RelayerApp()
		{
		}
		protected override void OnRegisterCommandSets(ProviderCollection commandSets)
		{
			commandSets.Add("App", typeof(WfmMenus), "Application");
            commandSets.Add("Text", typeof(TextMenus), "Text");
            commandSets.Add("Split", typeof(SplitMenus), "Split");
            // The third argument may hold several names separated by commas, as in
            // FragmCode,FragmCodeForm.
            commandSets.Add("FragmCode", typeof(FragmCodeMenus), "FragmCode,FragmCodeForm");
            commandSets.Add("Plot", typeof(WfmPlotMenus), "Plot,PlotMgr");
            commandSets.Add("DataPool", typeof(DataPoolMenus), "DataPool");
            commandSets.Add("Qaz", typeof(QazMenus), "Qaz");
		}
		protected override void OnRegisterToolWindows(ToolWindowRegistry toolWindows)
		{
			toolWindows.Register("Properties", typeof(PropertiesWindow));
			toolWindows.Register("ErrorList", typeof(ErrorListPane), true);
			toolWindows.Register("PlotManager", typeof(PlotManagerPanel));
		}
		protected override void OnRegisterFileFilters(FileTypeRegistry fileFilters)
		{
			fileFilters.Register("DataPool",
                "Data Pool Projects",
                "*.dpf",
                "Data Series Editor",
                typeof(SeriesDocument)
                );
			// Uses the same editor type as DataPool but is registered with FilterUse.FileOpen.
			fileFilters.Register("DpfComtradeExport",
                "COMTRADE Configurations",
                "*.cfg",
                "Data Series Editor",
                typeof(SeriesDocument),
                FilterUse.FileOpen
                );
			fileFilters.Register("QuickAnalyzer",
                "Quick Analyzer Files",
                "*.qaz",
                "Quick Analyzer Editor",
                typeof(QuickAnalyzerDocument)
                );
			fileFilters.Register("PlotGroup",
                "Plot Groups",
                "*.plt",
                "Plot Group Editor",
                typeof(PlotGroupPane)
                );
			// The trailing *.* makes this filter match any file name.
			fileFilters.Register("Text",
                "Text Files",
                "*.txt;*.cs;*.xml;*.log;*.*",
                "Text Editor",
                typeof(DocumentEditing.TextDocument)
                );
		}

		[STAThread]
		static void Main()
		{
			AppHost app = new RelayerApp();
			// Creating en-us with useUserOverride false ignores the user's regional overrides, so
			// numbers and dates format the same way whatever the user has customized.
			Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-us", false);

			DataFolderName = @"dorvatix\Relayer";
			InfoText = string.Empty;
			AppTitle = @"Alex Doe's .NET Relayer";
			ConsoleVisible = true;
			Starting += new EventHandler(Information);
			// No NOLOGO option
			if (System.Environment.CommandLine.IndexOf(" /nologo") < 1)
				AboutDialog.ShowAboutBox();

			Run(app);
		}
		
		static void Information(object sender, EventArgs e)
		{
			ShowStartupDialog(AppTitle);
			// Turning TopMost on and then off brings the main window to the front once without
			// keeping it pinned above other windows.
			MainWindow.TopMost = true; 
			MainWindow.TopMost = false;
		}
	}
}
