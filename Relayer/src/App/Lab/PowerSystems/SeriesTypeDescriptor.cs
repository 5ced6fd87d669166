/*
 * Makes one row of a grid of series look like an object with one property per column, so a data
 * grid can bind to it through ICustomTypeDescriptor. One descriptor serves every row: the grid
 * sets RowIndex, and each property descriptor reads or writes element RowIndex of its series'
 * array when it is called. Numerical series get SeriesPropertyDescriptor, bit series
 * BitSeriesPropertyDescriptor, and an optional read-only Index column comes first. ColumnCount,
 * GetColumns and GetProperties must agree on which series get a column and where the reference
 * goes, or the descriptor array and the column list fall out of step.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;


namespace App.Lab.PowerSystems
{
  /// <summary>
  /// Presents one grid row as properties: an optional index column, the optional reference column,
  /// then each series except the reference.
  /// </summary>
  public class SeriesTypeDescriptor : ICustomTypeDescriptor
  {
    /// <summary>
    /// Binds a column to a NumericalSeries' Data array; values are the boxed elements of that
    /// array.
    /// </summary>
    private class SeriesPropertyDescriptor : DefaultPropertyDescriptor
    {
      private NumericalSeries series;

      /// <summary>
      /// base(series.Name) runs first, so a null series fails there with NullReferenceException
      /// before this check.
      /// </summary>
      public SeriesPropertyDescriptor(NumericalSeries series)
        : base(series.Name)
      {
        if (series == null)
        {
          throw new ArgumentNullException("series");
        }

        this.series = series;
      }

      public override object GetValue(object component)
      {
        SeriesTypeDescriptor desc = component as SeriesTypeDescriptor;

        if (desc != null)
        {
          // A RowIndex outside the array throws from Array.GetValue.
          return this.series.Data.GetValue(desc.RowIndex);
        }

        return null;
      }

      public override Type PropertyType
      {
        // The element type of the array, so an empty series reports it too.
        get { return series.Data.GetType().GetElementType(); }
      }

      public override void SetValue(object component, object value)
      {
        SeriesTypeDescriptor desc = component as SeriesTypeDescriptor;

        if (desc != null)
        {
          // A value that cannot be stored as the element type throws from Array.SetValue before
          // OnDataChanged is raised.
          this.series.Data.SetValue(value, desc.RowIndex);
          series.OnDataChanged();
        }
      }

      /// <summary>
      /// A series "IA" with unit "A" is named "IA (A)"; an empty unit leaves the plain name.
      /// </summary>
      public override string Name
      {
        get
        {
          if (!Workbench.Lab.TextUtil.IsEmpty(series.Unit))
          {
            return string.Format("{0} ({1})", series.Name, series.Unit);
          }

          return series.Name;
        }
      }
    }

    private class BitSeriesPropertyDescriptor : DefaultPropertyDescriptor
    {
      private BitSeries bitSeries;

      public BitSeriesPropertyDescriptor(BitSeries bitSeries)
        : base(bitSeries.Name)
      {
        if (bitSeries == null)
        {
          throw new ArgumentNullException("bitSeries");
        }

        this.bitSeries = bitSeries;
      }

      public override object GetValue(object component)
      {
        SeriesTypeDescriptor desc = component as SeriesTypeDescriptor;

        if (desc != null)
        {
          // Bits are shown and edited as 0 or 1 integers.
          return (this.bitSeries.Bits.Get(desc.RowIndex) ? 1 : 0);
        }

        return null;
      }

      public override Type PropertyType
      {
        get { return typeof(int); }
      }

      public override void SetValue(object component, object value)
      {
        SeriesTypeDescriptor desc = component as SeriesTypeDescriptor;

        if (desc != null)
        {
          // The value is unboxed as int, so the grid must pass an int; any nonzero value sets the
          // bit.
          this.bitSeries.Bits.Set(desc.RowIndex, ((int)value != 0));
        }
      }

      /// <summary>
      /// The display name is the plain series name, with no unit.
      /// </summary>
      public override string DisplayName
      {
        get { return this.bitSeries.Name; }
      }
    }

    private class IndexPropertyDescriptor : PropertyDescriptor
    {
      public IndexPropertyDescriptor()
        : base("Index", new Attribute[0])
      {

      }

      public override bool CanResetValue(object component)
      {
        return false;
      }

      public override Type ComponentType
      {
        get { return typeof(SeriesTypeDescriptor); }
      }

      public override object GetValue(object component)
      {
        SeriesTypeDescriptor desc = component as SeriesTypeDescriptor;

        if (desc != null)
        {
          // Row 5 gives "[5]"; the char and the string concatenate into a string.
          return '[' + desc.RowIndex.ToString() + ']';
        }

        return null;
      }

      public override bool IsReadOnly
      {
        get { return true; }
      }

      public override Type PropertyType
      {
        get { return typeof(string); }
      }

      public override void ResetValue(object component)
      {
        throw new NotSupportedException();
      }

      public override void SetValue(object component, object value)
      {
        throw new NotSupportedException();
      }

      public override bool ShouldSerializeValue(object component)
      {
        return false;
      }

      public override string DisplayName
      {
        get
        {
          return "Index";
        }
      }
    }

    /// <summary>
    /// series are the data columns in display order; reference may or may not be one of them.
    /// </summary>
    private DataSeries[] series;
    private App.Lab.PowerSystems.NumericalSeries reference;
    /// <summary>
    /// Set by the grid for each row; every property descriptor reads it at the moment of the call.
    /// </summary>
    private int rowIndex;
    private bool showIndexColumn;
    private bool showReferenceColumn;

    public SeriesTypeDescriptor(DataSeries[] series, App.Lab.PowerSystems.NumericalSeries reference, bool showIndexColumn, bool showReferenceColumn)
    {
      if (series == null)
      {
        throw new ArgumentNullException("series");
      }

      this.series = series;
      this.reference = reference;

      this.showIndexColumn = showIndexColumn;
      this.showReferenceColumn = showReferenceColumn;
    }

    internal int RowIndex
    {
      get { return this.rowIndex; }
      set { this.rowIndex = value; }
    }

    internal int ColumnCount
    {
      get
      {
        // When the reference is one of the series, it already has a column and is not added again.
        bool refInArray = Array.IndexOf(this.series, this.reference) >= 0;
        bool addRef = ((this.reference != null) && (!refInArray) && this.showReferenceColumn);

        // With series {IA, IB}, a reference T not among them and its column shown, the count is 3;
        // with T among them it is 2.
        return this.series.Length + (addRef ? 1 : 0);
      }
    }

    internal DataSeries[] GetColumns()
    {
      DataSeries[] allSeries = new DataSeries[this.ColumnCount];

      // pos is 1 only when an extra reference column is added, and then the reference goes first.
      int pos = allSeries.Length - this.series.Length;
      // Copying at offset pos leaves slot 0 free for the reference when one is added.
      this.series.CopyTo(allSeries, pos);

      if (pos == 1)
      {
        allSeries[0] = this.reference;
      }

      return allSeries;
    }

    internal App.Lab.PowerSystems.NumericalSeries Reference
    {
      get { return this.reference; }
    }

    #region ICustomTypeDescriptor Members

    /// <summary>
    /// Only the properties carry meaning: attributes and events are empty, and the class name,
    /// component name, converter, editor and defaults are all null.
    /// </summary>
    public AttributeCollection GetAttributes()
    {
      return new AttributeCollection(new Attribute[0]);
    }

    public string GetClassName()
    {
      return null;
    }

    public string GetComponentName()
    {
      return null;
    }

    public TypeConverter GetConverter()
    {
      return null;
    }

    public EventDescriptor GetDefaultEvent()
    {
      return null;
    }

    public PropertyDescriptor GetDefaultProperty()
    {
      return null;
    }

    public object GetEditor(Type editorBaseType)
    {
      return null;
    }

    public EventDescriptorCollection GetEvents(Attribute[] attributes)
    {
      return this.GetEvents();
    }

    public EventDescriptorCollection GetEvents()
    {
      return new EventDescriptorCollection(new EventDescriptor[0]);
    }

    /// <summary>
    /// The attribute filter is ignored; the same columns are returned.
    /// </summary>
    public PropertyDescriptorCollection GetProperties(Attribute[] attributes)
    {
      return this.GetProperties();
    }

    public PropertyDescriptorCollection GetProperties()
    {
      // The reference is added right after the index column when shown; the loop below then skips
      // it if it is also among the series, so the filled slots match ColumnCount in every case,
      // including a null reference.
      PropertyDescriptor[] procDescs = new PropertyDescriptor[this.ColumnCount + ((this.showIndexColumn ? 1 : 0))];

      int pos = 0;

      if (this.showIndexColumn)
      {
        procDescs[0] = new IndexPropertyDescriptor();
        pos = 1;
      }

      if ((this.reference != null) && (this.showReferenceColumn))
      {
        // The reference is always a NumericalSeries, so its column always uses
        // SeriesPropertyDescriptor.
        procDescs[pos] = new SeriesPropertyDescriptor(reference);
        pos++;
      }

      for (int i = 0; i < this.series.Length; ++i)
      {
        DataSeries dol = this.series[i];

        // The reference is skipped here only when it was added above; with its column hidden, a
        // reference among the series keeps its own column, as ColumnCount counts it.
        if (dol != this.reference || !this.showReferenceColumn)
        {

          NumericalSeries numSer = dol as NumericalSeries;
          BitSeries bitSer = dol as BitSeries;

          if (numSer != null)
          {
              procDescs[pos] = new SeriesPropertyDescriptor(numSer);
          }
          else if (bitSer != null)
          {
              procDescs[pos] = new BitSeriesPropertyDescriptor(bitSer);
          }

          // A series of neither kind leaves its slot null, as pos still advances.
          pos++;
        }
      }

      return new PropertyDescriptorCollection(procDescs);
    }

    /// <summary>
    /// Every descriptor receives this row object as component, which GetValue and SetValue cast
    /// back to read RowIndex.
    /// </summary>
    public object GetPropertyOwner(PropertyDescriptor pd)
    {
      return this;
    }

    #endregion

    /// <summary>
    /// Shared base of the editable series columns: no reset, nothing serialized, and the component
    /// is always a SeriesTypeDescriptor row.
    /// </summary>
    private abstract class DefaultPropertyDescriptor : PropertyDescriptor
    {
      protected DefaultPropertyDescriptor(string name)
        : base(name, new Attribute[0])
      {

      }

      public override bool CanResetValue(object component)
      {
        return false;
      }

      public override Type ComponentType
      {
        get { return typeof(SeriesTypeDescriptor); }
      }

      public override bool IsReadOnly
      {
        get { return false; }
      }

      public override void ResetValue(object component)
      {
        // no op
      }

      public override bool ShouldSerializeValue(object component)
      {
        return false;
      }
    }
  }
}
