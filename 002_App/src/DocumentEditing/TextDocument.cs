using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
namespace DocumentEditing {
    using Workbench.Lab;
    using MenuReaders.Lab.Forms;
    using Workbench.Lab.ToolPanes;
    /// <summary>
    /// Document pane that edits a text file.
    /// </summary>
    public class TextDocument:DocumentForm,IFileBackedDocument,IDocumentView {
        HighlightingEditor text;
        EventHandler zoomChanged;
        public event EventHandler ZoomChanged {
            add {
                zoomChanged+=value;
            }
            remove {
                zoomChanged-=value;
            }
        }
        public TextDocument() {
            N0("Text");
            InitCommandSets("Text,Zoom");
        }
        protected override void OnCreateControls(WeifenLuo.WinFormsUI.Docking.DockContent dockSite) {
            base.OnCreateControls(dockSite);
            text=new HighlightingEditor();
            text.AcceptsTab=true;
            text.AllowDrop=true;
            text.Dock=DockStyle.Fill;
            text.HideSelection=false;
            text.MaxLength=0;
            text.ScrollBars=RichTextBoxScrollBars.ForcedBoth;
            text.WordWrap=false;
            text.TextChanged+=TextBoxTextChanged;
            text.SelectionChanged+=TextBoxSelectionChanged;
            dockSite.Controls.Add(text);
            AppHost.ResetHighlightSettings();
        }
        protected override void ReadFile() {
            text.LoadFile(R0());
            // Only a file starting with an XML declaration switches to XML highlighting; other
            // files keep the current set.
            if(text.Text.StartsWith("<?xml version=\"")) {
                text.T6(HighlightSet.FindByLanguage("XML"));
                text.RefreshHighlight();
            }
            // Loading raises TextChanged, so the modified flag is cleared after the load.
            X0(false);
        }
        protected override void WriteFile() {
            // Pending edits are flushed before Text is read so the saved file is complete.
            text.FlushPendingLine();
            // UTF8Encoding(true) writes a byte order mark; false overwrites the existing file
            // instead of appending.
            using(StreamWriter writer=new StreamWriter(R0(),false,new UTF8Encoding(true))) {
                writer.Write(text.Text);
            }
        }
        protected override void OnDocumentAccessChanged() {
            text.ReadOnly=a0();
        }
        protected override void Reset() {
            base.Reset();
            text.Clear();
            text.ClearUndo();
        }
        protected override void OnActivated(EventArgs e) {
            base.OnActivated(e);
            text.Focus();
        }
        protected override ContextMenu ContextMenu {
            get {
                return text.ContextMenu;
            }
            set {
                text.ContextMenu=value;
            }
        }
        void TextBoxTextChanged(object sender,EventArgs e) {
            // Text changes while the editor is disabled do not mark the document modified.
            if(text.Enabled) {
                X0(true);
            }
        }
        void TextBoxSelectionChanged(object sender,EventArgs e) {
            if(text.SelectionLength>1) {
                // Positions are shown 1-based; a range of two or more characters shows both ends.
                e0(String.Format("{0}, {1} :: {2}, {3}",text.Y6()+1,text.Z6()+1,text.a6()+1,text.b6()+1));
            } else {
                e0(String.Format("{0}, {1}",text.Y6()+1,text.Z6()+1));
            }
        }
        /// <summary>
        /// Gets the view control.
        /// </summary>
        public HighlightingEditor TextControl {
            get {
                return text;
            }
        }
        public override EditFeedback EditFeedbackProvider {
            get {
                return text;
            }
        }
        /// <summary>
        /// Gets/sets the zoom factor of the view.
        /// </summary>
        public float ZoomFactor {
            get {
                return text.ZoomFactor;
            }
            set {
                // The change check happens before assigning, so ZoomChanged fires only on a real
                // change.
                bool b=value!=text.ZoomFactor;
                text.ZoomFactor=value;
                if(b && zoomChanged!=null) zoomChanged(this,EventArgs.Empty);
            }
        }
    }
}
