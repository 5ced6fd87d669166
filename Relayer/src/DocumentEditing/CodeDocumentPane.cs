using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Workbench.Lab;
using MenuReaders.Lab.Forms;

namespace DocumentEditing
{
	/// <summary>
	/// Provides a base class for a code view provider.
	/// </summary>
	public class CodeDocumentPane : DocumentForm, IBuildableView, IZoomableView, IDataView, ITextControlHost
	{
		private Splitter splitter;
		private Splitter fragmentsSplitter;
		private Panel fragmentsPanel;
		private TreeView fragmentsTree;
		private Panel treePanel;
		private Label codeLabel;
		private HighlightingEditor codeEditor;
		private Label fragmentsLabel;

		private object selectedObject;
		private string selectedPropertyName;

		private ViewMode viewMode;
		private HighlightingEditor activeEditor;
		private TreeNode editedNode;
		private bool codeModified;
		private bool suppressTextChanged;
		private bool autoBuild;
		private string commandSets;
		private Panel documentPane;

		private EventHandler buildCompleted;
		private EventHandler viewModeChanged;
		private EventHandler codeChanged;
		private EventHandler zoomFactorChanged;

		/// <summary>
		/// Occurs when the code has been built.
		/// </summary>
		public event EventHandler BuildCompleted
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				buildCompleted += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				buildCompleted -= value;
			}
		}

		/// <summary>
		/// Occurs when the view mode changes.
		/// </summary>
		public event EventHandler ViewModeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				viewModeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				viewModeChanged -= value;
			}
		}

		/// <summary>
		/// Occurs when the code is edited.
		/// </summary>
		public event EventHandler CodeChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				codeChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				codeChanged -= value;
			}
		}

		/// <summary>
		/// Occurs when the zoom factor changes.
		/// </summary>
		public event EventHandler ZoomFactorChanged
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				zoomFactorChanged += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				zoomFactorChanged -= value;
			}
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		protected CodeDocumentPane()
		{
			autoBuild = true;
			// No view yet, so the first CurrentViewMode assignment in OnCreateControls shows one.
			viewMode = (ViewMode)(-1);
			DocumentType = "Document";
		}

		/// <summary>
		/// Clean up used resources.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					UpdateNotifier.Updated -= OnBuildOptionsUpdated;
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		/// <summary>
		/// Creates controls when the host for the view is instantiated.
		/// </summary>
		/// <param name="dockSite">The <see cref="DockContent"/> object
		/// that represents the dockable window for the view.</param>
		protected override void OnCreateControls(
			WeifenLuo.WinFormsUI.Docking.DockContent dockSite)
		{
			base.OnCreateControls(dockSite);

			documentPane = new Panel();

			// 
			// splitter
			// 
			this.splitter = new Splitter();

			// 
			// documentPane
			// 
			documentPane.Dock = DockStyle.Fill;
			documentPane.Location = new Point(0, 0);
			documentPane.TabIndex = 10;
			documentPane.Visible = false;
			documentPane.Enter += OnPaneEnter;

			// 
			// splitter
			// 
			splitter.Width = 4;
			splitter.Visible = false;

			dockSite.Controls.Add(documentPane);
			dockSite.Controls.Add(this.splitter);

			if (AppHost.Instance != null)
			{
				UpdateNotifier.Updated += OnBuildOptionsUpdated;
				AppHost.ResetHighlightSettings();
			}

			CurrentViewMode = ViewMode.Document;
			InitCommandSets(DocumentCommandSets + ",FragmCode,Split");
		}

		/// <summary>
		/// Called when the code window has been docked.
		/// </summary>
		/// <remarks>
		/// Inheriting class that override this function must call the base.
		/// </remarks>
		protected override void OnDockStateChanged(EventArgs e)
		{
			base.OnDockStateChanged(e);
			NativeMethods.SetExplorerTheme(fragmentsTree);
		}

		#region DocumentForm overrides

		/// <summary>
		/// Writes the code to the file.
		/// </summary>
		protected override void WriteFile()
		{
			if (Document != null)
			{
				Document.SaveToFile(FileName);
			}
		}

		#endregion

		/// <summary>
		/// Adds the objects shown in the fragments view.
		/// </summary>
		protected virtual void PopulateFragments()
		{
		}

		/// <summary>
		/// Adds an object and its properties to the fragments view.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="displayName"></param>
		/// <param name="propertyNames"></param>
		protected void AddObject(object obj, string displayName,
			params string[] propertyNames)
		{
			AddObject(obj, displayName, propertyNames, null);
		}

		/// <summary>
		/// Adds an object, its properties and their members to the
		/// fragments view.
		/// </summary>
		/// <param name="obj"></param>
		/// <param name="displayName"></param>
		/// <param name="propertyNames"></param>
		/// <param name="members"></param>
		protected void AddObject(object obj, string displayName,
			string[] propertyNames, MemberInfo[] members)
		{
			if (obj == null)
			{
				throw new ArgumentNullException("obj");
			}
			// members, when given, must line up one-to-one with propertyNames, because members[i]
			// becomes the Tag of property node i.
			if ((members != null) && (members.Length != propertyNames.Length))
			{
				throw new ArgumentException("Invalid member information",
					"members");
			}
			// Top-level nodes carry the object in Tag, and child nodes carry the property name in
			// Text. OnTreeAfterSelect and CommitPropertyEdit depend on this layout.
			TreeNode treeNode = new TreeNode();
			treeNode.Text = string.Format("{0} ({1})", displayName,
				obj.GetType().Name);
			treeNode.Tag = obj;
			for (int i = 0; i < propertyNames.Length; i++)
			{
				TreeNode propertyNode = treeNode.Nodes.Add(propertyNames[i]);
				if (members != null)
				{
					propertyNode.Tag = members[i];
				}
			}
			fragmentsTree.Nodes.Add(treeNode);
		}

		private void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
		{
			// Only child nodes name a property; selecting a top-level object node does nothing.
			if (e.Node.Parent != null)
			{
				object propertyOwner = e.Node.Parent.Tag;
				PropertyInfo property = propertyOwner.GetType().GetProperty(e.Node.Text);

				if (property != null)
				{
					codeEditor.SetHighlighter(HighlightSet.FindByLanguage(BuildOptions.Language));
					codeEditor.Text = Convert.ToString(property.GetValue(propertyOwner, null));
					codeEditor.RefreshHighlight();
					codeEditor.BackColor = SystemColors.Window;
					codeEditor.ReadOnly = EditorLocked;
					// Clears the suppression set by ResetCodeEditor only after the property text
					// has been loaded, so loading it does not count as an edit.
					suppressTextChanged = false;
					editedNode = e.Node;
					codeLabel.Text = e.Node.FullPath + ": ";
					selectedObject = propertyOwner;
					selectedPropertyName = e.Node.Text;
				}
				else
				{
					AppHost.ShowError(string.Format(
						"Property {0} was not found.", e.Node.Text));
				}

				MethodInfo method = e.Node.Tag as MethodInfo;
				if (method != null)
				{
					StringBuilder parameters = new StringBuilder();
					foreach (ParameterInfo pi in method.GetParameters())
					{
						parameters.AppendFormat(", {0} {1}",
							pi.ParameterType.Name, pi.Name);
					}
					// Drops the leading ", " from the first parameter; for example ", int a,
					// string b" becomes "int a, string b".
					if (parameters.Length > 1)
					{
						parameters.Remove(0, 2);
					}
					codeLabel.Text += string.Format("{0} {1}({2})",
						method.ReturnType.Name, method.Name,
						parameters.ToString());
				}
				else
				{
					PropertyInfo memberInfo = e.Node.Tag as PropertyInfo;
					if (memberInfo != null)
					{
						codeLabel.Text += string.Format(
							"{0} {1} {{get, set}}",
							memberInfo.PropertyType.Name,
							memberInfo.Name);
					}
				}
			}
		}

		private void OnTreeBeforeSelect(object sender, TreeViewCancelEventArgs e)
		{
			// The node being left is still in editedNode here, so the pending edit is written back
			// to the old property before the new node is selected.
			CommitPropertyEdit();
			editedNode = null;
			ResetCodeEditor();
		}

		/// <summary>
		/// Text set by program code runs while suppressTextChanged is true. Only typing after a
		/// node is selected marks the document and the property as modified.
		/// </summary>
		private void OnCodeTextChanged(object sender, EventArgs e)
		{
			if (!suppressTextChanged)
			{
				codeModified = true;
				base.Modified = true;
				if (codeChanged != null)
				{
					codeChanged(this, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Selection order after a rebuild: the node that was selected before, then the first
		/// property with non-empty code, then the first property, otherwise nothing.
		/// </summary>
		protected void PopulateTree()
		{
			ClearTree();

			PopulateFragments();

			fragmentsTree.ExpandAll();

			TreeNode firstMethodNode = null;
			TreeNode firstPropertyNode = null;
			TreeNode keepSelectedNode = null;
			foreach (TreeNode mainNode in fragmentsTree.Nodes)
			{
				foreach (TreeNode propNode in mainNode.Nodes)
				{
					if (firstPropertyNode == null)
					{
						firstPropertyNode = propNode;
					}
					object propertyOwner = mainNode.Tag;
					// Reads every property by name through reflection. A name with no matching
					// property throws here; a non-string value is treated as empty.
					string value = propertyOwner.GetType().InvokeMember(
						propNode.Text, BindingFlags.GetProperty, null, propertyOwner,
						null, CultureInfo.InvariantCulture) as string;
					int length = value != null ? value.Length : 0;
					propNode.ForeColor = length > 0 ?
						SystemColors.WindowText : SystemColors.ControlDark;
					if ((firstMethodNode == null) && (length > 0))
					{
						firstMethodNode = propNode;
					}
					// Matches by object reference and property name, so the selection survives a
					// rebuild only while the same object is listed again.
					if ((propertyOwner == selectedObject) && (propNode.Text == selectedPropertyName))
					{
						keepSelectedNode = propNode;
					}
				}
			}

			if (keepSelectedNode != null)
			{
				fragmentsTree.SelectedNode = keepSelectedNode;
				return;
			}
			if (firstMethodNode != null)
			{
				fragmentsTree.SelectedNode = firstMethodNode;
				return;
			}
			if (firstPropertyNode != null)
			{
				fragmentsTree.SelectedNode = firstPropertyNode;
			}
		}

		private void ClearTree()
		{
			CommitPropertyEdit();
			editedNode = null;
			fragmentsTree.Nodes.Clear();
			ResetCodeEditor();
		}

		/// <summary>
		/// Writes the edited code back to the selected property.
		/// </summary>
		public void CommitPropertyEdit()
		{
			// Writes back only when the text was really edited; codeModified is reset even when
			// nothing is written, so an edit is never applied twice.
			if ((editedNode != null) && (editedNode.Parent != null) && codeModified)
			{
				object propertyOwner = editedNode.Parent.Tag;
				PropertyInfo property = propertyOwner.GetType().GetProperty(editedNode.Text);
				if (property != null)
				{
					property.SetValue(propertyOwner, codeEditor.Text, null);
					// The cached build no longer stands for the code, so the saved document is
					// built again on opening.
					BuildOptions.CacheKey = null;
				}
				else
				{
					AppHost.ShowError(
						string.Format("Property {0} was not found.",
						editedNode.Text));
				}
				// A property with empty code is greyed, the same rule PopulateTree uses, so the
				// tree colour follows the committed value.
				editedNode.ForeColor = codeEditor.Text.Length > 0 ?
					SystemColors.WindowText : SystemColors.ControlDark;
			}
			codeModified = false;
		}

		private void ResetCodeEditor()
		{
			if (codeEditor.Visible)
			{
				codeEditor.ReadOnly = true;
			}
			// Set before Clear so that clearing the editor does not raise CodeChanged or mark the
			// document modified.
			suppressTextChanged = true;
			codeEditor.Clear();
			codeEditor.ClearUndo();
			codeEditor.BackColor = SystemColors.Control;
			codeLabel.Text = Strings.GetString("Text.NoCode");
		}

		/// <summary>
		/// Builds the code of the document.
		/// </summary>
		public void BuildCode()
		{
			BuildCode(false);
		}

		/// <summary>
		/// Builds the code of the document, or loads the cached build.
		/// </summary>
		/// <param name="useCache"></param>
		protected void BuildCode(bool useCache)
		{
			if (BuildOptions != null)
			{
				BuildOptions.FileName = FileName;
				// If no cached assembly loads, useCache is cleared so the method falls through to
				// a full build.
				if (useCache)
				{
					Assembly cacheAssembly = BuildOptions.LoadCachedAssembly();
					if (cacheAssembly != null)
					{
						OnLoadCompiledCode(cacheAssembly);
						AppHost.MainWindow.SetStatusText(string.Format(Strings.GetString("Text.LoadCacheSucceeded"), ShortFileName));
					}
					else
					{
						useCache = false;
					}
				}
				if (!useCache)
				{
					// Pending edits are written to their properties before code is generated, so
					// the build sees the text now in the editor.
					CommitPropertyEdit();
					BuildCodeCustom();
					// After a successful build with AutoBuild on, the view goes back from
					// fragments to the document.
					if (AutoBuild && BuildOptions.BuildSucceeded &&
						(CurrentViewMode == ViewMode.Fragments))
					{
						CurrentViewMode = ViewMode.Document;
					}

					OnBuildComplete(EventArgs.Empty);

					if (BuildOptions.BuildSucceeded)
					{
						AppHost.MainWindow.SetStatusText(string.Format(Strings.GetString("Text.BuildSucceeded"), ShortFileName));
					}
				}
			}
		}

		/// <summary>
		/// Generates code for the document.
		/// </summary>
		/// <remarks>
		/// BuildOptions can be used to get the BuildOptions.
		/// </remarks>
		protected virtual void BuildCodeCustom()
		{
		}

		/// <summary>
		/// Loads the compiled code for the document.
		/// </summary>
		/// <param name="assembly"></param>
		protected virtual void OnLoadCompiledCode(Assembly assembly)
		{
		}

		/// <summary>
		/// Resets the document view.
		/// </summary>
		protected override void Reset()
		{
			base.Reset();
			CurrentViewMode = ViewMode.Document;
		}

		/// <summary>
		/// Saves the text before saving.
		/// </summary>
		protected override void OnSaving(EventArgs e)
		{
			CommitPropertyEdit();
			base.OnSaving(e);
		}

		/// <summary>
		/// A value edited in the Properties window may be code (a formula), so the cached build
		/// no longer stands for the document.
		/// </summary>
		public override void OnPropertyValueChanged()
		{
			if (BuildOptions != null)
			{
				BuildOptions.CacheKey = null;
			}
			base.OnPropertyValueChanged();
		}

		/// <summary>
		/// Updates the build options when the file name changes.
		/// </summary>
		protected override void OnFileNameChanged(EventArgs e)
		{
			BuildOptions options = BuildOptions;
			if (options != null)
			{
				options.FileName = FileName;
			}
			base.OnFileNameChanged(e);
		}

		#region Properties

		/// <summary>
		/// Gets or sets the current view mode.
		/// </summary>
		[Browsable(false)]
		public ViewMode CurrentViewMode
		{
			get
			{
				return viewMode;
			}
			set
			{
				if (value != viewMode)
				{
					// Split mode only redocks with the current splitter side. The SplitDock setter
					// makes the fragments visible and sets viewMode itself.
					if (value == ViewMode.Split)
					{
						SplitDock = splitter.Dock;
					}
					else
					{
						Control ctrl;
						string viewCommandSets = "";
						if (value == ViewMode.Document)
						{
							ctrl = documentPane;
						}
						else
						{
							if (fragmentsPanel == null)
							{
								CreateFragmentControls();
							}
							ctrl = fragmentsPanel;
						}

						// Leaving for the document view commits and clears the tree. Entering
						// fragments rebuilds it, which also restores the previous selection.
						if (value == ViewMode.Document)
						{
							if (fragmentsPanel != null)
							{
								ClearTree();
							}
							activeEditor = null;
							viewCommandSets = commandSets;
						}
						else
						{
							PopulateTree();
							activeEditor = codeEditor;
							viewCommandSets = "Text,Zoom";
						}

						splitter.Visible = false;
						documentPane.Visible = false;
						if (fragmentsPanel != null)
						{
							fragmentsPanel.Visible = false;
						}

						ctrl.Dock = DockStyle.Fill;
						ctrl.Visible = true;
						ctrl.BringToFront();

						viewMode = value;
						// The fixed sets always stay available; the rest follows the shown view,
						// either the document's command sets or text and zoom for the editor.
						RequestCommandSets("FragmCode,Split," + viewCommandSets);
					}

					if (viewModeChanged != null)
					{
						viewModeChanged(this, EventArgs.Empty);
					}
				}
			}
		}

		private void OnPaneEnter(object sender, EventArgs e)
		{
			bool editor = (sender == fragmentsPanel);
			RequestCommandSets("FragmCode,Split," + (editor ?
				"Text,Zoom" : commandSets));
			if (!editor)
			{
				activeEditor = null;
			}

			// Whenever the fragments are visible, entering a pane rebuilds the tree, so values
			// changed in the document view show up there.
			if ((fragmentsPanel != null) && fragmentsPanel.Visible)
			{
				PopulateTree();
				activeEditor = codeEditor;
			}
		}

		/// <summary>
		/// Context menu to use.
		/// </summary>
		[Browsable(false)]
		protected override ContextMenu ContextMenu
		{
			get
			{
				if ((CurrentViewMode == ViewMode.Document) && (documentPane != null))
				{
					return documentPane.ContextMenu;
				}
				if ((CurrentViewMode == ViewMode.Fragments) && (codeEditor != null))
				{
					return codeEditor.ContextMenu;
				}
				return null;
			}
			set
			{
				if (CurrentViewMode == ViewMode.Document)
				{
					documentPane.ContextMenu = value;
				}
				else
				{
					codeEditor.ContextMenu = value;
				}
			}
		}

		/// <summary>
		/// Selects the build options of the document.
		/// </summary>
		public void SelectBuildOptions()
		{
			SetSelection(BuildOptions);
		}

		/// <summary>
		/// The current BuildOptions.
		/// </summary>
		protected BuildOptions BuildOptions
		{
			get
			{
				BuildOptions buildOptions = null;
				if (Document != null)
				{
					buildOptions = Document.BuildOptions;
				}
				return buildOptions;
			}
		}

		/// <summary>
		/// Raises the <see cref="BuildCompleted"/> event.
		/// </summary>
		protected virtual void OnBuildComplete(EventArgs e)
		{
			if (buildCompleted != null)
			{
				buildCompleted(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The active code editor.
		/// </summary>
		[Browsable(false)]
		public HighlightingEditor TextControl
		{
			get
			{
				return activeEditor;
			}
		}

		/// <summary>
		/// Whether a successful build goes back from the fragments to the document view.
		/// </summary>
		[DefaultValue(true)]
		public bool AutoBuild
		{
			get
			{
				return autoBuild;
			}
			set
			{
				autoBuild = value;
			}
		}

		/// <summary>
		/// The command sets of the document view.
		/// </summary>
		public string DocumentCommandSets
		{
			get
			{
				return commandSets;
			}
			set
			{
				commandSets = value;
			}
		}

		/// <summary>
		/// The document being edited.
		/// </summary>
		public virtual BuildFileWriter Document
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// The title of the document, shown in the fragments view and the view menu.
		/// </summary>
		public string Title { get; set; }

		/// <summary>
		/// The kind of document.
		/// </summary>
		public string DocumentType { get; set; }

		/// <summary>
		/// Side of the document view in split mode (the fragments take the rest).
		/// </summary>
		[Browsable(false)]
		public DockStyle OrientationSelect
		{
			get { return SplitDock; }
			set { SplitDock = value; }
		}

		/// <summary>
		/// The panel that hosts the document view.
		/// </summary>
		public Panel DocumentPane
		{
			get
			{
				return documentPane;
			}
		}

		/// <summary>
		/// Occurs when the set of build options is replaced.
		/// </summary>
		private void OnBuildOptionsUpdated(object sender, EventArgs e)
		{
			if (sender == BuildOptions)
			{
				if (codeEditor != null)
				{
					codeEditor.SetHighlighter(HighlightSet.FindByLanguage(BuildOptions.Language));
					// Setting the text again after switching the highlight set makes the editor
					// recolour existing text in the new language; it is no edit.
					string text = codeEditor.Text;
					bool suppressed = suppressTextChanged;
					suppressTextChanged = true;
					codeEditor.Clear();
					codeEditor.Text = text;
					suppressTextChanged = suppressed;
					codeEditor.RefreshHighlight();
				}
			}
		}

		#endregion

		#region Fragments

		private void CreateFragmentControls()
		{
			// 
			// fragmentsPanel
			// 
			fragmentsPanel = new Panel();
			codeEditor = new HighlightingEditor();
			codeLabel = new Label();

			// 
			// fragmentsSplitter
			// 
			this.fragmentsSplitter = new Splitter();

			// 
			// treePanel
			// 
			this.treePanel = new Panel();

			// 
			// fragmentsTree
			// 
			fragmentsTree = new TreeView();

			// 
			// fragmentsLabel
			// 
			this.fragmentsLabel = new Label();
			this.treePanel.SuspendLayout();
			fragmentsPanel.SuspendLayout();
			fragmentsPanel.Controls.Add(codeEditor);
			fragmentsPanel.Controls.Add(codeLabel);
			fragmentsPanel.Controls.Add(this.fragmentsSplitter);
			fragmentsPanel.Controls.Add(this.treePanel);
			fragmentsPanel.Dock = DockStyle.Fill;
			fragmentsPanel.Enter += OnPaneEnter;
			fragmentsPanel.Visible = false;

			// 
			// codeEditor
			// 
			codeEditor.Dock = DockStyle.Fill;
			codeEditor.TextChanged += OnCodeTextChanged;
			codeEditor.Enter += OnCodeEditorEnter;

			// 
			// codeLabel
			// 
			codeLabel.AutoSize = true;
			codeLabel.Dock = DockStyle.Top;
			codeLabel.FlatStyle = FlatStyle.System;

			// 
			// fragmentsSplitter
			// 
			this.fragmentsSplitter.Size = new Size(4, 217);

			// 
			// treePanel
			// 
			this.treePanel.Controls.Add(fragmentsTree);
			this.treePanel.Controls.Add(this.fragmentsLabel);
			this.treePanel.Dock = DockStyle.Left;
			this.treePanel.Size = new Size(112, 217);

			// 
			// fragmentsTree
			// 
			fragmentsTree.Dock = DockStyle.Fill;
			fragmentsTree.HideSelection = false;
			fragmentsTree.PathSeparator = ".";
			fragmentsTree.AfterSelect += OnTreeAfterSelect;
			fragmentsTree.BeforeSelect += OnTreeBeforeSelect;
			fragmentsTree.Enter += OnTreeEnter;

			// 
			// fragmentsLabel
			// 
			this.fragmentsLabel.AutoSize = true;
			this.fragmentsLabel.Dock = DockStyle.Top;
			this.fragmentsLabel.FlatStyle = FlatStyle.System;
			this.fragmentsLabel.Text = Strings.GetString("Label.Fragments");

			this.treePanel.ResumeLayout();
			fragmentsPanel.ResumeLayout();

			// Added to DockSite rather than to the dock site passed into OnCreateControls, so this
			// must not run before OnCreateControls.
			DockSite.Controls.Add(fragmentsPanel);
		}

		private void OnTreeEnter(object sender, EventArgs e)
		{
			OnFocusChanged(e);
		}

		private void OnCodeEditorEnter(object sender, EventArgs e)
		{
			activeEditor = codeEditor;
			OnFocusChanged(e);
		}

		/// <summary>
		/// Shows the fragment whose property has the given name (the file name that build errors
		/// of that fragment carry), switching from the document view to the fragments if needed.
		/// </summary>
		/// <returns>False when no fragment has that name.</returns>
		public bool SelectFragment(string propertyName)
		{
			if (CurrentViewMode == ViewMode.Document)
			{
				CurrentViewMode = ViewMode.Fragments;
			}
			// Focusing the editor first lets entering the pane rebuild the tree now, not after
			// the caller has placed the caret.
			codeEditor.Focus();
			foreach (TreeNode mainNode in fragmentsTree.Nodes)
			{
				foreach (TreeNode propNode in mainNode.Nodes)
				{
					if (propNode.Text == propertyName)
					{
						fragmentsTree.SelectedNode = propNode;
						activeEditor = codeEditor;
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sets the active code editor.
		/// </summary>
		protected void SetActiveCodeEditor(HighlightingEditor value)
		{
			activeEditor = value;
		}

		#endregion

		#region Error feedback

		/// <summary>
		/// The edit feedback provider.
		/// </summary>
		public override EditFeedback EditFeedbackProvider
		{
			get { return TextControl; }
		}

		#endregion

		#region Editing

		/// <summary>
		/// Zoom factor for the text control.
		/// </summary>
		/// <remarks>
		/// If the derived class does not support zooming, it should return 1.0f.
		/// </remarks>
		public virtual float ZoomFactor
		{
			get
			{
				HighlightingEditor tc = TextControl;
				return (tc != null) ? tc.ZoomFactor : 1.0f;
			}
			set
			{
				HighlightingEditor tc = TextControl;
				if (tc != null)
				{
					// Compared before assigning, so the event is raised only for a real change.
					// With no active editor the value is ignored and the getter returns 1.0f.
					bool changed = (value != tc.ZoomFactor);
					tc.ZoomFactor = value;
					if (changed)
					{
						OnZoomFactorChanged(EventArgs.Empty);
					}
				}
			}
		}

		/// <summary>
		/// Raises the <see cref="ZoomFactorChanged"/> event.
		/// </summary>
		protected virtual void OnZoomFactorChanged(EventArgs e)
		{
			if (zoomFactorChanged != null)
			{
				zoomFactorChanged(this, e);
			}
		}

		#endregion

		#region Dock

		/// <summary>
		/// Gets or sets the current location of the fragments view and 
		/// makes them visible.
		/// </summary>
		public DockStyle SplitDock
		{
			get
			{
				return splitter.Dock;
			}
			set
			{
				if (fragmentsPanel == null)
				{
					CreateFragmentControls();
				}

				// Make visible also when dock size changes
				if (documentPane.Dock == DockStyle.Fill)
				{
					documentPane.Dock = DockStyle.None;
					documentPane.Size = new Size(
						DockSite.Width / 2, DockSite.Height / 2);
				}

				fragmentsPanel.Visible = true;
				DockLayoutHelper.DockControls(value, new Control[] { documentPane, splitter });

				// Listeners are notified before viewMode is set to Split, so a handler reading
				// CurrentViewMode still sees the previous mode.
				if (viewModeChanged != null)
				{
					viewModeChanged(this, EventArgs.Empty);
				}

				viewMode = ViewMode.Split;
				documentPane.Focus();
				OnPaneEnter(documentPane, EventArgs.Empty);
			}
		}

		#endregion
	}
}
