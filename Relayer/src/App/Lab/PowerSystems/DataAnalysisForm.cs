/*
 * A dialog that lets the user pick an analyzer, edit its properties, assign a data series to each
 * input, run it and review the output. Inputs come from the editor's DataPool, so SetEditor must
 * be called before a row in inputsView is selected. Analyze checks that every input row has a
 * series in its Tag. It then invokes analyzerMethod by reflection, passing each row's data in row
 * order. AnalysisFinished appends the analyzer's events to the report and lists each non-null
 * output array as a checked result. Export wraps the checked results as NumericalSeries and hands
 * them to the editor.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Text;

using System.Xml.Serialization;

using System.Threading;

using System.Drawing;
using System.Windows.Forms;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using DocumentEditing;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Dialog for selecting a data analyzer, assigning its inputs and reviewing its results.
	/// </summary>
	public partial class DataAnalysisForm : Dialogs.BaseDialog
	{
        /// <summary>
        /// analyzerParameters is indexed by inputsView row: the type of parameter i decides which
        /// series row i may take, and RunAnalysis passes row i's data as argument i.
        /// </summary>
        private DataAnalyzer analyzer;
        private MethodInfo analyzerMethod;
        private ParameterInfo[] analyzerParameters;

        /// <summary>
        /// analysisCount counts finished runs and is appended as "#n" to output names when the
        /// analyzer asks for numbered outputs.
        /// </summary>
        private SeriesDocument editor;
        private int analysisCount;

        /// <summary>
        /// A hidden drop-down that the binder shows over the Data column of the selected input row.
        /// </summary>
        private ComboBox dataSelector;
        private ColumnEditorBinder dataSelectorBinder;

        private Thread analysisThread;

        private System.Windows.Forms.Label promptLabel;
        private System.Windows.Forms.ListView resultsView;
        private System.Windows.Forms.ColumnHeader parameterColumn;
        private System.Windows.Forms.ColumnHeader dataColumn;
        private System.Windows.Forms.ComboBox analyzerSelector;
        private System.Windows.Forms.PropertyGrid analyzerProperties;
        private ReorderableListView inputsView;

        private TabControl tabControl;
        private TabPage propertiesPage;
        private TabPage analysisPage;
        private ColumnHeader typeColumn;

        private System.Windows.Forms.TabPage resultsPage;
        private System.Windows.Forms.TabPage reportPage;
        private System.Windows.Forms.Button closeButton;
        private System.Windows.Forms.Button analyzeButton;
        private System.Windows.Forms.Button clearReportButton;
        private System.Windows.Forms.Button exportButton;
        private System.Windows.Forms.ListView reportView;
        private System.Windows.Forms.ColumnHeader timeColumn;
        private System.Windows.Forms.ColumnHeader phaseColumn;
        private System.Windows.Forms.ColumnHeader eventColumn;
        private System.Windows.Forms.Button textReportButton;
    
		/// <summary>
		/// Required designer variable.
		/// </summary>
        private System.ComponentModel.IContainer components;

		public DataAnalysisForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            LoadAnalyzers();

            this.Font = SystemInformation.MenuFont;
            SetButtons( 
                "Select waveform analyzer:",
                new Button[] { closeButton }
                );

            this.FormBorderStyle = FormBorderStyle.Sizable;
            analyzerProperties.HelpVisible = true;

            InitializeResources();

            OnApplyLayout();

            // The null entries leave the Parameter and Type columns uneditable; only the third
            // (Data) column gets dataSelector.
            dataSelectorBinder = new ColumnEditorBinder(inputsView, new Control[] { null, null, dataSelector });
		}

        /// <summary>
        /// Throws ArgumentNullException on null. Selecting the first analyzer raises
        /// analyzerSelector's SelectedIndexChanged handler, which therefore first runs only once an
        /// editor is set; an existing selection is kept.
        /// </summary>
        internal void SetEditor( SeriesDocument editor )
        {
            if(editor == null)
            {
                throw new ArgumentNullException("editor");
            }
            this.editor = editor;

            if(analyzerSelector.Items.Count > 0 && analyzerSelector.SelectedIndex < 0)
            {
                analyzerSelector.SelectedIndex = 0;
            }

        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }

                // The input list's image list is disposed here alongside the designer container.
                if(inputsView.SmallImageList != null)
                    inputsView.SmallImageList.Dispose();
            }
			base.Dispose(disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            this.promptLabel = new System.Windows.Forms.Label();
            this.resultsView = new System.Windows.Forms.ListView();
            this.analyzerProperties = new System.Windows.Forms.PropertyGrid();
            this.inputsView = new ReorderableListView();
            this.parameterColumn = new System.Windows.Forms.ColumnHeader();
            this.typeColumn = new System.Windows.Forms.ColumnHeader();
            this.dataColumn = new System.Windows.Forms.ColumnHeader();
            this.dataSelector = new System.Windows.Forms.ComboBox();
            this.analyzerSelector = new System.Windows.Forms.ComboBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.propertiesPage = new System.Windows.Forms.TabPage();
            this.analysisPage = new System.Windows.Forms.TabPage();
            this.resultsPage = new System.Windows.Forms.TabPage();
            this.reportPage = new System.Windows.Forms.TabPage();
            this.closeButton = new System.Windows.Forms.Button();
            this.analyzeButton = new System.Windows.Forms.Button();
            this.clearReportButton = new System.Windows.Forms.Button();
            this.exportButton = new System.Windows.Forms.Button();
            this.reportView = new System.Windows.Forms.ListView();
            this.timeColumn = new System.Windows.Forms.ColumnHeader();
            this.phaseColumn = new System.Windows.Forms.ColumnHeader();
            this.eventColumn = new System.Windows.Forms.ColumnHeader();
            this.textReportButton = new System.Windows.Forms.Button();
            this.tabControl.SuspendLayout();
            this.propertiesPage.SuspendLayout();
            this.analysisPage.SuspendLayout();
            this.reportPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // promptLabel
            // 
            this.promptLabel.Dock = System.Windows.Forms.DockStyle.Top;
            this.promptLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.promptLabel.Text = null;
            // 
            // analyzerProperties
            // 
            this.analyzerProperties.Dock = System.Windows.Forms.DockStyle.Fill;
            this.analyzerProperties.HelpVisible = false;
            this.analyzerProperties.PropertySort = System.Windows.Forms.PropertySort.Alphabetical;
            this.analyzerProperties.TabIndex = 0;
            this.analyzerProperties.ToolbarVisible = false;
            // 
            // resultsView
            // 
            this.resultsView.CheckBoxes = true;
            this.resultsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.resultsView.LabelEdit = true;
            this.resultsView.View = System.Windows.Forms.View.List;
            this.resultsView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.resultsView_KeyDown);
            // 
            // inputsView
            // 
            this.inputsView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.parameterColumn,
            this.typeColumn,
            this.dataColumn});
            this.inputsView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.inputsView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.inputsView.TabIndex = 0;
            this.inputsView.SelectedIndexChanged += new System.EventHandler(this.inputsView_SelectedIndexChanged);
            // 
            // parameterColumn
            // 
            this.parameterColumn.Text = "Parameter";
            this.parameterColumn.Width = 87;
            // 
            // typeColumn
            // 
            this.typeColumn.Text = "Type";
            this.typeColumn.Width = 72;
            // 
            // dataColumn
            // 
            this.dataColumn.Text = "Data";
            this.dataColumn.Width = 260;
            // 
            // dataSelector
            // 
            this.dataSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.dataSelector.Location = new System.Drawing.Point(160, 40);
            this.dataSelector.Size = new System.Drawing.Size(264, 21);
            this.dataSelector.TabIndex = 1;
            this.dataSelector.Visible = false;
            this.dataSelector.SelectedIndexChanged += new System.EventHandler(this.dataSelector_SelectedIndexChanged);
            // 
            // analyzerSelector
            // 
            this.analyzerSelector.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.analyzerSelector.DisplayMember = "Name";
            this.analyzerSelector.Dock = System.Windows.Forms.DockStyle.Top;
            this.analyzerSelector.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.analyzerSelector.MaxDropDownItems = 32;
            this.analyzerSelector.SelectedIndexChanged += new System.EventHandler(this.analyzerSelector_SelectedIndexChanged);
            // 
            // tabControl
            // 
            this.tabControl.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.propertiesPage,
            this.analysisPage,
            this.resultsPage,
            this.reportPage});
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.SelectedIndex = 0;
            this.tabControl.TabIndex = 2;
            // 
            // propertiesPage
            // 
            this.propertiesPage.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.analyzerProperties});
            this.propertiesPage.TabIndex = 0;
            this.propertiesPage.Text = "Data Analyzer Properties";
            // 
            // analysisPage
            // 
            this.analysisPage.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.dataSelector,
            this.inputsView,
            this.analyzeButton});
            this.analysisPage.TabIndex = 1;
            this.analysisPage.Text = "Data Analysis";
            this.analysisPage.Layout += new System.Windows.Forms.LayoutEventHandler(this.analysisPage_Layout);
            // 
            // resultsPage
            // 
            this.resultsPage.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.exportButton,
            this.resultsView});
            this.resultsPage.Text = "Results";
            this.resultsPage.Layout += new System.Windows.Forms.LayoutEventHandler(this.resultsPage_Layout);
            // 
            // reportPage
            // 
            this.reportPage.Controls.AddRange(new System.Windows.Forms.Control[] {
            this.reportView,
            this.textReportButton,
            this.clearReportButton});
            this.reportPage.Text = "Report";
            this.reportPage.Layout += new System.Windows.Forms.LayoutEventHandler(this.reportPage_Layout);
            // 
            // closeButton
            // 
            this.closeButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.closeButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.closeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.closeButton.Location = new System.Drawing.Point(480, 328);
            this.closeButton.Size = new System.Drawing.Size(88, 24);
            this.closeButton.TabIndex = 7;
            this.closeButton.Text = "Close";
            this.closeButton.Click += new System.EventHandler(this.closeButton_Click);
            // 
            // analyzeButton
            // 
            this.analyzeButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.analyzeButton.Text = "&Analyze";
            this.analyzeButton.Click += new System.EventHandler(this.analyzeButton_Click);
            // 
            // clearReportButton
            // 
            this.clearReportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.clearReportButton.TabIndex = 6;
            this.clearReportButton.Text = "C&lear Report";
            this.clearReportButton.Click += new System.EventHandler(this.clearReportButton_Click);
            // 
            // exportButton
            // 
            this.exportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.exportButton.Text = "E&xport Results";
            this.exportButton.Click += new System.EventHandler(this.exportButton_Click);
            // 
            // reportView
            // 
            this.reportView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.timeColumn,
            this.phaseColumn,
            this.eventColumn});
            this.reportView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.reportView.FullRowSelect = true;
            this.reportView.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.reportView.TabIndex = 0;
            this.reportView.View = System.Windows.Forms.View.Details;
            this.reportView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.reportView_ColumnClick);
            // 
            // timeColumn
            // 
            this.timeColumn.Text = "Time";
            this.timeColumn.Width = 73;
            // 
            // phaseColumn
            // 
            this.phaseColumn.Text = "Phase";
            this.phaseColumn.Width = 46;
            // 
            // eventColumn
            // 
            this.eventColumn.Text = "Event";
            this.eventColumn.Width = 301;
            // 
            // textReportButton
            // 
            this.textReportButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.textReportButton.Text = "&Text Report";
            this.textReportButton.Click += new System.EventHandler(this.textReportButton_Click);
            // 
            // DataAnalysisForm
            // 
            this.CancelButton = this.closeButton;
            this.Controls.Add(this.closeButton);
            this.Controls.Add(this.tabControl);
            this.Controls.Add(this.promptLabel);
            this.Controls.Add(this.analyzerSelector);
            this.MinimizeBox = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Show;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Data Analysis and Generation";
            this.tabControl.ResumeLayout(false);
            this.propertiesPage.ResumeLayout(false);
            this.analysisPage.ResumeLayout(false);
            this.reportPage.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// F2 starts renaming the first selected result, which LabelEdit permits. The edited text
        /// becomes the exported series name.
        /// </summary>
        private void resultsView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if(e.KeyCode == Keys.F2 && resultsView.SelectedItems.Count > 0)
            {
                resultsView.SelectedItems[0].BeginEdit();
            }
        }

        /// <summary>
        /// Buttons get a height of 7/4 of the font height and a width of the caption length times
        /// the point size. For example, a 13 px, 9 pt font gives h = 91/4 = 22 and "&amp;Text
        /// Report" (12 chars) a width of 108. They sit in the bottom strip that InitializeResources
        /// reserves with the same h.
        /// </summary>
        private void reportPage_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            int h = this.Font.Height * 7/4;
            textReportButton.SetBounds(0, reportPage.Height-h, (int)(textReportButton.Text.Length * this.Font.SizeInPoints), h);
            clearReportButton.SetBounds(textReportButton.Right, reportPage.Height-h, (int)(clearReportButton.Text.Length * this.Font.SizeInPoints), h);
        }

        private void resultsPage_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            int h = this.Font.Height * 7/4;
            exportButton.SetBounds(0, resultsPage.Height-h, (int)(exportButton.Text.Length * this.Font.SizeInPoints), h);
        }

        private void analysisPage_Layout(object sender, System.Windows.Forms.LayoutEventArgs e)
        {
            int h = this.Font.Height * 7/4;
            analyzeButton.SetBounds(0, analysisPage.Height-h, (int)(analyzeButton.Text.Length * this.Font.SizeInPoints), h);
        }

        /// <summary>
        /// Acting only while dataSelector has focus keeps programmatic changes, such as Items.Clear
        /// or the binder's SetValues, from overwriting the row. A selection of -1 clears Tag to
        /// null, which Analyze treats as unassigned.
        /// </summary>
        private void dataSelector_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            ListViewItem item = inputsView.FocusedItem;

            if(item != null && dataSelector.Focused)
            {
                if(dataSelector.SelectedIndex != -1)
                {
                    item.Tag = dataSelector.SelectedItem;
                    item.SubItems[dataColumn.Index].Text = dataSelector.Text;
                }
                else
                {
                    item.Tag = null;
                    item.SubItems[dataColumn.Index].Text = "No data";
                }
            }
        }

        /// <summary>
        /// The choices are rebuilt for a single selected row. Only series whose DataHolder has
        /// exactly the parameter's runtime type are listed, so a double[] parameter does not offer
        /// an int[] series. The binder then shows the row's current Tag.
        /// </summary>
        private void inputsView_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if(inputsView.SelectedItems.Count==1)
            {
                ListViewItem item = inputsView.SelectedItems[0];

                dataSelector.Items.Clear();
                dataSelector.DisplayMember = "Name";

                foreach(DataSeries d in editor.DataPool)
                {
                    if(d.DataHolder.GetType() == analyzerParameters[item.Index].ParameterType)
                    {
                        dataSelector.Items.Add(d);
                    }
                }
                dataSelectorBinder.SetValues( new object[] { null, null, item.Tag } );
            }
        }

        private void clearReportButton_Click(object sender, System.EventArgs e)
        {
            reportView.Items.Clear();
        }

        /// <summary>
        /// Nothing runs unless every row has a Tag; otherwise the user is sent back to the analysis
        /// page. The button stays disabled until AnalysisFinished or a failed run re-enables it.
        /// </summary>
        private void analyzeButton_Click(object sender, System.EventArgs e)
        {
            bool finish=true;
            foreach(ListViewItem item in inputsView.Items)
                if(item.Tag==null)
                    finish=false;

            if(!finish)
            {
                AppHost.ShowWarning("Some input data for the analyzer have not been assigned.");
                tabControl.SelectedTab = analysisPage;
                return;
            }

            if(analysisThread!=null)
            {
                analysisThread.Abort();
                analysisThread = null;
            }

            analyzeButton.Enabled = false;
            RunAnalysis();
        }

        /// <summary>
        /// Each checked result becomes a series named by its item text, which may have been edited,
        /// with its output array as data. With nothing checked, an empty array is passed. The list
        /// is cleared and the form closed unless name conflict resolution is cancelled.
        /// </summary>
        private void exportButton_Click(object sender, System.EventArgs e)
        {
            NumericalSeries[] results=new NumericalSeries[resultsView.CheckedItems.Count];
            int i=0;
            foreach(ListViewItem item in resultsView.CheckedItems)
                results[i++] = new NumericalSeries(item.Text,item.Tag as Array);

            if(editor.ResolveNameConflicts(results)!=DialogResult.Cancel)
            {
                resultsView.Items.Clear();
                this.Close();
            }
        }

        /// <summary>
        /// With exactly two inputs, the second row's Data text (the chosen series name) is passed
        /// to GetOutputNames. A null name list becomes an array of nulls. k advances for every
        /// output, null ones included, so names stay aligned with outputs. With numbering and
        /// analysisCount 2, "Peak" becomes "Peak#2", and unnamed output 1 becomes
        /// "AnalyzerOutput1#2".
        /// </summary>
        private void ShowResults()
        {
            Array[] results;

            results = analyzer.GetOutput();
            if(results!=null)
            {
                string[] names=null;
                if(inputsView.Items.Count == 2)
                    names = analyzer.GetOutputNames(inputsView.Items[1].SubItems[2].Text);
                else names = analyzer.GetOutputNames();
                if(names==null)     // make up names since user didn't specify them
                    names=new string[results.Length];
                int k=0;
                ListViewItem item;

                resultsView.BeginUpdate();
                foreach(Array outp in results)
                {
                    if(outp!=null)
                    {
                        string name=names[k];
                        if(analyzer.AppendNumberToOutputs)
                        {
                            if(name!=null)
                            {
                                name = string.Format("{0}#{1}",name,analysisCount);
                            }
                            else    // no name
                            {
                                name = string.Format("AnalyzerOutput{0}#{1}",k,analysisCount);
                            }
                        }
                        else    // user should manually assign results if not assigned a name here
                        {
                            if(name==null)
                            {
                                name = string.Format("AnalyzerOutput{0}",k);
                            }
                        }

                        item = new ListViewItem(name);
                        item.Checked = true;
                        item.Tag = outp;
                        resultsView.Items.Add(item);
                    }
                    k++;
                }
                resultsView.EndUpdate();
            }

        }

        private void closeButton_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Column 0 (Time) is sorted with IntegerItemComparer; the Phase and Event columns are
        /// sorted with ColumnSortComparer.
        /// </summary>
        private void reportView_ColumnClick(object sender, System.Windows.Forms.ColumnClickEventArgs e)
        {
            if(e.Column>0)
                reportView.ListViewItemSorter = new ColumnSortComparer( e.Column );
            else
                reportView.ListViewItemSorter = new IntegerItemComparer( e.Column );
            reportView.Sort();
        }

        /// <summary>
        /// Writes the current time and analyzer name as a header, then one tab-separated line per
        /// report row in the list's current order, into a new text document.
        /// </summary>
        private void textReportButton_Click(object sender, System.EventArgs e)
        {
            StringBuilder sb=new StringBuilder();

            sb.AppendFormat("{0}, {1}\n\n",DateTime.Now,analyzerSelector.Text);
            sb.AppendFormat("Time\tPhase\tMessage\n");
            foreach(ListViewItem item in reportView.Items)
            {
                sb.AppendFormat("{0}\t{1}\t{2}\n",
                    item.SubItems[0].Text, // time
                    item.SubItems[1].Text, // phase
                    item.SubItems[2].Text);// message
            }
            TextDocument doc=new TextDocument();
            doc.OpenFile("Analysis Report");
            doc.TextControl.Text=sb.ToString();

            doc.Show();
        }
        #region Layout
        /// <summary>
        /// The bottom padding is recomputed here as well as in the constructor.
        /// </summary>
        protected override void OnSystemColorsChanged(EventArgs e)
        {
            base.OnSystemColorsChanged( e );
            InitializeResources();
        }

        /// <summary>
        /// Reserves a strip of height h at the bottom of the three pages, so their docked views do
        /// not cover the buttons placed there by the Layout handlers. The formula must match the
        /// one in those handlers.
        /// </summary>
        private void InitializeResources()
        {
            int h = this.Font.Height*7/4;
            analysisPage.DockPadding.Bottom = h;
            reportPage.DockPadding.Bottom = h;
            resultsPage.DockPadding.Bottom = h;
        }

        /// <summary>
        /// The prompt label is sized to two font lines before the base dialog lays out around a
        /// 520×320 size.
        /// </summary>
        protected override void OnApplyLayout()
        {
            promptLabel.Height = this.Font.Height*2;
            this.ComputeLayout( new Size(520, 320) );
        }
		#endregion

        /// <summary>
        /// Row i's Tag is cast to NumericalSeries and its DataHolder is passed as argument i, so
        /// the rows must follow parameter order. Exceptions thrown inside the analyzer arrive
        /// wrapped in TargetInvocationException; their inner message is shown and the button is
        /// re-enabled. On success, AnalysisFinished is run through Invoke on the form's thread.
        /// </summary>
        private void RunAnalysis()
        {
            // first get values of parameters
            try
            {
                int paramCount = analyzerMethod.GetParameters().Length;
                if(paramCount == 0)
                {
                    analyzerMethod.Invoke(analyzer, null);
                }
                else
                {
                    object[] objs = new object[paramCount];
                    for(int i=0;i<paramCount;i++)
                    {
                        NumericalSeries series = inputsView.Items[i].Tag as NumericalSeries;
                        objs[i] = series.DataHolder;
                    }
                    analyzerMethod.Invoke(analyzer, objs);
                }
            }
            catch(TargetInvocationException e)
            {
                // A failed run reports the analyzer's message and shows no results.
                resultsView.Items.Clear();
                analyzeButton.Enabled = true;
                AppHost.ShowError(e.InnerException.Message);
                return;
            }
            Invoke(new MethodInvoker(AnalysisFinished));
        }

        /// <summary>
        /// Events accumulate in the report across runs until cleared. analysisCount is incremented
        /// only after ShowResults, so the first run's outputs are numbered #0.
        /// </summary>
        private void AnalysisFinished()
        {
            analyzeButton.Enabled = true;

            reportView.BeginUpdate();
            foreach(AnalysisEvent e in analyzer.Events)
            {
                string[] subItems=new string[3] {e.Time.ToString(),e.Phase,e.Message};
                ListViewItem item = new ListViewItem(subItems);
                reportView.Items.Add(item);
            }
            reportView.EndUpdate();

            ShowResults();

            this.Cursor = Cursors.Default;
            AppHost.ShowInfo("Analysis complete.");

            tabControl.SelectedTab = resultsPage;
            analysisCount++;
        }
	}
}
