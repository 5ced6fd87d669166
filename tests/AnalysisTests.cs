/*
 * xUnit tests that run analyzers on a synthetic COMTRADE fault record and check the analysis
 * dialog's input and result handling. Each test writes its record into its own temporary
 * directory, which Dispose deletes, and opens it into a SeriesDocument. Analyzers are then either
 * invoked directly through reflection on Analyze or driven through DataAnalysisForm, whose private
 * controls the tests reach with Field. TestHost.Ensure must run before any document or form is
 * created, and TestHost.CloseModals closes modal windows that errors raise and counts them in
 * Closed.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App.Lab.PowerSystems;
using Xunit;

namespace Relayer.Tests
{
	public class AnalysisTests : IDisposable
	{
		const int Rate = 5000;
		/// <summary>
		/// In microseconds, like the record's time stamps: 50000 µs is 50 ms.
		/// </summary>
		const int FaultStart = 50000;
		/// <summary>
		/// xUnit creates a new instance for every test, so each test gets its own directory and
		/// tests do not share files.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "relayer-analysis-" + Guid.NewGuid().ToString("N"));

		public void Dispose()
		{
			if (Directory.Exists(dir))
				Directory.Delete(dir, true);
		}

		/// <summary>
		/// Writes a 5 kHz COMTRADE record of 0.2 s: 50 ms of a load of 0.9476 A leading by 20°, then a
		/// balanced fault of 20 A whose impedance, 0.6 + 4.7j Ω, is the centre of the distance
		/// relay's default zone 1 circle.
		/// </summary>
		string WriteFaultRecord()
		{
			Directory.CreateDirectory(dir);
			string[] names = { "VA", "VB", "VC", "IA", "IB", "IC" };
			// Header: station name, device id and revision year, then 6 channels, all analog and
			// none digital.
			var cfg = new StringBuilder("Test,Relayer,1999\n6,6A,0D\n");
			for (int c = 0; c < 6; c++)
				cfg.AppendFormat("{0},{1},{2},,{3},0.01,0,0,-99999,99999,1,1,P\n", c + 1, names[c], (char)('A' + c % 3), c < 3 ? "V" : "A");
			// A 60 Hz line frequency, one sampling rate of 5000 Hz up to sample 1000 (0.2 s),
			// start and trigger stamps, ASCII data and a time multiplier of 1.
			cfg.AppendFormat("60\n1\n{0},{1}\n01/01/2026,00:00:00.000000\n01/01/2026,00:00:00.000000\nASCII\n1\n", Rate, Rate / 5);
			File.WriteAllText(Path.Combine(dir, "fault.cfg"), cfg.ToString());

			// |Z| = sqrt(0.36 + 22.09) ≈ 4.738 Ω at an angle of about 82.7°.
			double zFault = Math.Sqrt(0.6 * 0.6 + 4.7 * 4.7), phiFault = Math.Atan2(4.7, 0.6);
			var dat = new StringBuilder();
			for (int n = 0; n < Rate / 5; n++)
			{
				// Samples are 200 µs apart; n = 250 gives t = 50000, the first fault sample. n *
				// 1000000 stays below int overflow up to n = 1000.
				int t = n * 1000000 / Rate;
				bool fault = t >= FaultStart;
				// The load angle is negative, so subtracting it below makes the current lead its
				// voltage by 20°; during the fault the current lags by phiFault.
				double current = fault ? 20 : 0.9476, phi = fault ? phiFault : -20 * Math.PI / 180;
				dat.AppendFormat("{0},{1}", n + 1, t);
				for (int c = 0; c < 6; c++)
				{
					double shift = -2 * Math.PI / 3 * (c % 3), rms = c < 3 ? 20 * zFault : current;
					double value = rms * Math.Sqrt(2) * Math.Cos(2 * Math.PI * 60 * t * 1e-6 + shift - (c < 3 ? 0 : phi));
					// Values are stored as counts of 0.01: 134.05 becomes 13405.
					dat.Append(',').Append((int)Math.Round(value / 0.01));
				}
				dat.Append('\n');
			}
			File.WriteAllText(Path.Combine(dir, "fault.dat"), dat.ToString());
			return Path.Combine(dir, "fault.cfg");
		}

		SeriesDocument OpenFaultRecord()
		{
			TestHost.Ensure();
			var doc = new SeriesDocument();
			doc.OpenFile(WriteFaultRecord());
			return doc;
		}

		/// <summary>Runs a registered analyzer on the named series as the analysis dialog does.</summary>
		static DataAnalyzer Run(string analyzerName, SeriesDocument doc, Action<dynamic> settings, params string[] inputs)
		{
			// Single throws if no registered analyzer has that name, or if several do.
			DataAnalyzer analyzer = DataAnalyzerCollection.Load().Analyzers.Single(a => a.Name == analyzerName).Analyzer;
			settings(analyzer);
			// Analyze is called by reflection with one raw DataHolder array per named series, in
			// the given order.
			analyzer.GetType().GetMethod("Analyze").Invoke(analyzer, inputs.Select(n => (object)doc.DataPool[n].DataHolder).ToArray());
			return analyzer;
		}

		[Fact]
		public void PhasorExtractorOutputsBecomeSeries()
		{
			SeriesDocument doc = OpenFaultRecord();
			// The first pool series is used as the time input, with IA as the signal.
			DataAnalyzer extractor = Run("Offline Phasor Extractor", doc, r => r.SamplingFrequency = Rate, doc.DataPool[0].Name, "IA");
			Array[] outputs = extractor.GetOutput();
			string[] names = extractor.GetOutputNames();
			doc.ResolveNameConflicts(outputs.Select((o, k) => (DataSeries)new NumericalSeries(names[k], o)).ToArray());

			var rms = (double[])doc.DataPool["RMS_"].DataHolder;
			// The last RMS value must round to 20, the fault current, at 0 decimals.
			Assert.Equal(20, rms[rms.Length - 1], 0);
			// The pool holds the record's 7 series (the first series and six channels) plus one
			// series per output.
			Assert.Equal(outputs.Length + 7, doc.DataPool.Count);
		}

		[Fact]
		public void DialogListsTheRegistryAndOffersOnlySeriesOfTheParameterType()
		{
			SeriesDocument doc = OpenFaultRecord();
			using (var form = new DataAnalysisForm())
			{
				form.SetEditor(doc);
				form.Show();
				var selector = Field<ComboBox>(form, "analyzerSelector");
				// The registry lists seven analyzers.
				Assert.Equal(7, selector.Items.Count);
				selector.SelectedIndex = selector.Items.Cast<DataAnalyzerInfo>().ToList().FindIndex(a => a.Name == "Directional Relay");

				var inputs = Field<ListView>(form, "inputsView");
				Field<TabControl>(form, "tabControl").SelectedTab = Field<TabPage>(form, "analysisPage");
				Assert.Equal(new[] { "time", "voltage", "current" }, inputs.Items.Cast<ListViewItem>().Select(i => i.Text));
				inputs.Items[0].Selected = true;
				// The time input offers only the first pool series; the current input below offers
				// all six channels.
				Assert.Equal(new[] { doc.DataPool[0].Name }, Field<ComboBox>(form, "dataSelector").Items.Cast<DataSeries>().Select(s => s.Name));
				inputs.Items[0].Selected = false;
				inputs.Items[2].Selected = true;
				Assert.Equal(new[] { "VA", "VB", "VC", "IA", "IB", "IC" }, Field<ComboBox>(form, "dataSelector").Items.Cast<DataSeries>().Select(s => s.Name));
			}
		}

		[Fact]
		public void AMissingAnalyzerDllIsReportedAndGivesNoAnalyzer()
		{
			TestHost.Ensure();
			var info = new DataAnalyzerInfo { Name = "Gone", AssemblyFile = Path.Combine(dir, "missing.dll"), TypeName = "Gone.Analyzer" };
			using (var closer = TestHost.CloseModals())
			{
				// Reading Analyzer inside the closer's scope loads the missing assembly, which
				// must yield null and exactly one closed window.
				Assert.Null(info.Analyzer);
				Assert.Equal(1, closer.Closed);
			}
		}

		[Fact]
		public void AWrongLengthInputIsReportedAndTheRunShowsNoResults()
		{
			SeriesDocument doc = OpenFaultRecord();
			// A 100-sample series, much shorter than the 1000-sample record.
			doc.ResolveNameConflicts(new DataSeries[] { new NumericalSeries("Short", new double[100]) });
			using (var form = new DataAnalysisForm())
			using (var closer = TestHost.CloseModals())
			{
				form.SetEditor(doc);
				form.Show();
				var selector = Field<ComboBox>(form, "analyzerSelector");
				selector.SelectedIndex = selector.Items.Cast<DataAnalyzerInfo>().ToList().FindIndex(a => a.Name == "Offline Phasor Extractor");
				var inputs = Field<ListView>(form, "inputsView");
				var analyze = Field<Button>(form, "analyzeButton");
				Action click = () => { Field<TabControl>(form, "tabControl").SelectedTab = Field<TabPage>(form, "analysisPage"); analyze.PerformClick(); };
				// Inputs are bound by setting each row's Tag directly; this first run has valid
				// inputs and must produce results.
				inputs.Items[0].Tag = doc.DataPool[0];
				inputs.Items[1].Tag = doc.DataPool["IA"];
				click();
				Assert.NotEmpty(Field<ListView>(form, "resultsView").Items);

				inputs.Items[1].Tag = doc.DataPool["Short"];
				click();
				// By now two modal windows have been closed; the failed run leaves no results and
				// Analyze stays enabled for another attempt.
				Assert.Equal(2, closer.Closed);
				Assert.Empty(Field<ListView>(form, "resultsView").Items);
				Assert.True(analyze.Enabled);
			}
		}

		[Fact]
		public void ThreePhaseRelayReRunListsItsEventsOnce()
		{
			SeriesDocument doc = OpenFaultRecord();
			string[] names = { doc.DataPool[0].Name, "VA", "VB", "VC", "IA", "IB", "IC" };
			// The three-phase relay takes the time series, then VA to VC and IA to IC.
			DataAnalyzer relay = Run("Disk Overcurrent 3-Phase Relay", doc, r => r.SamplingFrequency = Rate, names);
			int count = relay.Events.Count;
			// Running Analyze again on the same instance must replace its events rather than
			// append to them.
			relay.GetType().GetMethod("Analyze").Invoke(relay, names.Select(n => (object)doc.DataPool[n].DataHolder).ToArray());
			Assert.Equal(count, relay.Events.Count);
		}

		static T Field<T>(object o, string name)
		{
			// A wrong field name makes GetField return null, and GetValue then throws
			// NullReferenceException.
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}
	}
}
