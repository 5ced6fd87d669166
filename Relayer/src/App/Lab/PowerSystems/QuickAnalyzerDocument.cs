/*
 * Edits an analyzer definition in a code document pane. ReadFile loads the builder from the
 * document file or starts a new one, and the builder's fragments and build options are exposed for
 * editing. A label under the editor lists the arguments the generated analyzer receives and is
 * rebuilt after every property change. RegisterAnalyzer compiles the builder to a chosen DLL,
 * creates the analyzer, and records its file, type name and name in the stored analyzer
 * collection, either updating the entry for the same file or appending a new one. The other
 * members use the builder that ReadFile sets.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using WeifenLuo.WinFormsUI.Docking;
using Workbench.Lab;
using DocumentEditing;

namespace App.Lab.PowerSystems
{
    public class QuickAnalyzerDocument : CodeDocumentPane
    {
        private QuickAnalyzerBuilder builder;
        private Label argsLabel;

        public QuickAnalyzerDocument()
        {
            Title = PwrsStrings.GetString("Label.Analyzer");

            DocumentCommandSets = "Qaz";
        }

        protected override void OnCreateControls(DockContent dockSite)
        {
            this.argsLabel = new Label();

            base.OnCreateControls(dockSite);

            this.DocumentPane.SuspendLayout();

            // The label fills the pane and shows the argument summary written by UpdateLabel.
            this.argsLabel.Dock = DockStyle.Fill;
            this.argsLabel.FlatStyle = FlatStyle.System;

            this.DocumentPane.Controls.Add(this.argsLabel);

            this.DocumentPane.ResumeLayout();
        }

        public void RegisterAnalyzer()
        {
            // The dialog is opened for writing and suggests the builder's name as the file. A null
            // result ends the method with no action.
            string file = AppHost.ShowOpenOrSaveDialog(this.builder.Name, TextUtil.BuildFileFilterFromKey("Text.DllFiles", "*.dll"), FileAccess.Write, true);

            if (file != null)
            {
                bool inUse = false;

                // A case-insensitive path match against any loaded non-dynamic assembly stops the
                // build and reports the file as in use. Dynamic assemblies are skipped because
                // they have no file location to compare.
                foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
                {
                    if (!asm.IsDynamic && string.Compare(asm.Location, file, true, CultureInfo.InvariantCulture) == 0)
                    {
                        inUse = true;
                        break;
                    }
                }

                if (!inUse)
                {
                    this.builder.Build(file);

                    // A build with errors stops here without a message from this method; the
                    // errors remain in BuildOptions.Errors.
                    if (this.builder.BuildOptions.Errors.Count == 0)
                    {
                        DataAnalyzer anlz = this.builder.CreateAnalyzer();

                        if (anlz != null)
                        {
                            // Load returns null when the analyzer file does not exist. That case
                            // is reported as an export error, and no new file is created.
                            DataAnalyzerCollection col = DataAnalyzerCollection.Load();

                            if (col != null)
                            {
                                bool exists = false;

                                // An entry whose assembly file matches the chosen path, ignoring
                                // case, is updated in place with the new type name and builder
                                // name. Rebuilding to the same DLL therefore adds no duplicate.
                                for (int i = 0; i < col.Analyzers.Length; i++)
                                {
                                    DataAnalyzerInfo info = col.Analyzers[i];

                                    if (string.Compare(info.AssemblyFile, file, true, CultureInfo.InvariantCulture) == 0)
                                    {
                                        info.TypeName = anlz.GetType().FullName;
                                        info.Name = this.builder.Name;
                                        exists = true;
                                        break;
                                    }
                                }

                                if (!exists)
                                {
                                    // Arrays cannot grow, so the entries are copied into an array
                                    // one slot longer and the new entry goes last. For example,
                                    // three entries become four, with the new one at index 3.
                                    DataAnalyzerInfo[] newList = new DataAnalyzerInfo[col.Analyzers.Length + 1];
                                    col.Analyzers.CopyTo(newList, 0);

                                    DataAnalyzerInfo ai = new DataAnalyzerInfo();
                                    ai.AssemblyFile = file;
                                    ai.TypeName = anlz.GetType().FullName;
                                    ai.Name = this.builder.Name;

                                    newList[newList.Length - 1] = ai;

                                    col.Analyzers = newList;
                                }

                                col.Save();
                            }
                            else
                            {
                                AppHost.ShowError(PwrsStrings.GetString("Error.QazExport"));
                            }
                        }
                    }
                }
                else
                {
                    AppHost.ShowError(PwrsStrings.GetString("Error.InUse"));
                }
            }
        }

        public override void OnPropertyValueChanged()
        {
            base.OnPropertyValueChanged();
            UpdateLabel();
        }

        /// <summary>
        /// Builds two blocks of text. The first lists each argument as an array of its type. The
        /// second is used only with UseIndex: it starts with the index and then lists each argument
        /// as a single value. For example, with UseIndex and one argument x whose type maps to
        /// Double, the first block ends "x (Double[])" and the second ends "index (Int32), x
        /// (Double)".
        /// </summary>
        internal void UpdateLabel()
        {
            StringBuilder sbVal = new StringBuilder();
            StringBuilder sbDesc = new StringBuilder();

            bool useIndex = this.builder.UseIndex;

            sbDesc.Append(PwrsStrings.GetString("Label.AnalyzerArgs"));
            sbVal.Append(PwrsStrings.GetString("Label.AnalyzerMemberArgs"));

            if (useIndex)
            {
                sbVal.Append("index (Int32), ");
            }

            for (int i = 0; i < this.builder.Arguments.Length; i++)
            {
                ValueTypeParameter p = this.builder.Arguments[i];

                sbDesc.AppendFormat("{0} ({1}[]), ", p.Name, TypeCodeInfo.SystemType(p.TypeCode).Name);

                if (useIndex)
                {
                    sbVal.AppendFormat("{0} ({1}), ", p.Name, TypeCodeInfo.SystemType(p.TypeCode).Name);
                }
            }

            // Removes the trailing ", " after the last argument.
            if (this.builder.Arguments.Length > 0)
            {
                sbDesc.Remove(sbDesc.Length - 2, 2);
            }

            // With UseIndex, the second block always ends in a separator, even with no arguments,
            // because the index entry adds one. So two characters can always be removed.
            if (useIndex)
            {
                sbVal.Remove(sbVal.Length - 2, 2);
            }

            // Without UseIndex the second block is null, which string.Format writes as empty text,
            // so the description is followed only by two newlines.
            this.argsLabel.Text = string.Format("{0}\n\n{1}", sbDesc.ToString(), (useIndex ? sbVal.ToString() : null));
        }

        protected override void PopulateFragments()
        {
            // Registers the builder under the document title with four named fragments, and the
            // build options under their display name with one.
            AddObject(builder, Title, new string[] { "Declarations", "Initializer", "AnalysisInitializer", "Code" });
            AddObject(this.builder.BuildOptions, Workbench.Lab.BuildOptions.DisplayName, new string[] { "UserCode" });
        }

        protected override void ReadFile()
        {
            if (System.IO.File.Exists(FileName))
            {
                // Only a loaded file gets its label text here. A new builder gets it at the next
                // property change, through OnPropertyValueChanged.
                this.builder = QuickAnalyzerBuilder.Load(FileName);

                UpdateLabel();
            }
            else
            {
                this.builder = new QuickAnalyzerBuilder();
            }

            DefineContext(new object[] {
              new ComboItemWrapper(this.Title, builder),
              this.builder.BuildOptions });

            this.SetSelection(builder);

            this.SplitDock = DockStyle.Top;
        }

        /// <summary>
        /// Custom building passes no assembly to OnLoadCompiledCode, which then builds through the
        /// builder's own Build method.
        /// </summary>
        protected override void BuildCodeCustom()
        {
            OnLoadCompiledCode(null);
        }

        /// <summary>
        /// A non-null assembly leads to no action.
        /// </summary>
        protected override void OnLoadCompiledCode(Assembly assembly)
        {
            if (assembly == null)
            {
                builder.Build();
            }
        }

        /// <summary>
        /// The builder serves as the BuildFileWriter that the pane works with.
        /// </summary>
        public override BuildFileWriter Document
        {
            get { return this.builder; }
        }
    }
}
