/*
 * Presents a group of series as a fixed-size list of rows for data binding; every method that
 * would add, remove or replace a row throws NotSupportedException. All rows share one
 * SeriesTypeDescriptor. The indexer moves its RowIndex and returns that same object, so each row
 * read replaces the position of the one before. The row count is the shortest length among the
 * series and the given reference. GetItemProperties supplies the shared row's properties as the
 * list's columns.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
  internal class SeriesRowCollection : IList, System.ComponentModel.ITypedList
  {
    private SeriesTypeDescriptor defaultRow;
    private DataSeries[] series;
    private NumericalSeries reference;
    private int rowCount;

    public SeriesRowCollection(DataSeries[] series, NumericalSeries reference, bool showIndexColumn, bool showReferenceColumn)
    {
      // A null or empty array is rejected, because both the row count and the shared row need at
      // least one series.
      if (ArrayUtil.IsNullOrEmpty(series))
      {
        throw new ArgumentNullException("series");
      }

      this.series = series;
      this.reference = reference;

      bool same = true;

      NumericalSeries refSeries = null;
      // The count starts at int.MaxValue so the first length seen wins, then shrinks to the
      // shortest one. For example, a reference of 200 and series of 150 and 180 give 150 rows.
      int count = int.MaxValue;

      if (this.reference != null)
      {
        count = this.reference.Length;
      }

      // The variable same stays true only when the first series has a reference and every later
      // series has that same reference. In that case the shared row uses the common reference
      // instead of the one passed in.
      for (int i = 0; i < this.series.Length; i++)
      {
        if (i == 0)
        {
          refSeries = this.series[0].Reference;
          same = (refSeries != null);
        }
        else if (this.series[i].Reference != refSeries)
        {
          same = false;
        }
        else if (this.series[i].Reference == null)
        {
          same = false;
        }

        int len = this.series[i].Length;

        if (count > len)
        {
          count = len;
        }
      }

      this.rowCount = count;

      if (!same)
      {
        this.defaultRow = new SeriesTypeDescriptor(series, reference, showIndexColumn, showReferenceColumn);
      }
      else
      {
        this.defaultRow = new SeriesTypeDescriptor(series, refSeries, showIndexColumn, showReferenceColumn);
      }
    }

    internal SeriesTypeDescriptor DefaultRow
    {
      get { return this.defaultRow; }
    }
    
    #region IList implementation

    public int Add(object value)
    {
      throw new NotSupportedException();
    }

    public void Clear()
    {
      throw new NotSupportedException();
    }

    public bool Contains(object value)
    {
      throw new NotSupportedException();
    }

    public int IndexOf(object value)
    {
      throw new NotSupportedException();
    }

    public void Insert(int index, object value)
    {
      throw new NotSupportedException();
    }

    public bool IsFixedSize
    {
      get { return true; }
    }

    public bool IsReadOnly
    {
      get { return false; }
    }

    public void Remove(object value)
    {
      throw new NotSupportedException();
    }

    public void RemoveAt(int index)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Every index returns the one shared descriptor, repositioned, so a caller that keeps a row
    /// must read its values before requesting another.
    /// </summary>
    public object this[int index]
    {
      get
      {
        this.defaultRow.RowIndex = index;

        return this.defaultRow;
      }
      set
      {
        throw new NotSupportedException();
      }
    }

    #endregion

    #region ICollection implementation

    public void CopyTo(Array array, int index)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// The count is fixed at construction, so later length changes in the series are not reflected.
    /// </summary>
    public int Count
    {
      get { return this.rowCount; }
    }

    public bool IsSynchronized
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    public object SyncRoot
    {
      get { throw new Exception("The method or operation is not implemented."); }
    }

    #endregion

    #region ITypedList implementation

    // The columns of the shared row, which .NET binding takes from the first row itself; Mono's
    // binding asks the list, by type, and would find none.
    public System.ComponentModel.PropertyDescriptorCollection GetItemProperties(System.ComponentModel.PropertyDescriptor[] listAccessors)
    {
      return this.defaultRow.GetProperties();
    }

    public string GetListName(System.ComponentModel.PropertyDescriptor[] listAccessors)
    {
      return string.Empty;
    }

    #endregion

    #region IEnumerable implementation

    public IEnumerator GetEnumerator()
    {
      throw new Exception("The method or operation is not implemented.");
    }

    #endregion
  }
}
