using System;
using System.Collections;

namespace Workbench.Lab.ToolPanes
{
	#region ToolWindowEntry Class

	/// <summary>
	/// Holds one lazily created tool pane for a registered type.
	/// </summary>
	internal class ToolWindowEntry : TypeInfo
	{
		#region Fields

		private ToolPane toolWindow;

		#endregion

		#region Constructors

		/// <summary>Creates an entry for a tool window type given by name and assembly file.</summary>
		internal ToolWindowEntry(string name, string typeName, string file, bool create) : base(name, typeName, file)
		{
			if (create)
			{
				EnsureToolWindow();
			}
		}

		/// <summary>Creates an entry for a tool window type.</summary>
		internal ToolWindowEntry(string name, Type type, bool create) : base(name, type)
		{
			if (create)
			{
				EnsureToolWindow();
			}
		}

		#endregion

		#region Properties

		/// <summary>Gets an existing instance or creates/initializes the specified tool docking window.</summary>
		/// <value>
		/// The existing/created window; or <b>null</b> if the window could not be created.
		/// </value>
		public ToolPane ToolWindow
		{
			get
			{
				return EnsureToolWindow();
			}
		}

		#endregion

		#region Methods

		private ToolPane EnsureToolWindow()
		{
			bool create = false;
			if (toolWindow == null)
			{
				create = true;
			}
			else if (toolWindow.GetToolControl() == null || toolWindow.GetToolControl().IsDisposed)
			{
				create = true;
			}
			if (create)
			{
				// The pane is loaded as soon as it is created, so callers always receive a loaded
				// pane; a type that is no pane gives null.
				toolWindow = CreateInstance() as ToolPane;
				if (toolWindow != null)
				{
					toolWindow.EnsureLoaded();
				}
			}
			return toolWindow;
		}

		#endregion
	}

	#endregion

	#region ToolWindowRegistry Class

	/// <summary>Provides a registry for tool docking windows.</summary>
	public sealed class ToolWindowRegistry
	{
		#region Fields

		/// <summary>
		/// Maps each pane name to its ToolWindowEntry.
		/// </summary>
		private Hashtable storage = new Hashtable(10);

		#endregion

		#region Methods

		internal ToolWindowRegistry() {}

		internal ToolWindowEntry FindEntry(string name)
		{
			// A null name makes the Hashtable indexer throw ArgumentNullException; an unknown name
			// returns null.
			return storage[name] as ToolWindowEntry;
		}

		/// <overloads>Registers an instance of <see cref="ToolPane"/>.</overloads>
		/// <summary>Registers an instance of <see cref="ToolPane"/>.</summary>
		public void Register(string name, string typeName, string assemblyFile)
		{
			Register(name, typeName, assemblyFile, false);
		}

		/// <summary>Registers an instance of <see cref="ToolPane"/>.</summary>
		public void Register(string name, string typeName, string assemblyFile, bool preload)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			ToolWindowEntry entry = new ToolWindowEntry(name, typeName, assemblyFile, preload);
			// Hashtable.Add throws if the name is already registered, so names must be unique.
			storage.Add(name, entry);
		}

		/// <summary>Registers an instance of <see cref="ToolPane"/>.</summary>
		public void Register(string name, Type type)
		{
			Register(name, type, false);
		}

		/// <summary>Registers an instance of <see cref="ToolPane"/>.</summary>
		public void Register(string name, Type type, bool preload)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			ToolWindowEntry entry = new ToolWindowEntry(name, type, preload);
			storage.Add(name, entry);
		}

		#endregion

		#region Properties

		/// <summary>Gets an existing instance or creates/initializes the specified tool docking window.</summary>
		public ToolPane this[string name]
		{
			get
			{
				ToolWindowEntry entry = FindEntry(name);
				if (entry != null)
				{
					ToolPane tool = entry.ToolWindow;
					if (tool != null)
					{
						// Looking a pane up through this indexer also shows it.
						tool.Show();
					}
					return tool;
				}
				return null;
			}
		}

		#endregion
	}

	#endregion
}
