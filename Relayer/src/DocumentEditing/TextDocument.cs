/*
 * A document pane that edits a text file in a HighlightingEditor, which is created when the dock
 * site builds its controls. Loading switches to XML highlighting when the text opens with an XML
 * declaration, then clears Modified. Saving writes the editor text as UTF-8, and user edits mark
 * the document modified while the editor is enabled. Selection moves update the status text with
 * 1-based positions, and real zoom changes raise ZoomChanged.
 */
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
    public class TextDocument:DocumentForm,FileEditor,ITextControlHost {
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
            NewDocumentName="Text";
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
            text.LoadFile(FileName);
            // Only a literal XML declaration at the very start of the text is recognized. Leading
            // whitespace or a single-quoted version leaves the current highlighter in place.
            if(text.Text.StartsWith("<?xml version=\"")) {
                text.Highlighter=HighlightSet.FindByLanguage("XML");
                text.RefreshHighlight();
            }
            // Loading replaces the editor text, which can raise TextChanged and set Modified, so
            // the flag is cleared after the load.
            Modified=false;
        }
        protected override void WriteFile() {
            text.FlushPendingLine();
            // append=false replaces any existing file. UTF8Encoding(true) makes the writer emit a
            // UTF-8 byte order mark before the text.
            using(StreamWriter writer=new StreamWriter(FileName,false,new UTF8Encoding(true))) {
                writer.Write(text.Text);
            }
        }
        protected override void OnDocumentAccessChanged() {
            text.ReadOnly=EditorLocked;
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
            // Changes made while the editor is disabled do not mark the document modified.
            if(text.Enabled) {
                Modified=true;
            }
        }
        void TextBoxSelectionChanged(object sender,EventArgs e) {
            if(text.SelectionLength>1) {
                StatusText=String.Format("{0}, {1} :: {2}, {3}",text.SelectionStartLine+1,text.SelectionStartCol+1,text.SelectionEndLine+1,text.SelectionEndCol+1);
            } else {
                StatusText=String.Format("{0}, {1}",text.SelectionStartLine+1,text.SelectionStartCol+1);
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
                // The comparison is made before assigning, so the event fires only for a real
                // change and not when the same factor is set again.
                bool changed=value!=text.ZoomFactor;
                text.ZoomFactor=value;
                if(changed && zoomChanged!=null) zoomChanged(this,EventArgs.Empty);
            }
        }
    }
}
