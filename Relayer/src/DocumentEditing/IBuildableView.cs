namespace DocumentEditing
{
	/// <summary>
	/// A view whose document is built from code.
	/// </summary>
	public interface IBuildableView
	{
		/// <summary>Builds the code of the document.</summary>
		void BuildCode();
	}
}
