using System;

namespace DocumentEditing
{
	/// <summary>
	/// A view whose text can be zoomed.
	/// </summary>
	public interface IZoomableView
	{
		/// <summary>The zoom factor, 1.0f for none.</summary>
		float ZoomFactor { get; set; }

		/// <summary>Occurs when the zoom factor changes.</summary>
		event EventHandler ZoomFactorChanged;
	}
}
