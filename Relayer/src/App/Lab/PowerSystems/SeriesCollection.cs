using System;
using System.Collections;
using System.Runtime.CompilerServices;
using Workbench.Lab;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Represents a set of <c>DataSeries</c> instances.
	/// </summary>
	public class SeriesCollection : CollectionBase
	{
		private NumericalSeries selected;
		private bool removing;
		private EventHandler dataChanged;

		#region Public Interface
		/// <summary>
		/// Gets or sets the selected numerical series. The value must belong to the collection
		/// or be <c>null</c>.
		/// </summary>
		public NumericalSeries Selected
		{
			get
			{
				return this.selected;
			}
			set
			{
				// Only members or null are accepted. The event fires even when the new value
				// equals the old one, and its argument carries the previous selection.
				if (value == null || base.InnerList.Contains(value))
				{
					NumericalSeries old = this.selected;
					this.selected = value;
					if (this.SelectedChanged != null)
					{
						this.SelectedChanged(this, new SeriesEventArgs(old));
					}
				}
				else
				{
					throw new ArgumentException("Argument does not belong to collection.");
				}
			}
		}

		internal ArrayList InternalList
		{
			get
			{
				return this.InnerList;
			}
		}

		/// <summary>
		/// Calls <c>List.Add</c> internally to add an item to the collection.
		/// </summary>
		/// <param name="value">The <c>DataSeries</c> object to add to the collection.</param>
		/// <returns>The position into which the new element was inserted. This is the <c>Count</c>-1.</returns>
		public int Add(DataSeries value)
		{
			return List.Add(value);
		}

		/// <summary>
		/// Calls <c>List.Remove</c> internally to remove an item from the collection.
		/// </summary>
		/// <param name="value">The waveform object to be removed from the collection.</param>
		public void Remove(DataSeries value)
		{
			// The flag switches off the name checks in OnValidate, because a series being removed
			// would otherwise match its own name.
			this.removing = true;
			List.Remove(value);
			this.removing = false;
		}

		/// <summary>
		/// Gets the collection item that is stored at a particular position in the collection.
		/// </summary>
		public DataSeries this[int index]
		{
			get
			{
				return InnerList[index] as DataSeries;
			}
		}

		/// <summary>
		/// Gets the collection item that has a particular name. Returns <c>null</c> if an item
		/// with the specified name is not found.
		/// </summary>
		public DataSeries this[string name]
		{
			get
			{
				return FindOtherByName(name, null);
			}
		}

		/// <summary>
		/// Returns the index of the collection item. Returns -1 if an item with the specified
		/// waveform is not found.
		/// </summary>
		public int IndexOf(DataSeries value)
		{
			return InnerList.IndexOf(value);
		}
		#endregion

		/// <summary>
		/// Returns a collection that contains all numerical series that are not part of the
		/// specified group of input signals, have the same length as each of them and create
		/// no circular reference with them. The collection always ends with a <c>null</c> entry.
		/// </summary>
		internal ICollection GetNumericalExcept(DataSeries[] wfmArray)
		{
			// A null wfmArray gives a list holding only the trailing null.
			ArrayList list = new ArrayList();
			foreach (DataSeries wfm in this.InnerList)
			{
				NumericalSeries signal = wfm as NumericalSeries;
				bool yes = true;
				if (signal == null)
				{
					yes = false;
				}
				else if (wfmArray == null)
				{
					yes = false;
				}
				else
				{
					for (int i = 0; i < wfmArray.Length; i ++)
					{
						DataSeries input = wfmArray[i];
						if (signal == input)
						{
							yes = false;
						}

						// A candidate must match the length of every input and must not close a
						// reference cycle with any of them.
						if (signal.Length != input.Length || input.CreatesCircularReference(signal))
						{
							yes = false;
						}
					}
				}

				if (yes)
				{
					list.Add(signal);
				}
			}
			
			// The trailing null is appended in every case, so consumers always see a "none" entry
			// after the candidates.
			list.Add(null);
			return list;
		}

		/// <summary>
		/// Searches the collection for a numerical series whose name matches the specified string.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <returns>The corresponding instance. If no instance was found, this method returns <c>null</c>.</returns>
		internal NumericalSeries FindNumericalByName(string name)
		{
			foreach (DataSeries series in this.InnerList)
			{
				NumericalSeries r = series as NumericalSeries;
				if (r != null && r.Name == name)
				{
					return r;
				}
			}

			return null;
		}

		/// <summary>
		/// Searches the collection for an instance other than the excluded one whose name matches
		/// the specified string.
		/// </summary>
		/// <param name="name">The name to search for.</param>
		/// <param name="excludedSeries">The instance to skip, or <c>null</c>.</param>
		/// <returns>The corresponding instance. If no instance was found, this method returns <c>null</c>.</returns>
		internal DataSeries FindOtherByName(string name, DataSeries excludedSeries)
		{
			foreach (DataSeries r in this.InnerList)
			{
				if (r != excludedSeries && r.Name == name)
				{
					return r;
				}
			}
			
			return null;
		}
		
		/// <summary>
		/// Validates the specified object and raises an exception if not valid.
		/// </summary>
		/// <param name="value">The object to validate.</param>
		protected override void OnValidate(object value)
		{
			// Checks run on insert and set only.
			if (!this.removing)
			{
				DataSeries r = value as DataSeries;
				if (r == null)
				{
					throw new ArgumentNullException("Argument is not a valid DataSeries object.");
				}

				// The search excludes nothing, because the new item is not in the list yet, so any
				// series with the same name rejects it.
				if (FindOtherByName(r.Name, null) != null)
				{
					throw new ArgumentException(NonUniqueNameMessage);
				}
			}

			base.OnValidate(value);
		}

		private readonly string NonUniqueNameMessage = Strings.GetString("Error.NonUniqueName");

		/// <summary>
		/// Occurs when the value of the <c>Selected</c> property changes.
		/// </summary>
		public event SeriesEventHandler SelectedChanged;
		
		/// <summary>
		/// Overridden. See <c>CollectionBase</c>.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			SeriesEventArgs args = new SeriesEventArgs(value);
			// Each subscription here is undone in OnRemoveComplete. Delegates compare by target
			// and method, so removing a newly built delegate detaches the original.
			args.Value.NameChanged += new EventHandler(series_NameChanged);
			args.Value.ReferenceChanged += new EventHandler(Series_RequiresUpdate);
			args.Value.DataChanged += new EventHandler(series_DataChanged);

			NumericalSeries nseries = args.Value as NumericalSeries;
			if (nseries != null)
			{
				nseries.BaseTypeChanged += new EventHandler(Series_RequiresUpdate);
			}

			args.Value.AddLengthChanged(new EventHandler(Series_RequiresUpdate));
			args.Value.DescriptionChanged += new EventHandler(Series_RequiresUpdate);
			args.Value.AddUnitChanged(new EventHandler(Series_RequiresUpdate));
			
			if (this.SeriesInserted != null)
			{
				this.SeriesInserted(this, args);
			}
			
			base.OnInsertComplete (index, value);
		}

		/// <summary>
		/// Occurs when a new collection element has been added.
		/// </summary>
		public event SeriesEventHandler SeriesInserted;

		/// <summary>
		/// Adds a handler that is called when a collection item's data values have changed.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void AddChangedHandler(EventHandler value)
		{
			this.dataChanged += value;
		}

		/// <summary>
		/// Removes a handler added by <c>AddChangedHandler</c>.
		/// </summary>
		[MethodImpl(MethodImplOptions.Synchronized)]
		public void RemoveChangedHandler(EventHandler value)
		{
			this.dataChanged -= value;
		}
		
		/// <summary>
		/// Data changes are forwarded with the collection as sender and the series in the
		/// arguments.
		/// </summary>
		private void series_DataChanged(object sender, EventArgs e)
		{
			if (this.dataChanged != null)
			{
				this.dataChanged(this, new SeriesEventArgs(sender));
			}
		}
		
		/// <summary>
		/// Occurs when an attribute of a collection item has changed.
		/// </summary>
		public event SeriesEventHandler SeriesModified;

		private void Series_RequiresUpdate(object sender, EventArgs e)
		{
			if (this.SeriesModified != null)
			{
				this.SeriesModified(this, new SeriesEventArgs(sender));
			}
		}
		
		/// <summary>
		/// Occurs when the value of the <c>Name</c> property of one or more items of the collection has changed.
		/// </summary>
		public event SeriesEventHandler SeriesNameChanged;

		private void series_NameChanged(object sender, EventArgs e)
		{
			DataSeries ws = sender as DataSeries;
			
			// A rename to a name held by another member throws here, and SeriesNameChanged is not
			// raised.
			if (FindOtherByName(ws.Name, ws) != null)
			{
				throw new ArgumentException(NonUniqueNameMessage);
			}

			if (this.SeriesNameChanged != null)
			{
				this.SeriesNameChanged(this, new SeriesEventArgs(sender));
			}
		}

		/// <summary>
		/// Occurs when a collection item is removed.
		/// </summary>
		public event SeriesEventHandler SeriesRemoved;

		/// <summary>
		/// Overridden. See <c>CollectionBase</c>.
		/// </summary>
		protected override void OnRemoveComplete(int index, object value)
		{
			SeriesEventArgs args = new SeriesEventArgs(value);
			args.Value.NameChanged -= new EventHandler(series_NameChanged);
			args.Value.ReferenceChanged -= new EventHandler(Series_RequiresUpdate);
			args.Value.DataChanged -= new EventHandler(series_DataChanged);
			args.Value.RemoveLengthChanged(new EventHandler(Series_RequiresUpdate));
			args.Value.DescriptionChanged -= new EventHandler(Series_RequiresUpdate);
			args.Value.RemoveUnitChanged(new EventHandler(Series_RequiresUpdate));

			NumericalSeries nseries = args.Value as NumericalSeries;
			if (nseries != null)
			{
				nseries.BaseTypeChanged -= new EventHandler(Series_RequiresUpdate);
			}
			
			// Clearing through the property raises SelectedChanged. Null is allowed even
			// though the series has already left the list.
			if (value == this.selected)
			{
				this.Selected = null;
			}
			
			// Series that referenced the removed one lose that reference, so no member refers to a
			// series outside the collection.
			foreach (DataSeries series in this.InnerList)
			{
				if (series.Reference == value)
				{
					series.Reference = null;
				}
			}
			
			if (this.SeriesRemoved != null)
			{
				this.SeriesRemoved(this, args);
			}
			
			base.OnRemoveComplete(index, value);
		}

		/// <summary>
		/// Overridden. See <c>CollectionBase</c>.
		/// </summary>
		protected override void OnClear()
		{
			// Clear does not call OnRemoveComplete for each item, so the handlers that
			// OnInsertComplete attached are detached here.
			EventHandler eh = new EventHandler(series_NameChanged);
			foreach (DataSeries series in this.InnerList)
			{
				series.NameChanged -= eh;
				series.ReferenceChanged -= new EventHandler(Series_RequiresUpdate);
				series.DataChanged -= new EventHandler(series_DataChanged);
				series.RemoveLengthChanged(new EventHandler(Series_RequiresUpdate));
				series.DescriptionChanged -= new EventHandler(Series_RequiresUpdate);
				series.RemoveUnitChanged(new EventHandler(Series_RequiresUpdate));
				NumericalSeries nseries = series as NumericalSeries;
				if (nseries != null)
				{
					nseries.BaseTypeChanged -= new EventHandler(Series_RequiresUpdate);
				}
			}
			// As in OnRemoveComplete, the default reference does not outlive its series.
			this.Selected = null;
			
			base.OnClear();
		}
		
		/// <summary>
		/// Occurs when all elements are cleared.
		/// </summary>
		public event EventHandler SeriesCleared;
		
		/// <summary>
		/// Overridden. See <c>CollectionBase</c>.
		/// </summary>
		protected override void OnClearComplete()
		{
			if (this.SeriesCleared != null)
			{
				this.SeriesCleared(this, EventArgs.Empty);
			}
			
			base.OnClearComplete ();
		}

		internal DataSeries[] GetReferenceTree(DataSeries dataSeries)
		{
			ArrayList dependents = new ArrayList(this.Count);
			// Starting from the root includes every series sharing the same root, not only the
			// dependents of the argument.
			DataSeries reference = dataSeries.GetRootSeries();
			CollectReferences(dependents, reference);
			DataSeries[] result = new DataSeries[dependents.Count];
			dependents.CopyTo(result);
			return result;
		}

		internal void CollectReferences(ArrayList list, DataSeries dataSeries)
		{
			// The order is depth-first, with each series added before the series that reference
			// it.
			list.Add(dataSeries);
			foreach (DataSeries series in this)
			{
				if (series.Reference == dataSeries)
				{
					CollectReferences(list, series);
				}
			}
		}

		/// <summary>
		/// For example, "Va" becomes "Va (1)", and "Va (3)" keeps base "Va", starts at 3 and
		/// becomes "Va (4)" if "Va (3)" is taken. A series already in the collection matches its
		/// own name, so it always gets a suffix.
		/// </summary>
		internal void MakeNameUnique(DataSeries series)
		{
			string baseName = series.Name;
			string rename = baseName;
			int ext = 1;
			if (rename[rename.Length - 1] == ')')
			{
				int openParen = rename.LastIndexOf(" (");
				// This requires at least one character between " (" and the closing parenthesis.
				if (openParen >= 0 && openParen < rename.Length - 3)
				{
					// For "Va (12)": Length 7, openParen 2, so Substring(4, 2) gives "12".
					string digits = rename.Substring(openParen + 2, rename.Length - 3 - openParen);
					bool isInt = true;
					for (int i = 0; i < digits.Length; i++)
					{
						if (digits[i] < '0' || digits[i] > '9')
						{
							isInt = false;
							break;
						}
					}

					if (isInt)
					{
						ext = int.Parse(digits);
						baseName = rename.Substring(0, openParen);
					}
				}
			}

			// The first existing candidate is replaced by "base (ext)", and ext keeps increasing
			// until the name is free.
			while (FindOtherByName(rename, null) != null)
			{
				rename = string.Format("{0} ({1})", baseName, ext);
				ext ++;
			}

			series.Name = rename;
		}
	}
}
