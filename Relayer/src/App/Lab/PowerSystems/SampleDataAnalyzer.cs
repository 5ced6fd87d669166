/*
 * A DataAnalyzer subclass that adds only a public parameterless constructor.
 */
using System.Xml.Serialization;
using System.Windows.Forms;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
  public class SampleDataAnalyzer : DataAnalyzer
  {
    public SampleDataAnalyzer()
    {

    }
  }
}
