/*
 * Base for one channel of series data. Subclasses supply the storage, its length, cloning and
 * binary writing, while this class keeps the name, description, unit and an optional reference
 * series, raising an event after each change. A NameChanged handler can veto a new name by
 * throwing ArgumentException, which restores the old one. The Reference setter refuses a value
 * whose chain would loop back to this series, so the chain can be walked to its end. The Length
 * setter only validates; the stored length is handled through DataLength.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml.Serialization;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
  public abstract class DataSeries
  {
    /// <summary>
    /// Read by the Length setter. When true, a request for a different positive length returns
    /// without error instead of throwing InvalidOperationException.
    /// </summary>
    internal static bool allowLengthChange;

    /// <summary>
    /// Internal so subclass constructors such as the one in BitSeries can set the name directly,
    /// bypassing the empty-name check and the NameChanged event of the Name setter.
    /// </summary>
    internal string seriesName;

    private EventHandler nameChangedHandler;
    private EventHandler descriptionChangedHandler;
    private string description;
    private EventHandler unitChangedHandler;
    private string unit;
    private EventHandler lengthChangedHandler;
    internal NumericalSeries referenceSeries;
    private EventHandler referenceChangedHandler;
    private EventHandler dataChangedHandler;

    internal abstract object DataHolder { get; }

    internal abstract int DataLength { get; set; }

    public abstract DataSeries Clone();

    public abstract void WriteData(BinaryWriter writer);

    public event EventHandler NameChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.nameChangedHandler += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.nameChangedHandler -= value;
      }
    }

    [ParenthesizePropertyName(true)]
    [MergableProperty(false)]
    public string Name
    {
      get { return this.seriesName; }
      set
      {
        // Assigning the current name again does nothing: it is not validated and no event fires.
        bool changed = this.seriesName != value;

        if (changed)
        {
          if (TextUtil.IsEmpty(value))
          {
            throw new ArgumentException("The name cannot be an empty string.");
          }

          // The old name is kept so it can be restored when a handler throws ArgumentException,
          // before that exception is rethrown. Other exception types leave the new name in place.
          string old = this.seriesName;
          this.seriesName = value;

          try
          {
            if (this.nameChangedHandler != null)
            {
              this.nameChangedHandler(this, EventArgs.Empty);
            }
          }
          catch (ArgumentException)
          {
            this.seriesName = old;
            throw;
          }
        }
      }
    }

    public event EventHandler DescriptionChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.descriptionChangedHandler += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.descriptionChangedHandler -= value;
      }
    }

    public string Description
    {
      get { return this.description; }
      set
      {
        this.description = value;

        if (this.descriptionChangedHandler != null)
        {
          this.descriptionChangedHandler(this, EventArgs.Empty);
        }
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddUnitChanged(EventHandler value)
    {
      this.unitChangedHandler += value;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveUnitChanged(EventHandler value)
    {
      this.unitChangedHandler -= value;
    }

    public string Unit
    {
      get { return this.unit; }
      set
      {
        this.unit = value;

        if (this.unitChangedHandler != null)
        {
          this.unitChangedHandler(this, EventArgs.Empty);
        }
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void AddLengthChanged(EventHandler value)
    {
      this.lengthChangedHandler += value;
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public void RemoveLengthChanged(EventHandler value)
    {
      this.lengthChangedHandler -= value;
    }

    [TypeConverter(typeof(SeriesLengthConverter))]
    public int Length
    {
      get { return this.DataLength; }
      set
      {
        // Zero or a negative value throws ArgumentOutOfRangeException. An equal positive value is
        // accepted silently. A different positive value returns only when allowLengthChange is set
        // and otherwise throws. No branch stores the value. For example, with a length of 100,
        // setting 50 throws InvalidOperationException unless allowLengthChange is true.
        if (value > 0)
        {
          if (value != this.Length)
          {
            if (allowLengthChange)
            {
              return;
            }

            throw new InvalidOperationException();
          }
        }
        else
        {
          throw new ArgumentOutOfRangeException("value");
        }
      }
    }

    /// <summary>
    /// Raises the event registered through AddLengthChanged. It is protected internal so code that
    /// resizes through DataLength can notify listeners, because the Length setter never raises it.
    /// </summary>
    protected internal void OnLengthChanged()
    {
      if (this.lengthChangedHandler != null)
      {
        this.lengthChangedHandler(this, EventArgs.Empty);
      }
    }

    public event EventHandler ReferenceChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.referenceChangedHandler += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.referenceChangedHandler -= value;
      }
    }

    [TypeConverter(typeof(SeriesReferenceConverter))]
    public NumericalSeries Reference
    {
      get { return this.referenceSeries; }
      set
      {
        // The checks run in order: a self reference, then a length that differs from a non-null
        // value's length, then a loop through the new value's chain. Null clears the reference and
        // passes every check.
        if (value != this.referenceSeries)
        {
          if (value == this)
          {
            throw new ArgumentException("Self-referencing is not permitted.");
          }
          else if ((value != null) && (value.Length != this.Length))
          {
            throw new ArgumentOutOfRangeException();
          }
          else if (CreatesCircularReference(value))
          {
            throw new ArgumentException("The specified value creates a circular reference.");
          }

          this.referenceSeries = value;

          if (this.referenceChangedHandler != null)
          {
            this.referenceChangedHandler(this, EventArgs.Empty);
          }
        }
      }
    }

    internal bool CreatesCircularReference(NumericalSeries value)
    {
      if (value == null)
      {
        return false;
      }

      // Follows the Reference chain from the candidate; if any link points back to this series,
      // accepting the candidate would close a loop. For example, if B refers to A, setting
      // A.Reference to B finds that B.Reference is A and returns true.
      for (DataSeries s = value; s.Reference != null; s = s.Reference)
      {
        if (s.Reference == this)
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Walks the Reference links until one is null and returns that last series, or this series
    /// when it has no reference. It relies on the chain having no loop, since a loop would never
    /// end.
    /// </summary>
    internal DataSeries GetRootSeries()
    {
      DataSeries s = this;

      for (; s.Reference != null; s = s.Reference)
      {

      }

      return s;
    }

    /// <summary>
    /// Without a unit the title is just the name. Otherwise the name and unit are placed into a
    /// localized format string.
    /// </summary>
    internal string GetAxisTitle()
    {
      if (TextUtil.IsEmpty(this.unit))
      {
        return this.Name;
      }

      return string.Format(PwrsStrings.GetString("Dpf.AxisTitleFormat"), seriesName, unit);
    }

    public override string ToString()
    {
      return this.Name;
    }

    /// <summary>
    /// Copies only the description and unit. The clone in BitSeries passes the name to its
    /// constructor and leaves the reference unset.
    /// </summary>
    internal void CopyMetadataFrom(DataSeries src)
    {
      this.description = src.description;
      this.unit = src.unit;
    }

    internal event EventHandler DataChanged
    {
      [MethodImpl(MethodImplOptions.Synchronized)]
      add
      {
        this.dataChangedHandler += value;
      }
      [MethodImpl(MethodImplOptions.Synchronized)]
      remove
      {
        this.dataChangedHandler -= value;
      }
    }

    /// <summary>
    /// Raises DataChanged; it is virtual, so a subclass can extend it.
    /// </summary>
    internal virtual void OnDataChanged()
    {
      if (this.dataChangedHandler != null)
      {
        this.dataChangedHandler(this, EventArgs.Empty);
      }
    }

    [Browsable(false)]
    public virtual bool CanPersistData
    {
      get { return true; }
    }
  }
}
