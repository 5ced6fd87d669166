namespace DocumentEditing
{
	/// <summary>
	/// The views of a code document. The menus name the same three views after their commands:
	/// the first mode, the second and the third (Hexagram, Numeric, Ascii).
	/// </summary>
	public enum ViewMode
	{
		/// <summary>The document itself.</summary>
		Document = 0,
		/// <summary>The code fragments.</summary>
		Fragments = 1,
		/// <summary>The document and the fragments side by side.</summary>
		Split = 2,
		Hexagram = Document,
		Numeric = Fragments,
		Ascii = Split,
	}
}
