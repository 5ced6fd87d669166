/*
 * Shows a pool of data series as a list, one row per series, with a data grid below it that holds
 * the row values of the selected series. Pool events are wired to handlers that keep list rows,
 * reference icons and the order column in step with the pool. Selection flows from the list, or
 * from the shared Selection, into selectedSeries, and a 200 ms timer then rebuilds the grid from
 * it. Batch changes are bracketed by SetUpdating(true) and SetUpdating(false): list painting is
 * suspended, and renumbering and DefineContext run once at the end. Copy, move, extract and create
 * all add to a pool through ResolveNameConflicts, which asks the user when names clash.
 */
using Dialogs;
using DocumentEditing;
using MenuReaders.Lab.Forms;
using DorvaTix.Lab.Plots;
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using WeifenLuo.WinFormsUI.Docking;
using Workbench.Lab;
namespace App.Lab.PowerSystems
{
    public partial class SeriesDocument : DocumentForm, IDataView
    {
        /// <summary>
        /// Handlers are kept in the sorted field. SortByColumn and OnListColumnClick raise it,
        /// passing this document as sender for sorts requested in code and the list itself for
        /// sorts from a header click.
        /// </summary>
        public event EventHandler Sorted
        {
            add
            {
                sorted = Delegate.Combine(sorted, value) as EventHandler;
            }

            remove
            {
                sorted = Delegate.Remove(sorted, value) as EventHandler;
            }
        }

        /// <summary>
        /// showColumns starts true and showRows keeps its default of false, so the grid first shows
        /// columns without row numbering.
        /// </summary>
        public SeriesDocument() : base()
        {
            showColumns = true;
            base.InitCommandSets("DataPool,Split");
            base.NewDocumentName = PwrsStrings.GetString("Dpf.DocTypeName");
        }

        /// <summary>
        /// Builds the whole view here rather than in the constructor, so seriesList, dataGrid,
        /// refreshTimer and dataPool exist only after this has run. The controls are added grid
        /// first, splitter next and list last, so that docking places the list at the very top with
        /// the splitter under it and the grid filling the rest. Columns are added in a different
        /// order from their fields, so the order column sits at index 4. The rest of the code
        /// therefore always looks up positions through Column.Index.
        /// </summary>
        protected override void OnCreateControls(DockContent dockSite)
        {
            base.OnCreateControls(dockSite);
            components = new Container();
            seriesColumn = new ColumnHeader();
            referenceColumn = new ColumnHeader();
            orderColumn = new ColumnHeader();
            typeColumn = new ColumnHeader();
            lengthColumn = new ColumnHeader();
            descriptionColumn = new ColumnHeader();
            seriesList = new ReorderableListView(false);
            imageList = new ImageList(components);
            dataGrid = new DataGrid();
            splitter = new Splitter();
            // Created through components so that Dispose releases it together with imageList.
            refreshTimer = new Timer(components);
            splitter.Dock = DockStyle.Top;
            splitter.Height = 4;
            seriesColumn.Text = PwrsStrings.GetString("Dpf.SeriesColumn");
            seriesColumn.Width = 200;
            referenceColumn.Text = PwrsStrings.GetString("Dpf.RefLabel");
            referenceColumn.Width = 133;
            orderColumn.Text = PwrsStrings.GetString("Dpf.OrderColumn");
            typeColumn.Text = PwrsStrings.GetString("Dpf.TypeColumn");
            lengthColumn.Text = PwrsStrings.GetString("Dpf.LengthColumn");
            descriptionColumn.Text = PwrsStrings.GetString("Dpf.DescColumn");
            descriptionColumn.Width = 200;
            // Final column order is series, reference, type, length, order, description.
            // IntegerItemComparer and the SubItems lookups depend on the Index values this
            // produces.
            seriesList.Columns.AddRange(new ColumnHeader[] {
                seriesColumn,
                referenceColumn,
                typeColumn,
                lengthColumn,
                orderColumn,
                descriptionColumn});
            seriesList.Dock = DockStyle.Top;
            seriesList.HeaderStyle = ColumnHeaderStyle.Clickable;
            seriesList.HideSelection = false;
            // In-place editing of the first column is how series get renamed; see
            // OnListAfterLabelEdit.
            seriesList.LabelEdit = true;
            seriesList.Height = 174;
            seriesList.SmallImageList = imageList;
            seriesList.TabIndex = 3;
            seriesList.View = View.Details;
            seriesList.Enter += new EventHandler(this.OnListEnter);
            seriesList.SelectedIndexChanged += new EventHandler(this.OnListSelectedIndexChanged);
            seriesList.KeyDown += new KeyEventHandler(this.OnListKeyDown);
            seriesList.AfterLabelEdit += new LabelEditEventHandler(this.OnListAfterLabelEdit);
            seriesList.ColumnClick += new ColumnClickEventHandler(this.OnListColumnClick);
            imageList.ColorDepth = ColorDepth.Depth24Bit;
            imageList.ImageSize = new Size(16, 16);
            // Magenta pixels in ref.bmp are drawn as transparent.
            imageList.TransparentColor = Color.Magenta;
            dataGrid.CaptionVisible = false;
            dataGrid.Dock = DockStyle.Fill;
            dataGrid.TabIndex = 5;
            // With nothing to show the grid is bound to an empty list: Mono's grid fails on entering
            // or leaving with none.
            dataGrid.SetDataBinding(new object[0], null);
            dataGrid.Enter += new EventHandler(this.OnGridEnter);
            refreshTimer.Enabled = false;
            // ScheduleRefresh restarts this timer on every selection change, so a burst of changes
            // leads to one RefreshGrid, 200 ms after the last change.
            refreshTimer.Interval = 200;
            refreshTimer.Tick += new EventHandler(this.OnRefreshTimerTick);
            dockSite.ClientSize = new Size(400, 360);
            dockSite.Controls.Add(this.dataGrid);
            dockSite.Controls.Add(this.splitter);
            dockSite.Controls.Add(this.seriesList);
            // Each handler below updates the list in response to pool events. The handlers for
            // removal and reference changes skip context work while updating is set, leaving it to
            // SetUpdating(false).
            dataPool = new SeriesCollection();
            dataPool.SeriesCleared += this.OnPoolCleared;
            dataPool.SeriesInserted += this.OnSeriesAdded;
            dataPool.SeriesNameChanged += this.OnSeriesRenamed;
            dataPool.SeriesRemoved += this.OnSeriesRemoved;
            dataPool.SelectedChanged += this.OnDefaultReferenceChanged;
            dataPool.SeriesModified += this.OnSeriesChanged;
            // Any change reported by the pool marks the document as modified; see OnPoolChanged.
            dataPool.AddChangedHandler(this.OnPoolChanged);
            // This bitmap becomes image index 0, the icon OnDefaultReferenceChanged puts on the
            // row of the pool's default reference.
            Bitmap bitmap = new Bitmap(typeof(SeriesDocument), "ref.bmp");
            imageList.Images.Add(bitmap);
        }

        protected override void OnDockStateChanged(EventArgs e)
        {
            base.OnDockStateChanged(e);
            // The list's theme is applied again each time the docking state changes.
            NativeMethods.SetExplorerTheme(seriesList);
        }

        private void OnRefreshTimerTick(object sender, EventArgs e)
        {
            // Stopping first makes the timer fire once per ScheduleRefresh rather than every 200
            // ms.
            refreshTimer.Stop();
            RefreshGrid();
        }

        private void OnPoolChanged(object sender, EventArgs e)
        {
            base.Modified = true;
        }

        /// <summary>
        /// Renaming a series changes two kinds of cell. The series' own row gets the new
        /// first-column text, and the reference column changes on every row whose series uses the
        /// renamed one as its reference. Painting is suspended during the loop, and the grid is
        /// rebuilt so its headers show the new name.
        /// </summary>
        private void OnSeriesRenamed(object sender, SeriesEventArgs e)
        {
            SetUpdating(true);
            string name = e.Value.Name;
            foreach (ListViewItem listViewItem in seriesList.Items)
            {
                DataSeries dataSeries = listViewItem.Tag as DataSeries;
                if (e.Value == dataSeries)
                {
                    listViewItem.Text = name;
                }
                else if (e.Value == dataSeries.Reference)
                {
                    listViewItem.SubItems[referenceColumn.Index].Text = name;
                }
            }
            RefreshGrid();
            SetUpdating(false);
            // renamedItem is set only by OnListAfterLabelEdit. Reselecting it here keeps the
            // user's edited row selected and focused after the rebuild, and pushes its series into
            // the shared selection. Clearing the field stops a later rename, such as one from a
            // file load, from reselecting it.
            if (renamedItem != null)
            {
                seriesList.SelectedItems.Clear();
                renamedItem.Selected = true;
                renamedItem.Focused = true;
                SetSelection(renamedItem.Tag);
                renamedItem = null;
            }
            base.Modified = true;
        }

        /// <summary>
        /// The row whose series is e.Value loses the icon, and the row for dataPool.Selected gets
        /// icon 0 from imageList. When both are the same series, the first branch wins and the icon
        /// is cleared.
        /// </summary>
        private void OnDefaultReferenceChanged(object sender, SeriesEventArgs e)
        {
            foreach (ListViewItem listViewItem in seriesList.Items)
            {
                DataSeries dataSeries = listViewItem.Tag as DataSeries;
                if (e.Value == dataSeries)
                {
                    listViewItem.ImageIndex = -1;
                }
                else if (dataSeries == this.dataPool.Selected)
                {
                    listViewItem.ImageIndex = 0;
                }
            }
            // During a batch, DefineContext is left to SetUpdating(false), so it runs once and not
            // once per event.
            if (!updating)
            {
                DefineContext(dataPool);
            }
            base.Modified = true;
        }

        /// <summary>
        /// Finds the row of the removed series and, in the same pass, clears Reference on every
        /// series that pointed at it, so no series keeps a reference outside the pool.
        /// TransferSelection depends on this clearing and restores the references it wants to keep
        /// afterwards.
        /// </summary>
        private void OnSeriesRemoved(object sender, SeriesEventArgs e)
        {
            ListViewItem removedItem = null;
            foreach (ListViewItem item in seriesList.Items)
            {
                DataSeries dataSeries = item.Tag as DataSeries;
                if (dataSeries == e.Value)
                {
                    removedItem = item;
                }
                else if (dataSeries != null && dataSeries.Reference == e.Value)
                {
                    dataSeries.Reference = null;
                }
            }
            // The row is removed after the loop, because removing it inside the foreach would
            // change the collection being enumerated.
            if (removedItem != null)
            {
                seriesList.Items.Remove(removedItem);
            }
            // Renumbering and context definition are skipped in a batch, since SetUpdating(false)
            // does both.
            if (!updating)
            {
                UpdateOrderColumn();
                DefineContext(dataPool);
            }
            base.Modified = true;
        }

        private void OnPoolCleared(object sender, EventArgs e)
        {
            seriesList.Items.Clear();
            base.Modified = true;
        }

        /// <summary>
        /// Writes each row's position in the pool, not in the list, into the order column. Example:
        /// pool [t, a, b] gives 0, 1 and 2 on their rows whatever the current sort, and sorting on
        /// this column then restores pool order.
        /// </summary>
        private void UpdateOrderColumn()
        {
            foreach (ListViewItem listViewItem in seriesList.Items)
            {
                int order = dataPool.IndexOf(listViewItem.Tag as DataSeries);
                listViewItem.SubItems[orderColumn.Index].Text = order.ToString();
            }
        }

        /// <summary>
        /// The dialog is created once and reused. The list keeps redrawing while it is modal, as
        /// Mono's list paints the rows the dialog exports even while updating is suspended.
        /// </summary>
        public void ShowAnalysis()
        {
            if (analysisForm == null)
            {
                analysisForm = new DataAnalysisForm();
                // The title takes ShortFileName only when the form is first created, and is not
                // updated afterwards.
                analysisForm.Text = "Data Analysis - " + base.ShortFileName;
            }
            // ShowDialog is only called on a form that is not already visible, because WinForms
            // rejects ShowDialog on a visible form.
            if (!analysisForm.Visible)
            {
                analysisForm.SetEditor(this);
                analysisForm.ShowDialog();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components owns imageList and refreshTimer, so both are released here on explicit
            // disposal.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Stored in showRowsChanged and raised from the ShowRows setter after the grid has been
        /// rebuilt.
        /// </summary>
        public event EventHandler ShowRowsChanged
        {
            add
            {
                showRowsChanged = Delegate.Combine(this.showRowsChanged, value) as EventHandler;
            }
            remove
            {
                showRowsChanged = Delegate.Remove(this.showRowsChanged, value) as EventHandler;
            }
        }
        /// <summary>
        /// Setting the current value again does nothing. A real change rebuilds the grid at once,
        /// without the timer delay, and then notifies listeners.
        /// </summary>
        public bool ShowRows
        {
            get
            {
                return this.showRows;
            }
            set
            {
                if (value != this.showRows)
                {
                    this.showRows = value;
                    RefreshGrid();
                    if (this.showRowsChanged != null)
                    {
                        this.showRowsChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Stored in showColumnsChanged and raised from the ShowColumns setter after the grid has
        /// been rebuilt.
        /// </summary>
        public event EventHandler ShowColumnsChanged
        {
            add
            {
                showColumnsChanged = Delegate.Combine(this.showColumnsChanged, value) as EventHandler;
            }

            remove
            {
                showColumnsChanged = Delegate.Remove(this.showColumnsChanged, value) as EventHandler;
            }
        }
        /// <summary>
        /// Starts true from the constructor. Like ShowRows, it only rebuilds and notifies on an
        /// actual change.
        /// </summary>
        public bool ShowColumns
        {
            get
            {
                return showColumns;
            }
            set
            {
                if (value != showColumns)
                {
                    showColumns = value;
                    RefreshGrid();
                    if (showColumnsChanged != null)
                    {
                        showColumnsChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Null until OnCreateControls has created the pool.
        /// </summary>
        public SeriesCollection DataPool
        {
            get
            {
                return this.dataPool;
            }
        }

        /// <summary>
        /// The document's context menu is the list's menu. The getter returns null while the list
        /// does not exist yet. The setter assumes the list has been created.
        /// </summary>
        protected override ContextMenu ContextMenu
        {
            get
            {
                if (this.seriesList != null)
                {
                    return this.seriesList.ContextMenu;
                }
                return null;
            }
            set
            {
                this.seriesList.ContextMenu = value;
            }
        }
        /// <summary>
        /// Only two extensions are read, compared after lowering with the invariant culture, so
        /// ".DPF" matches ".dpf". A missing file, or any other extension, leaves the pool
        /// unchanged.
        /// </summary>
        protected override void ReadFile()
        {
            if (File.Exists(base.FileName))
            {
                string extension = Path.GetExtension(base.FileName).ToLower(CultureInfo.InvariantCulture);
                if (extension == ".dpf")
                {
                    DpfFile.Read(this.FileName, this);
                    return;
                }
                if (extension != ".cfg")
                {
                    return;
                }
                // A .cfg file becomes one time series followed by one series per analog channel
                // and one per digital channel, all referencing the time series.
                CfgFile config = new CfgFile(FileName);
                ProfileLoader loader = new ProfileLoader(config);
                NumericalSeries timeSeries = new NumericalSeries(PwrsStrings.GetString("Dpf.CfgTimeLabel"), loader.Time);
                timeSeries.Unit = "µs";
                // The time series is added before the batch starts, so its insertion is handled as
                // a single event, and it is made the default reference.
                dataPool.Add(timeSeries);
                dataPool.Selected = timeSeries;
                SetUpdating(true);
                int analogCount = config.GetAnalogCount();
                for (int i = 0; i < analogCount; i++)
                {
                    AnalogChannelInfo channel = config.GetAnalogChannels()[i];
                    NumericalSeries analogSeries = new NumericalSeries(channel.GetName(), loader.GetValues(i));
                    analogSeries.Reference = timeSeries;
                    analogSeries.Unit = channel.GetUnit();
                    // When the pool rejects a duplicate name with ArgumentException, the channel
                    // index is appended and the add is retried. Example: a second channel named
                    // "Ua" at index 3 becomes "Ua_A3". A failure on the retry is not caught here
                    // and leaves the method.
                    try
                    {
                        dataPool.Add(analogSeries);
                    }
                    catch (ArgumentException)
                    {
                        analogSeries.Name = analogSeries.Name + "_A" + i.ToString();
                        dataPool.Add(analogSeries);
                    }
                }
                int digitalCount = config.GetDigitalCount();
                for (int j = 0; j < digitalCount; j++)
                {
                    CsvEntry digitalChannel = config.GetDigitalChannels()[j];
                    BitSeries bitSeries = new BitSeries(digitalChannel.Label, loader.GetFlags(j));
                    bitSeries.Reference = timeSeries;
                    // Digital channels use the same retry, with "_B" and the digital index, so
                    // analog and digital suffixes cannot collide with each other.
                    try
                    {
                        dataPool.Add(bitSeries);
                    }
                    catch (ArgumentException)
                    {
                        bitSeries.Name = bitSeries.Name + "_B" + j.ToString();
                        dataPool.Add(bitSeries);
                    }
                }
                // Ends the batch, which renumbers the order column and defines the context once
                // for all channels.
                SetUpdating(false);
            }
        }

        protected override void OnSaved(EventArgs e)
        {
            base.OnSaved(e);
            // Access is re-evaluated after every save, since the file name may have changed.
            UpdateAccess();
        }

        protected override void OnOpened(EventArgs e)
        {
            base.OnOpened(e);
            UpdateAccess();
        }

        /// <summary>
        /// A document whose file has the .cfg extension gets the SaveAsOnly flag. The flag is only
        /// ever added here, never removed, so it stays set after a later save under another
        /// extension.
        /// </summary>
        private void UpdateAccess()
        {
            string extension = Path.GetExtension(base.FileName).ToLower(CultureInfo.InvariantCulture);
            if (extension == ".cfg")
            {
                Access |= DocumentAccess.SaveAsOnly;
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            // The grid is detached from its row collection before the base closing logic runs.
            dataGrid.SetDataBinding(new object[0], null);
            base.OnClosing(e);
        }

        /// <summary>
        /// When the selection changes from somewhere other than the list, the list is made to
        /// mirror it. Selection may be a single DataSeries or an array of them. Anything else
        /// leaves selectedSeries null, which clears the list selection and empties the grid. When
        /// the list has focus, OnListSelectedIndexChanged has already set selectedSeries and the
        /// list is left alone.
        /// </summary>
        protected override void OnSelectionChanged(EventArgs e)
        {
            if (!seriesList.Focused)
            {
                DataSeries singleSeries = Selection as DataSeries;
                selectedSeries = (Selection as DataSeries[]);
                if (selectedSeries == null && singleSeries != null)
                {
                    selectedSeries = new DataSeries[] { singleSeries };
                }
                // Selecting rows here raises SelectedIndexChanged. That handler ignores the event
                // because the list is not focused, which prevents a feedback loop. BeginUpdate
                // keeps the row toggling from repainting one row at a time.
                seriesList.BeginUpdate();
                seriesList.SelectedItems.Clear();
                if (selectedSeries != null)
                {
                    foreach (object item in seriesList.Items)
                    {
                        ListViewItem listViewItem = (ListViewItem)item;
                        DataSeries itemSeries = listViewItem.Tag as DataSeries;
                        if (itemSeries != null && Array.IndexOf(selectedSeries, itemSeries) >= 0)
                        {
                            listViewItem.Selected = true;
                        }
                    }
                    if (seriesList.SelectedItems.Count != 0)
                    {
                        seriesList.SelectedItems[0].Focused = true;
                    }
                }
                seriesList.EndUpdate();
            }
            // The grid is rebuilt through the timer in both branches.
            ScheduleRefresh();
            base.OnSelectionChanged(e);
        }

        /// <summary>
        /// The grid shows rows only when the selected series share one reference and, once a
        /// reference has been found, match its length. Otherwise it is bound to an empty list. The
        /// first series that has a non-null Reference supplies the candidate. A later series with a
        /// different non-null reference stops the scan as mixed, and any later series whose length
        /// differs from the candidate's marks it mixed too. Example: a and b both referencing t,
        /// with t, a and b each 100 long, show one grid; a referencing t and b referencing u show
        /// nothing.
        /// </summary>
        private void RefreshGrid()
        {
            if (ArrayUtil.IsNullOrEmpty(selectedSeries))
            {
                dataGrid.SetDataBinding(new object[0], null);
                return;
            }
            bool mixed = false;
            NumericalSeries reference = null;
            DataSeries[] selected = selectedSeries;
            foreach (DataSeries dataSeries in selected)
            {
                if (reference == null)
                {
                    reference = dataSeries.Reference;
                    continue;
                }
                if (dataSeries.Reference != null && reference != dataSeries.Reference)
                {
                    mixed = true;
                    break;
                }
                if (reference.Length != dataSeries.Length)
                {
                    mixed = true;
                }
            }
            if (mixed)
            {
                dataGrid.SetDataBinding(new object[0], null);
                return;
            }
            // If no selected series has a reference, the pool's default reference
            // (dataPool.Selected) is used, which may itself be null.
            if (reference == null)
            {
                reference = dataPool.Selected;
            }
            SeriesRowCollection dataSource = new SeriesRowCollection(selectedSeries, reference, showRows, showColumns);
            dataGrid.SetDataBinding(dataSource, null);
        }

        /// <summary>
        /// Stop followed by Start resets the 200 ms countdown. The null check covers calls that
        /// arrive before OnCreateControls has created the timer.
        /// </summary>
        private void ScheduleRefresh()
        {
            if (refreshTimer != null)
            {
                refreshTimer.Stop();
                refreshTimer.Start();
            }
        }

        /// <summary>
        /// Works only with exactly one selected row and an unlocked editor. A numerical series
        /// becomes the pool's default reference, which raises SelectedChanged so that
        /// OnDefaultReferenceChanged moves the icon. Any other series type only sets a status
        /// message.
        /// </summary>
        public void SetDefaultReference()
        {
            if (!EditorLocked && seriesList.SelectedItems.Count == 1)
            {
                NumericalSeries numericalSeries = seriesList.SelectedItems[0].Tag as NumericalSeries;
                if (numericalSeries != null)
                {
                    dataPool.Selected = numericalSeries;
                    return;
                }
                StatusText = "Default reference must be of numerical series.";
            }
        }

        /// <summary>
        /// Returns the given pane unchanged, or creates a new pane and opens it under the name
        /// passed here when none was given.
        /// </summary>
        private static PlotGroupPane EnsurePlotTarget(PlotGroupPane target)
        {
            if (target == null)
            {
                target = new PlotGroupPane();
                target.OpenFile("#X", true);
            }
            return target;
        }

        /// <summary>
        /// Plots whatever selectedSeries currently holds, which may be null if nothing was
        /// selected.
        /// </summary>
        public void PlotSelectedSeries(PlotGroupPane editor, bool isFamily)
        {
            PlotSeries(selectedSeries, editor, isFamily);
        }

        public void PlotSeries(DataSeries[] series, PlotGroupPane editor)
        {
            PlotSeries(series, editor, false);
        }

        /// <summary>
        /// Sortedness is computed only when it has not been determined yet, so repeated plots of
        /// the same series reuse the earlier result. Example: an ascending time series for X and
        /// unsorted samples for Y give DataSortMode.Default | SortedX.
        /// </summary>
        private static DataPlot CreatePlot(NumericalSeries wfmX, NumericalSeries wfmY)
        {
            DataPlot dataPlot = new DataPlot();
            DataSortMode sortMode = DataSortMode.Default;
            if (!wfmX.SortedDetermined)
            {
                wfmX.ComputeStatistics();
            }
            if (wfmX.Sorted)
            {
                sortMode |= DataSortMode.SortedX;
            }
            if (!wfmY.SortedDetermined)
            {
                wfmY.ComputeStatistics();
            }
            if (wfmY.Sorted)
            {
                sortMode |= DataSortMode.SortedY;
            }
            dataPlot.SetData(wfmX.Data, wfmY.Data, sortMode);
            return dataPlot;
        }
        /// <summary>
        /// Acts only while the list has focus, so selectedSeries matches the list selection, and
        /// only when the editor is unlocked. firstIndex is read before removal because each Remove
        /// fires OnSeriesRemoved, which deletes the row. Example: five rows with rows 3 and 4
        /// selected leave three rows; 3 is no longer valid, so row 2, the new last row, is
        /// selected.
        /// </summary>
        public void DeleteSelectedSeries()
        {
            if (!EditorLocked && seriesList.Focused && seriesList.SelectedItems.Count != 0)
            {
                SetUpdating(true);
                int firstIndex = seriesList.SelectedIndices[0];
                DataSeries[] removed = selectedSeries;
                for (int i = 0; i < removed.Length; i++)
                {
                    dataPool.Remove(removed[i]);
                }
                int count = seriesList.Items.Count;
                if (firstIndex < count)
                {
                    seriesList.Items[firstIndex].Selected = true;
                }
                else if (count != 0)
                {
                    seriesList.Items[count - 1].Selected = true;
                }
                SetUpdating(false);
            }
        }

        /// <summary>
        /// Copies the selection into this same document, adding " (1)" to each name to reduce
        /// clashes.
        /// </summary>
        public void DuplicateSelection()
        {
            TransferSelection(this, false, true);
        }
        /// <summary>
        /// Copies or moves the selected series into destination. Nothing happens when destination
        /// is locked or no row is selected. Both documents are put in batch mode so their lists
        /// repaint and renumber once. A move only takes place when this document is unlocked and
        /// destination is another document; otherwise a move request changes nothing.
        /// </summary>
        private void TransferSelection(SeriesDocument destination, bool move, bool autoRename)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            if (destination.EditorLocked || seriesList.SelectedItems.Count == 0)
            {
                return;
            }
            if (move)
            {
                SetUpdating(true);
            }
            destination.SetUpdating(true);
            if (move && !EditorLocked && destination != this)
            {
                DataSeries[] moved = selectedSeries.Clone() as DataSeries[];
                NumericalSeries[] keptReferences = new NumericalSeries[this.selectedSeries.Length];
                NumericalSeries lastReference = null;
                // Records for each series the reference it should keep after the move. Only a
                // reference that is itself in the moved set is kept, because OnSeriesRemoved
                // clears references to series leaving this pool. lastReference caches the last
                // matching reference to avoid repeated searches.
                for (int i = 0; i < moved.Length; i++)
                {
                    NumericalSeries reference = moved[i].Reference;
                    if (reference != null)
                    {
                        if (reference == lastReference)
                        {
                            keptReferences[i] = lastReference;
                        }
                        else
                        {
                            bool inMovedSet = Array.IndexOf(moved, reference) >= 0;
                            if (inMovedSet)
                            {
                                keptReferences[i] = (lastReference = reference);
                            }
                        }
                    }
                }
                // Series are added to the destination before being removed here. Removal fires
                // OnSeriesRemoved, which clears references to each leaving series, so
                // keptReferences is applied afterwards. Example: moving [t, a referencing t, b
                // referencing u] with u staying behind yields t and a-referencing-t in the
                // destination, and b with no reference. Nothing is removed when the destination
                // returns Cancel.
                if (destination.ResolveNameConflicts(moved) != DialogResult.Cancel)
                {
                    for (int j = 0; j < moved.Length; j++)
                    {
                        DataSeries series = moved[j];
                        dataPool.Remove(series);
                        series.Reference = keptReferences[j];
                    }
                }
            }
            else if (!move)
            {
                // Copying clones each series, so the originals stay in this pool unchanged.
                DataSeries[] copies = new DataSeries[this.selectedSeries.Length];
                for (int k = 0; k < copies.Length; k++)
                {
                    DataSeries copy = selectedSeries[k].Clone();
                    if (autoRename)
                    {
                        copy.Name = copy.Name + " (1)";
                    }
                    copies[k] = copy;
                }
                NumericalSeries lastOriginal = null;
                NumericalSeries lastClone = null;
                // References are remapped so copies point at copies. A reference that is itself in
                // the selection is replaced by its clone. Example: copying [t, a referencing t]
                // gives a' referencing t'. A reference outside the selection is set back to the
                // original only when copying within this document, and is not assigned here for
                // another destination.
                for (int l = 0; l < copies.Length; l++)
                {
                    NumericalSeries reference = this.selectedSeries[l].Reference;
                    if (reference != null)
                    {
                        if (reference == lastOriginal)
                        {
                            copies[l].Reference = lastClone;
                        }
                        else
                        {
                            int referenceIndex = Array.IndexOf(this.selectedSeries, reference);
                            if (referenceIndex >= 0)
                            {
                                lastOriginal = reference;
                                // lastOriginal and lastClone cache the last original
                                // reference and its clone, so later series sharing that reference
                                // reuse the clone.
                                lastClone = (copies[l].Reference = (copies[referenceIndex] as NumericalSeries));
                            }
                            else if (destination == this)
                            {
                                copies[l].Reference = reference;
                            }
                        }
                    }
                }
                // The dialog result is not used for a copy. A Cancel simply leaves the copies out
                // of the destination.
                destination.ResolveNameConflicts(copies);
            }
            if (move)
            {
                SetUpdating(false);
            }
            destination.SetUpdating(false);
        }

        /// <summary>
        /// Adds incoming series to this pool, resolving name clashes with series already in it. A
        /// null array returns Cancel, and when there are no clashes every series is added and Yes
        /// is returned. Clashes are only checked against the pool, not between incoming series.
        /// </summary>
        internal DialogResult ResolveNameConflicts(DataSeries[] series)
        {
            if (series == null)
            {
                return DialogResult.Cancel;
            }
            ArrayList conflictList = new ArrayList();
            DataSeries[] oldSeries = new DataSeries[series.Length];
            for (int i = 0; i < series.Length; i++)
            {
                // oldSeries keeps the existing conflicting series at the same index as the incoming
                // one, so Replace removes exactly the matching old series.
                DataSeries sameName = dataPool.FindOtherByName(series[i].Name, null);
                if (sameName != null)
                {
                    conflictList.Add(sameName);
                    oldSeries[i] = sameName;
                }
            }
            DataSeries[] conflicts = conflictList.ToArray(typeof(DataSeries)) as DataSeries[];
            if (conflicts.Length == 0)
            {
                for (int j = 0; j < series.Length; j++)
                {
                    dataPool.Add(series[j]);
                }
                return DialogResult.Yes;
            }
            DialogResult result;
            // The dialog lists the clashing existing series, for information only since item
            // selection is off, with Replace (Yes) and Keep (No) choices. Yes removes each
            // clashing old series before adding its incoming one. No makes every incoming name
            // unique before adding. Any other result adds nothing and is returned to the caller,
            // which treats Cancel as nothing having happened.
            using (FileCloseDialog dialog = new FileCloseDialog())
            {
                dialog.ItemSelectionMode = SelectionMode.None;
                DialogResult dialogResult = dialog.ShowItemsPrompt(conflicts, "Name", string.Format(PwrsStrings.GetString("Dpf.ReplacePrompt"), this.ShortFileName), PwrsStrings.GetString("Label.Replace"), PwrsStrings.GetString("Label.Keep"));
                if (dialogResult == DialogResult.Yes)
                {
                    for (int k = 0; k < series.Length; k++)
                    {
                        if (oldSeries[k] != null)
                        {
                            dataPool.Remove(oldSeries[k]);
                        }
                        dataPool.Add(series[k]);
                    }
                }
                else if (dialogResult == DialogResult.No)
                {
                    for (int l = 0; l < series.Length; l++)
                    {
                        dataPool.MakeNameUnique(series[l]);
                        dataPool.Add(series[l]);
                    }
                }
                result = dialogResult;
            }
            return result;
        }

        /// <summary>
        /// Asks the user for a target document through SelectDestination. A null result ends the
        /// method with nothing transferred. Otherwise the transfer runs without automatic renaming,
        /// leaving clashes to ResolveNameConflicts, and the target is then brought forward.
        /// </summary>
        public void MoveOrCopySeries(bool deleteSelection)
        {
            string title = PwrsStrings.GetString(deleteSelection ? "SeriesXfDlg.TitleMove" : "SeriesXfDlg.TitleCopy");
            SeriesDocument destination = SelectDestination(title, PwrsStrings.GetString("SeriesXfDlg.Prompt"));
            if (destination != null)
            {
                TransferSelection(destination, deleteSelection, false);
                destination.ShowAndActivate();
            }
        }

        /// <summary>
        /// The public overload always adds the new series to this pool.
        /// </summary>
        public NumericalSeries[] CreateSeries(int length, ValueTypeParameter[] members)
        {
            return CreateSeries(length, members, false);
        }
        /// <summary>
        /// Creates one zero-length-typed series per member, each with the same length and an array
        /// type from the member's TypeCode. Every series after the first uses the first as its
        /// reference. Example: members [time, v] with length 1000 give two arrays of 1000 each,
        /// with v referencing time. Temporary series are returned without being added or checked
        /// for names. Otherwise they go through ResolveNameConflicts inside a batch, and a Cancel
        /// returns null, with nothing added.
        /// </summary>
        private NumericalSeries[] CreateSeries(int length, ValueTypeParameter[] members, bool temporary)
        {
            if (!temporary)
            {
                SetUpdating(true);
            }
            NumericalSeries[] created = new NumericalSeries[members.Length];
            for (int i = 0; i < members.Length; i++)
            {
                Array values = ArrayUtil.CreateArray(members[i].TypeCode, length);
                NumericalSeries numericalSeries = new NumericalSeries(members[i].Name, values);
                if (i != 0)
                {
                    numericalSeries.Reference = created[0];
                }
                created[i] = numericalSeries;
            }
            DialogResult dialogResult = DialogResult.Yes;
            if (!temporary)
            {
                dialogResult = ResolveNameConflicts(created);
                SetUpdating(false);
            }
            if (dialogResult == DialogResult.Cancel)
            {
                return null;
            }
            return created;
        }

        /// <summary>
        /// e.Label is null when the label text was left unchanged, so there is nothing to apply.
        /// renamedItem is stored before the name is set, so that OnSeriesRenamed can reselect the
        /// row when the pool reports the rename. An ArgumentException from the Name setter cancels
        /// the edit, so the row shows the old name again, and its message is shown as a warning.
        /// </summary>
        private void OnListAfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            if (!e.CancelEdit && e.Label != null)
            {
                renamedItem = seriesList.Items[e.Item];
                DataSeries dataSeries = renamedItem.Tag as DataSeries;
                try
                {
                    if (dataSeries != null)
                    {
                        dataSeries.Name = e.Label;
                    }
                }
                catch (ArgumentException ex)
                {
                    e.CancelEdit = true;
                    AppHost.ShowWarning(ex.Message);
                }
            }
        }

        /// <summary>
        /// Only one row can be edited at a time, and only while the editor is unlocked.
        /// </summary>
        public void BeginRename()
        {
            if (!EditorLocked && seriesList.SelectedItems.Count == 1)
            {
                seriesList.SelectedItems[0].BeginEdit();
            }
        }

        public bool CanMoveSelection(int direction)
        {
            return seriesList.CanMove(direction);
        }

        /// <summary>
        /// The list is first sorted by the order column, which holds pool indexes, so that row
        /// positions line up with pool positions. The selected rows are then moved in both at once.
        /// Setting updating directly makes pool handlers skip DefineContext without suspending
        /// painting. After renumbering and sorting again, OnSelectionChanged rebuilds the grid.
        /// </summary>
        public void MoveSelection(int direction)
        {
            if (seriesList.CanMove(direction))
            {
                SortByColumn(orderColumn.Index);
                updating = true;
                seriesList.MoveSelected(dataPool.InternalList, direction);
                UpdateOrderColumn();
                SortByColumn(orderColumn.Index);
                updating = false;
                base.Modified = true;
                OnSelectionChanged(EventArgs.Empty);
            }
        }

        public void SortByColumn(int index)
        {
            SortByColumn(index, this);
        }
        /// <summary>
        /// The length and order columns hold numbers and are compared as integers; all other
        /// columns use ColumnSortComparer. Example: lengths 9 and 10 sort as 9 then 10, whereas a
        /// text comparison puts "10" before "9". A fresh comparer is installed each time, and
        /// Sorted is raised with the given sender.
        /// </summary>
        private void SortByColumn(int index, object sender)
        {
            if (index == lengthColumn.Index || index == orderColumn.Index)
            {
                seriesList.ListViewItemSorter = new IntegerItemComparer(index);
            }
            else
            {
                seriesList.ListViewItemSorter = new ColumnSortComparer(index);
            }
            seriesList.Sort();
            if (sorted != null)
            {
                sorted(sender, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Clicking the column that is already sorted reverses its direction, keeping the same
        /// comparer. Any other column gets a new sort through SortByColumn.
        /// </summary>
        private void OnListColumnClick(object sender, ColumnClickEventArgs e)
        {
            ListViewItemComparerBase comparer = seriesList.ListViewItemSorter as ListViewItemComparerBase;
            if (comparer != null && comparer.Column == e.Column)
            {
                comparer.ToggleSortDirection();
                seriesList.Sort();
                if (sorted != null)
                {
                    sorted(this.seriesList, EventArgs.Empty);
                    return;
                }
            }
            else
            {
                SortByColumn(e.Column, this.seriesList);
            }
        }

        /// <summary>
        /// Returns -1 while no comparer derived from ListViewItemComparerBase is installed, which
        /// is the case before the first sort.
        /// </summary>
        public int SortedColumn
        {
            get
            {
                ListViewItemComparerBase listViewItemComparerBase = this.seriesList.ListViewItemSorter as ListViewItemComparerBase;
                if (listViewItemComparerBase != null)
                {
                    return listViewItemComparerBase.Column;
                }
                return -1;
            }
        }

        /// <summary>
        /// Only user-driven changes, made while the list has focus, rebuild selectedSeries, taking
        /// the rows in list selection order. Programmatic selection in OnSelectionChanged happens
        /// while the list is not focused, so it is not echoed back. While the list is focused,
        /// OnSelectionChanged keeps the array set here.
        /// </summary>
        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            if (seriesList.Focused)
            {
                selectedSeries = new DataSeries[seriesList.SelectedIndices.Count];
                for (int i = 0; i < selectedSeries.Length; i++)
                {
                    selectedSeries[i] = (seriesList.SelectedItems[i].Tag as DataSeries);
                }
                SetSelection(selectedSeries);
            }
        }

        /// <summary>
        /// Delete removes the selected series. Ctrl+A selects every row, which the selection
        /// handler then turns into the new selectedSeries.
        /// </summary>
        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedSeries();
                return;
            }
            if (e.KeyCode == Keys.A && e.Control)
            {
                seriesList.SelectAll();
            }
        }

        /// <summary>
        /// Returns exactly two numerical series, in list selection order. Any other count, or a
        /// non-numerical series among the two, returns null.
        /// </summary>
        public NumericalSeries[] GetSelectedPair()
        {
            if (seriesList.SelectedItems.Count == 2)
            {
                NumericalSeries first = seriesList.SelectedItems[0].Tag as NumericalSeries;
                NumericalSeries second = seriesList.SelectedItems[1].Tag as NumericalSeries;
                if (first != null && second != null)
                {
                    return new NumericalSeries[]
                    {
                        first,
                        second
                    };
                }
            }
            return null;
        }

        /// <summary>
        /// Brackets batch changes. true sets the flag and suspends list painting. false resumes
        /// painting, renumbers the order column and defines the context once. updating is a single
        /// bool rather than a count, so when brackets are nested the first SetUpdating(false) ends
        /// batch mode.
        /// </summary>
        internal void SetUpdating(bool value)
        {
            updating = value;
            if (value)
            {
                seriesList.BeginUpdate();
                return;
            }
            seriesList.EndUpdate();
            UpdateOrderColumn();
            DefineContext(dataPool);
        }

        /// <summary>
        /// Both the grid and the list report focus changes, because SelectionStatus depends on
        /// which of them has focus.
        /// </summary>
        private void OnGridEnter(object sender, EventArgs e)
        {
            OnFocusChanged(EventArgs.Empty);
        }

        private void OnListEnter(object sender, EventArgs e)
        {
            OnFocusChanged(EventArgs.Empty);
        }

        /// <summary>
        /// True while the series list, rather than the grid, has keyboard focus.
        /// </summary>
        public bool IsChannelListFocused
        {
            get
            {
                return this.seriesList.Focused;
            }
        }

        /// <summary>
        /// The grid reports a cell selection whenever it contains focus. The list reports an item
        /// selection only when it is focused and has at least one selected row.
        /// </summary>
        public override SelectionStatus SelectionStatus
        {
            get
            {
                SelectionStatus status = SelectionStatus.None;
                if (this.dataGrid.ContainsFocus)
                {
                    status |= SelectionStatus.CellSelection;
                }
                if (this.seriesList.Focused && this.seriesList.SelectedItems.Count != 0)
                {
                    status |= SelectionStatus.ItemSelection;
                }
                return status;
            }
        }

        /// <summary>
        /// Turns the selected grid rows into new series and adds them to a document the user picks,
        /// with name clashes resolved there. Only InvalidCastException and
        /// InvalidOperationException are caught and shown as errors; any other exception leaves the
        /// method. With no rows selected, a warning is shown instead.
        /// </summary>
        public void ExtractRows()
        {
            DataSeries[] extracted = CollectSelectedRows();
            if (!ArrayUtil.IsNullOrEmpty(extracted))
            {
                SeriesDocument destination = SelectDestination(PwrsStrings.GetString("ExtractRowsDlg.Title"), PwrsStrings.GetString("ExtractRowsDlg.Prompt"));
                if (destination != null)
                {
                    Exception ex = null;
                    try
                    {
                        destination.ResolveNameConflicts(extracted);
                        destination.ShowAndActivate();
                    }
                    catch (InvalidCastException invalidCast)
                    {
                        ex = invalidCast;
                    }
                    catch (InvalidOperationException invalidOperation)
                    {
                        ex = invalidOperation;
                    }
                    if (ex != null)
                    {
                        AppHost.ShowError(ex.Message);
                        return;
                    }
                }
            }
            else
            {
                AppHost.ShowWarning(PwrsStrings.GetString("Dpf.ErrorExtracting"));
            }
        }

        /// <summary>
        /// Collects the indexes of selected grid rows into found, an array sized to the row count,
        /// and then trims it to rowIndices. Example: ten rows with rows 2, 5 and 7 selected give
        /// rowIndices [2, 5, 7]. Each new series then holds three values, taken from those rows of
        /// its source column. Null is returned when the grid has no row collection, no selected
        /// rows, or no columns.
        /// </summary>
        private DataSeries[] CollectSelectedRows()
        {
            SeriesRowCollection rows = this.dataGrid.DataSource as SeriesRowCollection;
            int[] found = new int[rows != null ? rows.Count : 0];
            int selectedCount = 0;
            if (rows != null)
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    if (this.dataGrid.IsSelected(i))
                    {
                        found[selectedCount] = i;
                        selectedCount++;
                    }
                }
            }
            if (selectedCount == 0)
            {
                return null;
            }
            int[] rowIndices = new int[selectedCount];
            Array.Copy(found, rowIndices, selectedCount);
            DataSeries[] columns = rows.DefaultRow.GetColumns();
            if (columns == null)
            {
                return null;
            }
            DataSeries[] extracted = new DataSeries[columns.Length];
            NumericalSeries reference = null;
            for (int j = 0; j < extracted.Length; j++)
            {
                // Bit columns become bit copies, and numerical columns become arrays of the same
                // base type. Both keep the source metadata through CopyMetadataFrom. position
                // advances in step with k, so the copied values are packed from index 0.
                BitSeries bitSeries = columns[j] as BitSeries;
                NumericalSeries numerical = columns[j] as NumericalSeries;
                int position = 0;
                if (bitSeries != null)
                {
                    BitSeries bitCopy = new BitSeries(bitSeries.Name, new BitArray(selectedCount));
                    bitCopy.CopyMetadataFrom(bitSeries);
                    for (int k = 0; k < selectedCount; k++)
                    {
                        bitCopy.Bits.Set(position, bitSeries.Bits.Get(rowIndices[k]));
                        position++;
                    }
                    extracted[j] = bitCopy;
                }
                else if (numerical != null)
                {
                    NumericalSeries numericalCopy = new NumericalSeries(numerical.Name, ArrayUtil.CreateArray(numerical.BaseType, selectedCount));
                    numericalCopy.CopyMetadataFrom(numerical);
                    // Element 0 is used as the shared reference only when it is numerical.
                    // Otherwise reference stays null and later elements get a null
                    // reference.
                    if (j == 0)
                    {
                        reference = numericalCopy;
                    }
                    for (int k = 0; k < selectedCount; k++)
                    {
                        numericalCopy.Data.SetValue(numerical.Data.GetValue(rowIndices[k]), position);
                        position++;
                    }
                    // Statistics are recomputed because the copy holds only a subset of the
                    // original values.
                    numericalCopy.ComputeStatistics();
                    extracted[j] = numericalCopy;
                }
                // Every column after the first is given the first column's copy as its reference,
                // so the extracted set shares one reference, just as the grid rows did.
                if (j > 0)
                {
                    extracted[j].Reference = reference;
                }
            }
            return extracted;
        }

        /// <summary>
        /// Element 0 of the extracted set is the shared reference column, so only the remaining
        /// columns are plotted against it. A single extracted column results in an empty array
        /// being plotted.
        /// </summary>
        public void PlotExtracted(PlotGroupPane editor)
        {
            DataSeries[] extracted = CollectSelectedRows();
            if (!ArrayUtil.IsNullOrEmpty(extracted))
            {
                DataSeries[] dependents = new DataSeries[extracted.Length - 1];
                Array.Copy(extracted, 1, dependents, 0, dependents.Length);
                PlotSeries(dependents, editor);
                return;
            }
            AppHost.ShowWarning(PwrsStrings.GetString("Dpf.ErrorExtracting"));
        }

        /// <summary>
        /// The getter reads the splitter's dock side. The setter re-docks the list and splitter
        /// together, while the grid keeps filling the remaining space.
        /// </summary>
        public DockStyle OrientationSelect
        {
            get
            {
                return this.splitter.Dock;
            }
            set
            {
                DockLayoutHelper.DockControls(value, new Control[]
                {
                    this.seriesList,
                    this.splitter
                });
            }
        }
        /// <summary>
        /// The series shown in the grid. It is set from the list while the list has focus and from
        /// Selection otherwise, and may be null or empty, in which case the grid is emptied.
        /// </summary>
        private DataSeries[] selectedSeries;

        /// <summary>
        /// The row the user just renamed. It is set in OnListAfterLabelEdit and cleared by
        /// OnSeriesRenamed after that row has been reselected.
        /// </summary>
        private ListViewItem renamedItem;

        private SeriesCollection dataPool;
        private Timer refreshTimer;
        private Splitter splitter;
        private ReorderableListView seriesList;
        private ColumnHeader seriesColumn;
        private ColumnHeader referenceColumn;
        private ColumnHeader orderColumn;
        private ColumnHeader typeColumn;
        private ColumnHeader lengthColumn;
        private ColumnHeader descriptionColumn;
        private ImageList imageList;
        private DataGrid dataGrid;
        private IContainer components;
        private EventHandler sorted;
        /// <summary>
        /// Passed to SeriesRowCollection together with showColumns each time the grid is rebuilt.
        /// </summary>
        private bool showRows;
        private EventHandler showRowsChanged;
        private bool showColumns;
        private EventHandler showColumnsChanged;
        private DataAnalysisForm analysisForm;
        /// <summary>
        /// True during a batch. While set, the pool handlers skip renumbering and DefineContext,
        /// leaving both to SetUpdating(false).
        /// </summary>
        private bool updating;
    }
}
