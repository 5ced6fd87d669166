/*
 * Contract for objects exposing a HighlightingEditor through a get-only property.
 */
using MenuReaders.Lab.Forms;

namespace DocumentEditing
{
	public interface ITextControlHost
	{
		HighlightingEditor TextControl
		{
			get;
		}
	}
}
