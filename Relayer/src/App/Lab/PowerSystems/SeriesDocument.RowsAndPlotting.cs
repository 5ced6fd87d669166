using Dialogs;
using DocumentEditing;
using DorvaTix.Lab.Plots;
using System;
using System.Collections;
using System.Windows.Forms;
using Workbench.Lab;
namespace App.Lab.PowerSystems
{
    /// <summary>
    /// Series list rows, the destination picker, plotting and saving of the data series editor.
    /// </summary>
    public partial class SeriesDocument
    {
        /// <summary>
        /// Adds a list row for the new series: name, reference, type, length, order and
        /// description. The default reference carries the reference icon.
        /// </summary>
        private void OnSeriesAdded(object sender, SeriesEventArgs e)
        {
            DataSeries series = e.Value;
            ListViewItem item = new ListViewItem(series.Name);
            item.Tag = series;
            while (item.SubItems.Count < seriesList.Columns.Count)
            {
                item.SubItems.Add(string.Empty);
            }
            FillRow(item, series);
            item.SubItems[orderColumn.Index].Text = dataPool.IndexOf(series).ToString();
            seriesList.Items.Add(item);
            if (!updating)
            {
                UpdateOrderColumn();
                DefineContext(dataPool);
            }
            base.Modified = true;
        }

        /// <summary>
        /// Refreshes the row of a series whose reference, length, description, unit or type
        /// changed; the grid is rebuilt when the series is shown in it.
        /// </summary>
        private void OnSeriesChanged(object sender, SeriesEventArgs e)
        {
            foreach (ListViewItem item in seriesList.Items)
            {
                if (item.Tag == e.Value)
                {
                    FillRow(item, e.Value);
                }
            }
            if (selectedSeries != null && Array.IndexOf(selectedSeries, e.Value) >= 0)
            {
                ScheduleRefresh();
            }
            base.Modified = true;
        }

        private void FillRow(ListViewItem item, DataSeries series)
        {
            NumericalSeries numerical = series as NumericalSeries;
            item.SubItems[referenceColumn.Index].Text = series.Reference != null ? series.Reference.Name : string.Empty;
            item.SubItems[typeColumn.Index].Text = numerical != null ? numerical.BaseType.ToString() : "Bit";
            item.SubItems[lengthColumn.Index].Text = series.Length.ToString();
            item.SubItems[descriptionColumn.Index].Text = series.Description;
            item.ImageIndex = (numerical != null && numerical == dataPool.Selected) ? 0 : -1;
        }

        /// <summary>
        /// Asks for the series document that receives series: one of the open, unlocked series
        /// documents or a new one. Returns null when cancelled.
        /// </summary>
        private SeriesDocument SelectDestination(string title, string prompt)
        {
            ArrayList items = new ArrayList();
            foreach (DocumentForm form in AppHost.OpenEditors)
            {
                SeriesDocument doc = form as SeriesDocument;
                if (doc != null && !doc.EditorLocked)
                {
                    items.Add(doc);
                }
            }
            string newDocument = PwrsStrings.GetString("Dpf.NewDocument");
            items.Add(newDocument);
            object choice;
            using (ListPickerDialog dlg = new ListPickerDialog())
            {
                dlg.Text = title;
                dlg.Prompt = prompt;
                dlg.DisplayMember = "ShortFileName";
                dlg.AcceptButtonText = Strings.GetString("Label.OK");
                choice = dlg.ChooseItem(items.ToArray(), null);
            }
            if (choice == null)
            {
                return null;
            }
            SeriesDocument target = choice as SeriesDocument;
            if (target == null)
            {
                target = new SeriesDocument();
                target.OpenFile("#X", true);
            }
            return target;
        }

        /// <summary>
        /// Plots series into the editor, or into a new plot pane when it is null. Each series is
        /// drawn against its reference (the default reference, or the sample index, when it has
        /// none); for a family the first series is the common X of all the others. Bit series are
        /// drawn as 0 and 1.
        /// </summary>
        public void PlotSeries(DataSeries[] series, PlotGroupPane editor, bool isFamily)
        {
            if (ArrayUtil.IsNullOrEmpty(series))
            {
                return;
            }
            NumericalSeries familyX = null;
            int first = 0;
            if (isFamily)
            {
                familyX = AsNumerical(series[0]);
                first = 1;
            }
            ArrayList plots = new ArrayList();
            NumericalSeries xSeries = null;
            NumericalSeries ySeries = null;
            double xMin = double.PositiveInfinity, xMax = double.NegativeInfinity;
            double yMin = double.PositiveInfinity, yMax = double.NegativeInfinity;
            for (int i = first; i < series.Length; i++)
            {
                NumericalSeries y = AsNumerical(series[i]);
                NumericalSeries x = familyX;
                if (x == null)
                {
                    x = series[i].Reference;
                    if (x == null && dataPool.Selected != null && dataPool.Selected != series[i])
                    {
                        x = dataPool.Selected;
                    }
                }
                if (x == null || x.Length != y.Length)
                {
                    int[] index = new int[y.Length];
                    for (int k = 0; k < index.Length; k++)
                    {
                        index[k] = k;
                    }
                    x = new NumericalSeries("[i]", index);
                }
                DataPlot plot = CreatePlot(x, y);
                plot.Title = y.Name;
                plots.Add(plot);
                xSeries = x;
                ySeries = y;
                xMin = Math.Min(xMin, x.Minimum);
                xMax = Math.Max(xMax, x.Maximum);
                yMin = Math.Min(yMin, y.Minimum);
                yMax = Math.Max(yMax, y.Maximum);
            }
            if (plots.Count == 0)
            {
                return;
            }
            bool isNew = editor == null;
            editor = EnsurePlotTarget(editor);
            editor.SetBatchMode(true);
            foreach (DataPlot plot in plots)
            {
                plot.LineColor = editor.CurrentColor();
                editor.AddPlot(plot);
            }
            editor.SetBatchMode(false);
            Widen(ref xMin, ref xMax);
            Widen(ref yMin, ref yMax);
            editor.ApplyAxes(isNew, xSeries.GetAxisTitle(), xMin, xMax, plots.Count == 1 ? ySeries.GetAxisTitle() : string.Empty, yMin, yMax);
        }

        private static NumericalSeries AsNumerical(DataSeries series)
        {
            NumericalSeries numerical = series as NumericalSeries;
            if (numerical == null)
            {
                BitSeries bits = (BitSeries)series;
                int[] values = new int[bits.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = bits.Bits.Get(i) ? 1 : 0;
                }
                numerical = new NumericalSeries(bits.Name, values);
            }
            return numerical;
        }

        /// <summary>
        /// Gives an axis range that is not empty: all-NaN data gets 0 to 1 and a constant gets
        /// one unit on each side.
        /// </summary>
        private static void Widen(ref double min, ref double max)
        {
            if (double.IsInfinity(min) || double.IsInfinity(max))
            {
                min = 0;
                max = 1;
            }
            else if (min == max)
            {
                min -= 1;
                max += 1;
            }
        }

        /// <summary>
        /// Saves the pool as a .dpf project.
        /// </summary>
        protected override void WriteFile()
        {
            DpfFile.Write(FileName, this);
        }
    }
}
