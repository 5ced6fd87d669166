/*
 * Function owner base whose batch init, step and exit calls all do nothing.
 */
namespace DorvaTix.Lab.Plots 
{
	public abstract class BasicFunctionOwner : FunctionOwnerBase, IBatchCommands {
		public void BatchInit() {
		}
		public void BatchStep(int n) {
		}
		public void BatchExit() {
		}

		protected BasicFunctionOwner() {
		}
	}
}
