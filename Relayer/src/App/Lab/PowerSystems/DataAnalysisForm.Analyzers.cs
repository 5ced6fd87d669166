using System;
using System.Reflection;
using System.Windows.Forms;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Fills the analyzer list from the registry and sets up the inputs of the selected analyzer.
	/// </summary>
	public partial class DataAnalysisForm
	{
        /// <summary>
        /// Lists the analyzers named in data\DataAnalyzers.xml; the list stays empty without it.
        /// </summary>
        private void LoadAnalyzers()
        {
            DataAnalyzerCollection registry = DataAnalyzerCollection.Load();
            if(registry != null && registry.Analyzers != null)
            {
                analyzerSelector.Items.AddRange(registry.Analyzers);
            }
        }

        /// <summary>
        /// Creates the selected analyzer, shows its settings and lists one input row per parameter
        /// of its public Analyze method.
        /// </summary>
        private void analyzerSelector_SelectedIndexChanged(object sender, EventArgs e)
        {
            DataAnalyzerInfo info = analyzerSelector.SelectedItem as DataAnalyzerInfo;
            analyzer = info != null ? info.Analyzer : null;
            analyzerMethod = analyzer != null ? analyzer.GetType().GetMethod("Analyze") : null;
            analyzerParameters = analyzerMethod != null ? analyzerMethod.GetParameters() : new ParameterInfo[0];
            analyzerProperties.SelectedObject = analyzer;
            analyzeButton.Enabled = analyzerMethod != null;

            dataSelector.Visible = false;
            inputsView.BeginUpdate();
            inputsView.Items.Clear();
            foreach(ParameterInfo parameter in analyzerParameters)
            {
                inputsView.Items.Add(new ListViewItem(new string[] { parameter.Name, parameter.ParameterType.Name, "No data" }));
            }
            inputsView.EndUpdate();
            resultsView.Items.Clear();
        }
	}
}
