/*
 * Holds one comma-separated record made of a line number, label, source, detail and enabled flag.
 * The string constructor parses such a line, and ToString writes it back in the same field order
 * with the flag as 1 or 0. The type converter lets a property grid expand an entry into its
 * editable properties. Number has no setter, so only parsing fills it.
 */
using System;
using System.ComponentModel;
using System.Xml.Serialization;


namespace App.Lab.PowerSystems
{
  [TypeConverter(typeof(ExpandableObjectConverter))]
  public class CsvEntry
  {
    internal int lineNumber;
    private string label;
    private string source;
    private string detail;
    private bool enabled;

    public CsvEntry()
    {

    }

    public CsvEntry(string line)
    {
      // Fields are read by position. For example, "3,Trip,CB1,Main,1" gives number 3, label
      // "Trip", source "CB1", detail "Main" and enabled true. A line with fewer than five fields
      // keeps the fields read before the missing one and leaves the rest at their defaults.
      string[] list = line.Split(',');

      try
      {
        this.lineNumber = int.Parse(list[0]);
        this.label = list[1].Trim();
        this.source = list[2].Trim();
        this.detail = list[3].Trim();
        this.enabled = int.Parse(list[4]) != 0;
      }
      catch (IndexOutOfRangeException)
      { }
    }

    /// <summary>
    /// Returns the string representation of this instance.
    /// </summary>
    /// <returns>The string representation of this instance.</returns>
    public override string ToString()
    {
      return string.Join(",", new string[]{
        this.lineNumber.ToString(),
        this.label,
        this.source,
        this.detail,
        (this.enabled ? "1" : "0")
      });
    }

    public int Number
    {
      get { return this.lineNumber; }
    }

    [ParenthesizePropertyName(true)]
    public string Label
    {
      get { return this.label; }
      set { this.label = value; }
    }

    public string Source
    {
      get { return this.source; }
      set { this.source = value; }
    }

    public string Detail
    {
      get { return this.detail; }
      set { this.detail = value; }
    }

    [DefaultValue(false)]
    public bool Enabled
    {
      get { return this.enabled; }
      set { this.enabled = value; }
    }
  }
}
