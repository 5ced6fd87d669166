using System;

namespace Workbench.Lab
{
	/// <summary>
	/// Names an object placed in the Properties window's combo box: the combo shows
	/// <see cref="Name"/> (and the value's type name) and selecting it puts <see cref="Value"/> into the grid.
	/// </summary>
	public class ComboItemWrapper
	{
		private string name;
		private object value;

		public ComboItemWrapper(string name, object value)
		{
			this.name = name;
			this.value = value;
		}

		public string Name
		{
			get { return name; }
		}

		public object Value
		{
			get { return value; }
		}

		public override string ToString()
		{
			return name;
		}
	}
}
