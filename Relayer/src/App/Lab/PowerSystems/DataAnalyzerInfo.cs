/*
 * Pairs an analyzer type description with a lazily created instance. The first read of Analyzer
 * builds it through CreateInstance and caches it, and SetAnalyzer replaces it.
 */
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
  public class DataAnalyzerInfo : TypeInfo
  {
    private DataAnalyzer dataAnalyzer;

    public DataAnalyzer Analyzer
    {
      get
      {
        if (this.dataAnalyzer == null)
        {
          this.dataAnalyzer = CreateInstance() as DataAnalyzer;
        }

        return this.dataAnalyzer;
      }
    }

    internal void SetAnalyzer(DataAnalyzer analyzer)
    {
      this.dataAnalyzer = analyzer;
    }
  }
}
