using System.Xml.Serialization;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Contains project information, usually read from a file.
	/// </summary>
	public class ProjectDocument
	{
		/// <summary>
		/// Gets or sets the label.
		/// </summary>
		[XmlAttribute]
		public string Label
		{
			get
			{
				return label;
			}
			set
			{
				label = value;
			}
		}
		
		/// <summary>
		/// Gets or sets the information for each individual series.
		/// </summary>
		[XmlArrayItem("Series", typeof (DataSeriesInfo))]
		public AnalyzerParameter[] Series
		{
			get
			{
				return seriesInfo;
			}
			set
			{
				seriesInfo = value;
			}
		}
		
		/// <summary>
		/// Elements are typed AnalyzerParameter but are serialized as "Series" items of type
		/// DataSeriesInfo, so each element must be a DataSeriesInfo to be written.
		/// </summary>
		private AnalyzerParameter[] seriesInfo;
		
		/// <summary>
		/// Loads project information from the specified file.
		/// </summary>
		public static ProjectDocument Load(string fileName)
		{
			// The cast yields null when the file does not hold a ProjectDocument, so callers must
			// check the result for null.
			return ObjectStorage.ReadXmlFile(fileName, typeof (ProjectDocument)) as ProjectDocument;
		}
		
		private string label = "";
	}
}
