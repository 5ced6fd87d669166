/*
 * Loads and saves the list of registered analyzers as one XML file in the data folder under the
 * application's startup path, with each entry written as an Analyzer element. Save overwrites that
 * file.
 */
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using Workbench.Lab;


namespace App.Lab.PowerSystems
{
  public class DataAnalyzerCollection
  {
    private static string filePath = Path.Combine(Application.StartupPath, "data\\DataAnalyzers.xml");

    private DataAnalyzerInfo[] analyzers;

    [XmlElement("Analyzer", typeof(DataAnalyzerInfo))]
    public DataAnalyzerInfo[] Analyzers
    {
      get { return this.analyzers; }
      set { this.analyzers = value; }
    }

    public DataAnalyzerCollection()
    {

    }

    internal static DataAnalyzerCollection Load()
    {
      if (File.Exists(DataAnalyzerCollection.filePath))
      {
        return ObjectStorage.ReadXmlFile(DataAnalyzerCollection.filePath, typeof(DataAnalyzerCollection)) as DataAnalyzerCollection;
      }

      // A missing file gives null, not an empty collection, so callers check before reading
      // Analyzers.
      return null;
    }

    internal void Save()
    {
      ObjectStorage.WriteXmlFile(this, DataAnalyzerCollection.filePath);
    }
  }
}
