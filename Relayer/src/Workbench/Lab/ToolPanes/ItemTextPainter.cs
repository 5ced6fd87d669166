using System;
using System.Drawing;
using System.Windows.Forms;

namespace Workbench.Lab.ToolPanes
{
	/// <summary>
	/// Draws and measures item texts on a given graphics surface (owner-drawn combo items).
	/// The graphics surface belongs to the caller and is not disposed here.
	/// </summary>
	internal sealed class ItemTextPainter : IDisposable
	{
		private const TextFormatFlags Flags = TextFormatFlags.NoPrefix | TextFormatFlags.SingleLine | TextFormatFlags.NoPadding;
		private Graphics graphics;

		public ItemTextPainter(Graphics graphics)
		{
			this.graphics = graphics;
		}

		public void DrawText(string text, Point pt, Font font, Color color)
		{
			TextRenderer.DrawText(graphics, text, font, pt, color, Flags);
		}

		public Size MeasureText(string text, Font font)
		{
			return TextRenderer.MeasureText(graphics, text, font, Size.Empty, Flags);
		}

		public void Dispose()
		{
			graphics = null;
		}
	}
}
