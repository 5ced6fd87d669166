/*
 * Converts between a SeriesDocument's data pool and the XML ProjectDocument of a .dpf project,
 * storing each series' samples as a binary blob inside its DataSeriesInfo. Read rebuilds a
 * BitSeries or NumericalSeries from each entry, adds them all to the pool, then makes a second
 * pass to restore references by name and the selected default reference. Write does the reverse in
 * pool order. In both directions an entry's position in the project matches the series' position
 * in the array being built.
 */
using System;
using System.Collections;
using System.IO;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Reads and writes .dpf projects through static methods; the private constructor blocks
	/// instances.
	/// </summary>
	internal sealed class DpfFile
	{
		private DpfFile()
		{
		}
		internal static ProjectDocument Create(string s, object o)
		{
			return null;
		}

		/// <summary>
		/// Loads the series of a .dpf project into the document pool, then restores the
		/// references by name and the default reference.
		/// </summary>
		internal static void Read(string fileName, SeriesDocument doc)
		{
			ProjectDocument project = ProjectDocument.Load(fileName);
			// A null project or series list returns before anything is added to the pool.
			if (project == null || project.Series == null)
			{
				return;
			}
			SeriesCollection pool = doc.DataPool;
			DataSeries[] series = new DataSeries[project.Series.Length];
			// Updating mode covers all additions and is released in finally, so a failure while
			// parsing still ends it; series added before the failure stay in the pool.
			doc.SetUpdating(true);
			try
			{
				for (int i = 0; i < series.Length; i++)
				{
					DataSeriesInfo info = (DataSeriesInfo)project.Series[i];
					// A missing data blob is read as an empty stream.
					using (BinaryReader reader = new BinaryReader(new MemoryStream(info.Data != null ? info.Data : new byte[0])))
					{
						if (info.Bits)
						{
							// A zero length never touches the reader and gives an empty array of
							// the stored kind.
							series[i] = new BitSeries(info.Caption, info.Length > 0 ? ArrayUtil.ReadBitArray(reader, info.Length) : new BitArray(0));
						}
						else
						{
							series[i] = new NumericalSeries(info.Caption, info.Length > 0 ? ArrayUtil.ReadArray(reader, info.DataType, info.Length) : ArrayUtil.CreateArray(info.DataType, 0));
							series[i].Unit = info.Unit;
						}
					}
					series[i].Description = info.Description;
					pool.Add(series[i]);
				}
				// References are resolved only after every series is in the pool, so an entry may
				// name a series stored later in the file.
				for (int i = 0; i < series.Length; i++)
				{
					DataSeriesInfo info = (DataSeriesInfo)project.Series[i];
					if (info.Reference != null)
					{
						series[i].Reference = pool.FindNumericalByName(info.Reference);
					}
					if (info.DefaultReference)
					{
						// The as-cast gives null for a series that is not a NumericalSeries; if
						// several entries are flagged, the last one wins.
						pool.Selected = series[i] as NumericalSeries;
					}
				}
			}
			finally
			{
				doc.SetUpdating(false);
			}
		}

		/// <summary>
		/// Writes the pool as a .dpf project: the <see cref="ProjectDocument"/> XML with one
		/// <see cref="DataSeriesInfo"/> per series in pool order.
		/// </summary>
		internal static void Write(string fileName, SeriesDocument doc)
		{
			SeriesCollection pool = doc.DataPool;
			// Each slot is filled with a DataSeriesInfo, the type Read casts the entries back to.
			AnalyzerParameter[] infos = new AnalyzerParameter[pool.Count];
			for (int i = 0; i < infos.Length; i++)
			{
				DataSeries series = pool[i];
				NumericalSeries numerical = series as NumericalSeries;
				DataSeriesInfo info = new DataSeriesInfo();
				info.Caption = series.Name;
				info.Index = i;
				info.Length = series.Length;
				info.Bits = series is BitSeries;
				// A series without a numeric base type is stored with TypeCode.Boolean.
				info.DataType = numerical != null ? numerical.BaseType : TypeCode.Boolean;
				info.Unit = series.Unit;
				info.Description = series.Description;
				info.Reference = series.Reference != null ? series.Reference.Name : null;
				// Only a numerical series that is the pool's current selection is flagged, which
				// Read restores through Selected.
				info.DefaultReference = numerical != null && numerical == pool.Selected;
				using (MemoryStream stream = new MemoryStream())
				{
					BinaryWriter writer = new BinaryWriter(stream);
					series.WriteData(writer);
					// Flushing before ToArray makes sure every byte written by the series is in
					// the blob.
					writer.Flush();
					info.Data = stream.ToArray();
				}
				infos[i] = info;
			}
			ProjectDocument project = new ProjectDocument();
			// A file named run.dpf gets the label "run".
			project.Label = Path.GetFileNameWithoutExtension(fileName);
			project.Series = infos;
			ObjectStorage.WriteXmlFile(project, fileName);
		}
	}
}
