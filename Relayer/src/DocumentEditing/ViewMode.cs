namespace DocumentEditing
{
	/// <summary>
	/// The views of a code document.
	/// </summary>
	public enum ViewMode
	{
		/// <summary>The document itself.</summary>
		Document = 0,
		/// <summary>The code fragments.</summary>
		Fragments = 1,
		/// <summary>The document and the fragments side by side.</summary>
		Split = 2,
	}
}
