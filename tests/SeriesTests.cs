/*
 * Tests reading COMTRADE records, a .cfg configuration with its .dat samples, through CfgFile and
 * ProfileLoader. They also cover opening records as SeriesDocument, writing .dpf files, and
 * showing series in the document's list and grid. Fixtures come from data/comtrade beside the test
 * assembly. CopyRecord writes edited copies into a per-instance temp folder for the odd cases. The
 * grid tests reach the private seriesList and dataGrid controls through reflection and change the
 * list's selection. They then wait for the grid's data source to be replaced before reading its
 * columns and cells.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using App.Lab.PowerSystems;
using DocumentEditing;
using Workbench.Lab;
using Xunit;

namespace Relayer.Tests
{
	public class SeriesTests : IDisposable
	{
		static readonly string DataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comtrade");
		/// <summary>
		/// xUnit makes a new instance per test, so the GUID keeps every test's copied records
		/// apart; Dispose removes the folder recursively.
		/// </summary>
		readonly string temp = Path.Combine(Path.GetTempPath(), "series-tests-" + Guid.NewGuid().ToString("N"));

		public SeriesTests()
		{
			Directory.CreateDirectory(temp);
		}

		public void Dispose()
		{
			Directory.Delete(temp, true);
		}

		/// <summary>Copies rec_ascii to the temp folder, with the .cfg and .dat lines changed.</summary>
		string CopyRecord(Func<string[], string[]> cfg, Func<string[], string[]> dat)
		{
			// Callers pass only the .cfg path, so the .dat is written beside it under the same
			// base name for the loader to pair with it.
			string path = Path.Combine(temp, "rec.cfg");
			// Each delegate gets the fixture's lines and returns the lines to write. It may edit
			// the array in place and return that same array.
			File.WriteAllLines(path, cfg(File.ReadAllLines(Path.Combine(DataDir, "rec_ascii.cfg"))));
			File.WriteAllLines(Path.ChangeExtension(path, ".dat"), dat(File.ReadAllLines(Path.Combine(DataDir, "rec_ascii.dat"))));
			return path;
		}

		static SeriesDocument Open(string path)
		{
			TestHost.Ensure();
			SeriesDocument doc = new SeriesDocument();
			doc.OpenFile(path);
			return doc;
		}

		static double[] Values(DataSeries s)
		{
			// Data holds the series' base type, so each element is boxed and converted to double.
			// Series of any numeric type then compare alike.
			return ((NumericalSeries)s).Data.Cast<object>().Select(Convert.ToDouble).ToArray();
		}

		[Fact]
		public void AsciiRecordReadsScaledValuesAndMicrosecondTimes()
		{
			CfgFile cfg = new CfgFile(Path.Combine(DataDir, "rec_ascii.cfg"));
			ProfileLoader data = new ProfileLoader(cfg);
			// Sample 5 has an empty time stamp: it gets the sum of the 1000 µs periods before it.
			Assert.Equal(new[] { 0, 1000, 2000, 3000, 4000, 5000 }, data.Time);
			// Scaled values carry floating-point error, so DoubleComparer compares within 1e-9.
			Assert.Equal(new[] { 1.0, 2.0, -0.5, 0.0, 0.1, -327.67 }, data.GetValues(0), new DoubleComparer());
			Assert.Equal(new[] { -0.5, -1.5, 1.0, 0.5, 0.7, 328.17 }, data.GetValues(1), new DoubleComparer());
			Assert.Equal("kV", cfg.GetAnalogChannels()[2].GetUnit());
			Assert.Equal(99.0, data.GetValues(2)[0], 9);
			// Digital channel 0 is TRIP; its flags are read one sample at a time.
			Assert.Equal(new[] { false, false, true, true, true, false }, Enumerable.Range(0, 6).Select(i => data.GetFlags(0)[i]));
			Assert.Equal("CB52a", cfg.GetDigitalChannels()[1].Label);
		}

		[Fact]
		public void BinaryRecordAppliesTimeMultiplierPacksBitsAndMarksInvalidSamples()
		{
			ProfileLoader data = new ProfileLoader(new CfgFile(Path.Combine(DataDir, "rec_binary.cfg")));
			// Raw stamps 0, 500, ... times the multiplier 2.
			Assert.Equal(new[] { 0, 1000, 2000, 3000, 4000, 5000 }, data.Time);
			Assert.Equal(new[] { 1.0, 2.0, -0.5, 0.0, 0.1, -327.67 }, data.GetValues(0), new DoubleComparer());
			// Sample 4 of channel 2 is marked invalid and reads as NaN, while its neighbour still
			// scales normally.
			Assert.True(double.IsNaN(data.GetValues(2)[4]));
			Assert.Equal(49.0, data.GetValues(2)[5], 9);
			Assert.Equal(new[] { true, true, true, false, false, false }, Enumerable.Range(0, 6).Select(i => data.GetFlags(1)[i]));
		}

		[Fact]
		public void AsciiTimeStampsAreScaledBeforeTheyAreComparedWithTheSampleClock()
		{
			// Time multiplier 2: stamp 510 is 1020 µs, past the 1000 µs the sample rate gives.
			string[] stamps = { "0", "510", "1020", "1530", "", "2550" };
			// The last .cfg line becomes the multiplier 2. Field 1 of each data line, the time
			// stamp, is replaced from stamps. So 510 gives 1020 and 2550 gives 5100. The empty
			// fifth stamp gets 4 × 1000 = 4000 from the sample clock, not 3060 + 1000.
			string path = CopyRecord(c => { c[c.Length - 1] = "2"; return c; }, d => d.Select((l, i) => string.Join(",", l.Split(',').Select((f, k) => k == 1 ? stamps[i] : f))).ToArray());
			Assert.Equal(new[] { 0, 1020, 2040, 3060, 4000, 5100 }, new ProfileLoader(new CfgFile(path)).Time);
		}

		[Fact]
		public void CfgWithSeveralRatesGivesThePeriodOfEachSegment()
		{
			string path = CopyRecord(c => c.Take(8).Concat(new[] { "2", "1000,3", "500,6" }).Concat(c.Skip(10)).ToArray(), d => d);
			CfgFile cfg = new CfgFile(path);
			Assert.Equal(new[] { 1000, 1000, 1000, 2000, 2000, 2000 }, Enumerable.Range(0, 6).Select(cfg.GetSamplePeriod));
			// The last segment ends at sample 6, the record's last.
			Assert.Equal(6, cfg.GetLastSamples()[cfg.GetRateCount() - 1]);
		}

		[Fact]
		public void OpenedRecordListsTimeReferenceAndChannels()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_ascii.cfg"));
			SeriesCollection pool = doc.DataPool;
			// The time reference comes first, then the analog channels, then the digital ones, in
			// .cfg order.
			Assert.Equal(new[] { "Time", "IA", "IB", "VA", "TRIP", "CB52a" }, pool.Cast<DataSeries>().Select(s => s.Name));
			Assert.Same(pool[0], pool.Selected);
			Assert.Equal("µs", pool[0].Unit);
			// Every channel uses Time as its reference, and Time itself is selected when the
			// document opens.
			Assert.All(pool.Cast<DataSeries>().Skip(1), s => Assert.Same(pool[0], s.Reference));
			Assert.Equal("A", pool["IA"].Unit);
			Assert.IsType<BitSeries>(pool["TRIP"]);
		}

		[Fact]
		public void DuplicateChannelNameIsRetriedWithKindAndIndex()
		{
			string path = CopyRecord(c => { c[3] = c[3].Replace("IB", "IA"); c[6] = c[6].Replace("CB52a", "TRIP"); return c; }, d => d);
			SeriesDocument doc = Open(path);
			Assert.Equal(new[] { "Time", "IA", "IA_A1", "VA", "TRIP", "TRIP_B1" }, doc.DataPool.Cast<DataSeries>().Select(s => s.Name));
		}

		[Fact]
		public void MalformedDataLineStopsTheRead()
		{
			// With one field fewer than the record's other lines, the third line makes the loader
			// throw instead of returning partial data.
			string path = CopyRecord(c => c, d => { d[2] = "3,2000,-50,50,800,1"; return d; });
			Assert.Throws<MissingFieldException>(() => new ProfileLoader(new CfgFile(path)));
		}

		[Fact]
		public void UnreadableRecordOpenedByTheProgramGivesDocumentExceptionAndNoDocument()
		{
			TestHost.Ensure();
			string path = CopyRecord(c => c.Take(8).ToArray(), d => d);
			int open = AppHost.OpenEditors.Count;
			// Set as File > Open does; a failed open must clear it and add no editor.
			DocumentForm.RecentListPending = true;
			DocumentException e = Assert.Throws<DocumentException>(() => AppHost.OpenFile(path));
			Assert.Equal("rec.cfg: unexpected end of the configuration at line 9.", e.Message);
			Assert.Equal(open, AppHost.OpenEditors.Count);
			Assert.False(DocumentForm.RecentListPending);
		}

		[Fact]
		public void SaveOfARecordOpenedFromCfgAsksForANewName()
		{
			string path = CopyRecord(c => c, d => d);
			byte[] cfg = File.ReadAllBytes(path);
			TestHost.Ensure();
			SeriesDocument doc = (SeriesDocument)AppHost.OpenFile(path);
			// A record opened from .cfg is a copy, so Save asks for a name. Cancelling it must
			// leave the .cfg bytes unchanged.
			Assert.True(doc.IsCopy);
			using (var closer = TestHost.CloseModals(System.Windows.Forms.DialogResult.Cancel))
			{
				doc.Save(false);
				Assert.Equal(1, closer.Closed);
			}
			Assert.Equal(cfg, File.ReadAllBytes(path));
		}

		[Fact]
		public void DpfSaveAndReopenKeepsSeriesReferencesAndValues()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_binary.cfg"));
			// Two new six-sample series of different base types; one value of Y is set so a
			// round-tripped value can be checked.
			NumericalSeries[] made = doc.CreateSeries(6, new[] { new ValueTypeParameter("X", TypeCode.Int16), new ValueTypeParameter("Y", TypeCode.Single) });
			made[1].Data.SetValue(2.5f, 3);
			// A description and a rename, to show that both survive the .dpf write.
			doc.DataPool["IB"].Description = "phase B";
			doc.DataPool["TRIP"].Name = "Trip";
			string dpf = Path.Combine(temp, "saved.dpf");
			DpfFile.Write(dpf, doc);

			SeriesDocument reopened = Open(dpf);
			SeriesCollection a = doc.DataPool, b = reopened.DataPool;
			Assert.Equal(a.Cast<DataSeries>().Select(s => s.Name), b.Cast<DataSeries>().Select(s => s.Name));
			Assert.Equal("Time", b.Selected.Name);
			for (int i = 0; i < a.Count; i++)
			{
				Assert.Equal(a[i].GetType(), b[i].GetType());
				Assert.Equal(a[i].Unit, b[i].Unit);
				Assert.Equal(a[i].Description, b[i].Description);
				// Time has no reference, hence the null-conditional.
				Assert.Equal(a[i].Reference?.Name, b[i].Reference?.Name);
				if (a[i] is BitSeries)
					Assert.Equal(((BitSeries)a[i]).Bits.Cast<bool>(), ((BitSeries)b[i]).Bits.Cast<bool>());
				else
				{
					Assert.Equal(((NumericalSeries)a[i]).BaseType, ((NumericalSeries)b[i]).BaseType);
					Assert.Equal(Values(a[i]), Values(b[i]));
				}
			}
			Assert.Equal(2.5, Values(b["Y"])[3]);
		}

		static T Field<T>(object o, string name)
		{
			// Reads a private instance field declared on the object's own runtime type.
			return (T)o.GetType().GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);
		}

		[Fact]
		public void GridShowsTheSelectedSeriesBesideTheirReference()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_ascii.cfg"));
			var list = Field<System.Windows.Forms.ListView>(doc, "seriesList");
			var grid = Field<System.Windows.Forms.DataGrid>(doc, "dataGrid");
			list.Focus();
			list.Items[1].Selected = true;
			list.Items[4].Selected = true;
			// The grid is rebuilt by a timer 200 ms after the last selection change.
			TestHost.WaitUntil(() => !(grid.DataSource is object[]), 100);
			var rows = (System.Windows.Forms.CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember];
			// Items 1 and 4 are IA and TRIP. Time joins them as their reference, with units in the
			// headers, and TRIP, being digital, has none.
			Assert.Equal(new[] { "Time (µs)", "IA (A)", "TRIP" }, rows.GetItemProperties().Cast<System.ComponentModel.PropertyDescriptor>().Select(p => p.Name));
			Assert.Equal(6, rows.Count);
			// Row 2 holds time 2000, IA -0.5 and TRIP's set bit shown as 1, matching the ASCII
			// record test.
			Assert.Equal(new object[] { 2000, -0.5, 1 }, new[] { grid[2, 0], grid[2, 1], grid[2, 2] });
		}

		/// <summary>Selects the named series in the list and gives the grid's columns once it is rebuilt.</summary>
		static string[] GridColumns(SeriesDocument doc, params string[] names)
		{
			var list = Field<System.Windows.Forms.ListView>(doc, "seriesList");
			var grid = Field<System.Windows.Forms.DataGrid>(doc, "dataGrid");
			// The current source is kept so the wait can notice when the rebuilt one replaces it.
			object shown = grid.DataSource;
			list.Focus();
			foreach (System.Windows.Forms.ListViewItem item in list.Items)
				item.Selected = names.Contains(item.Text);
			TestHost.WaitUntil(() => grid.DataSource != shown, 100);
			var rows = (System.Windows.Forms.CurrencyManager)grid.BindingContext[grid.DataSource, grid.DataMember];
			return rows.GetItemProperties().Cast<System.ComponentModel.PropertyDescriptor>().Select(p => p.Name).ToArray();
		}

		[Fact]
		public void GridShowsTheDefaultReferenceBesideASeriesWithoutOne()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_ascii.cfg"));
			doc.CreateSeries(6, new[] { new ValueTypeParameter("X", TypeCode.Double) });
			// X has no reference, so the grid puts the default reference, Time, beside it.
			Assert.Equal(new[] { "Time (µs)", "X" }, GridColumns(doc, "X"));
		}

		[Fact]
		public void GridWithTheReferenceColumnHiddenShowsASelectedReferenceInItsOwnColumn()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_ascii.cfg"));
			// With the reference column hidden, selecting Time itself still shows it, once, as its
			// own column.
			doc.ShowColumns = false;
			Assert.Equal(new[] { "Time (µs)", "IA (A)" }, GridColumns(doc, "Time", "IA"));
		}

		[Fact]
		public void GridShowsTheColumnsOfARecordWithoutSamples()
		{
			string path = CopyRecord(c => { c[9] = "1000,0"; return c; }, d => new string[0]);
			SeriesDocument doc = Open(path);
			Assert.Equal(new[] { "Time (µs)", "IA (A)" }, GridColumns(doc, "IA"));
			var grid = Field<System.Windows.Forms.DataGrid>(doc, "dataGrid");
			Assert.Equal(0, grid.BindingContext[grid.DataSource, grid.DataMember].Count);
		}

		[Fact]
		public void ClearedPoolKeepsTheListColumnsForTheSeriesAddedAfter()
		{
			SeriesDocument doc = Open(Path.Combine(DataDir, "rec_ascii.cfg"));
			var list = Field<System.Windows.Forms.ListView>(doc, "seriesList");
			int columns = list.Columns.Count;
			// Clearing the pool must not drop the list's columns; the added series still fills
			// name, type and length sub-items.
			doc.DataPool.Clear();
			doc.DataPool.Add(new NumericalSeries("X", new double[3]));
			Assert.Equal(columns, list.Columns.Count);
			Assert.Equal(new[] { "X", "", "Double", "3" }, list.Items.Cast<System.Windows.Forms.ListViewItem>().Single().SubItems.Cast<System.Windows.Forms.ListViewItem.ListViewSubItem>().Take(4).Select(s => s.Text));
		}

		[Fact]
		public void BinaryRecordSkipsARecordOutsideTheSampleRange()
		{
			// A record numbered 99 of a 6-sample record sits between samples 3 and 4.
			string cfg = Path.Combine(temp, "rec.cfg");
			File.Copy(Path.Combine(DataDir, "rec_binary.cfg"), cfg);
			byte[] dat = File.ReadAllBytes(Path.Combine(DataDir, "rec_binary.dat"));
			byte[] stray = { 99, 0, 0, 0, 15, 39, 0, 0, 1, 0, 2, 0, 3, 0, 0, 0 };
			// The stray record goes in after the first 48 bytes. Times, values and flags must
			// still match the unmodified binary record.
			File.WriteAllBytes(Path.ChangeExtension(cfg, ".dat"), dat.Take(48).Concat(stray).Concat(dat.Skip(48)).ToArray());
			ProfileLoader data = new ProfileLoader(new CfgFile(cfg));
			Assert.Equal(new[] { 0, 1000, 2000, 3000, 4000, 5000 }, data.Time);
			Assert.Equal(new[] { 1.0, 2.0, -0.5, 0.0, 0.1, -327.67 }, data.GetValues(0), new DoubleComparer());
			Assert.Equal(new[] { true, true, true, false, false, false }, Enumerable.Range(0, 6).Select(i => data.GetFlags(1)[i]));
		}

		class DoubleComparer : System.Collections.Generic.IEqualityComparer<double>
		{
			public bool Equals(double x, double y) { return Math.Abs(x - y) < 1e-9; }
			/// <summary>
			/// A constant hash lets values that are equal within tolerance share a bucket; Equals
			/// alone decides.
			/// </summary>
			public int GetHashCode(double x) { return 0; }
		}
	}
}
