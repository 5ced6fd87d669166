using System;

namespace App.Lab.PowerSystems
{
	/// <summary>
	/// Provides data for events that concern a single <c>DataSeries</c> instance.
	/// </summary>
	public class SeriesEventArgs : EventArgs
	{
		private DataSeries series;

		/// <summary>
		/// Gets the series the event concerns.
		/// </summary>
		public DataSeries Value
		{
			get
			{
				return this.series;
			}
		}

		internal SeriesEventArgs(object value)
		{
			// A value that is not a DataSeries gives a null Value, as does a null previous
			// selection.
			this.series = value as DataSeries;
		}
	}
}
