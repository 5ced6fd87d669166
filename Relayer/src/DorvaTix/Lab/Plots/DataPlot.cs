using System;
using System.Drawing;
using Workbench.Lab;

namespace DorvaTix.Lab.Plots
{
	public class DataPlot : DataPlotBase
	{
		private Array xValues;

		private Array yValues;
		private DataSortMode sortOrder;
		public DataPlot()
		{}

		/// <summary>
		/// Convert.ToSingle accepts any numeric element type, so the arrays need not hold float.
		/// </summary>
		protected override PointF GetCurrentPoint()
		{
			PointF pa = new PointF(Convert.ToSingle(xValues.GetValue(Index)), Convert.ToSingle(yValues.GetValue(Index)));
			IncrementIndex();
			return pa;
		}

		public void AssignData(Array dataX, Array dataY)
		{
			SetData(dataX, dataY, DataSortMode.SortedX);
		}

		public void SetData(Array dataX, Array dataY, DataSortMode sortMode)
		{
			Array[] arrays = new Array[2];
			arrays[0] = dataX;
			arrays[1] = dataY;
			// Lengths are checked before any field is set, so a mismatched pair leaves the
			// previous data in place.
			ArrayUtil.ValidateSameLength(arrays);
			// The arrays are kept by reference, not copied. Later changes by the caller show up in
			// the plot.
			xValues = dataX;
			yValues = dataY;
			sortOrder = sortMode;
			ResetIndexBounds(dataX.Length);
		}

		internal Array DataX
		{
			get
			{
				return xValues;
			}
		}

		internal Array DataY
		{
			get
			{
				return yValues;
			}
		}

		internal DataSortMode SortMode
		{
			get
			{
				return sortOrder;
			}
		}

		internal int FindIndex(float v, DataSortMode mode)
		{
			// Adding 1 offsets the first decrement in the loop, so the search starts at the lower
			// bound itself. From there it walks backward past points whose X or Y is NaN; if all
			// of them are NaN down to IndexFirst, IndexFirst - 1 is returned.
			int index = 1 + ArrayUtil.LowerBound(v, mode == DataSortMode.SortedY ? yValues : xValues, IndexFirst, IndexLast); 
						// 1 steps back for rounding
			float x, y;
			do
			{
				index --;
				if (index < IndexFirst)
					break;
				x = Convert.ToSingle(xValues.GetValue(index));
				y = Convert.ToSingle(yValues.GetValue(index));
			}
			while (float.IsNaN(x) || float.IsNaN(y));
			return index;
		}
	}
}
