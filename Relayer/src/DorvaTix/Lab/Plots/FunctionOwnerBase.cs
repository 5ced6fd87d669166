namespace DorvaTix.Lab.Plots
{
	/// <summary>
	/// Base of every function owner: the classes generated from a plot's formulas and the
	/// hand-written owners (BasicFunctionOwner). Its public properties declared in a subclass are
	/// the plot's parameters (ObjectStorage.ReadProperties).
	/// </summary>
	public abstract class FunctionOwnerBase
	{
		protected FunctionOwnerBase()
		{
		}
	}
}
