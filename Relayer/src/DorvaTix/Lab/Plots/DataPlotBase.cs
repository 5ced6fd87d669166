using System;

namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Base of plots drawn from stored points rather than a formula. The drawing loop walks the
	/// point index from IndexFirst to IndexLast; the point reader advances it.
	/// </summary>
	public abstract class DataPlotBase : Plot2DBase
	{
		private int index;
		private int indexFirst;
		private int indexLast = -1;

		protected DataPlotBase()
		{
			PointCharacter = '\0';
		}

		protected int Index
		{
			get {return index;}
		}

		protected void IncrementIndex()
		{
			index ++;
		}

		protected void ResetIndexBounds(int count)
		{
			indexFirst = 0;
			indexLast = count - 1;
			index = 0;
		}

		internal int IndexFirst
		{
			get {return indexFirst;}
		}

		internal int IndexLast
		{
			get {return indexLast;}
		}

		protected override void Initialize()
		{
			index = indexFirst;
		}

		protected override bool IsComplete()
		{
			return index > indexLast;
		}

		protected override bool CanRender()
		{
			// No points, nothing to draw: the first point would be read before the range check.
			return base.CanRender() && indexLast >= indexFirst;
		}

		internal override bool Programmable
		{
			get {return false;}
		}
	}
}
