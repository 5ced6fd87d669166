/*
 * Extends RichTextBox into a source editor that keeps syntax highlighting current through typing,
 * paste, drop, cut, indent, undo and file loading. Typing marks the caret line pending (mChanged,
 * mChangedLine); navigation keys, mouse presses and focus loss flush it. The edit methods select
 * the affected whole lines and call ApplyHighlighter, which hands the work to the shared hidden
 * mHighlightBuffer editor: it highlights a copy of the selection as RTF and writes it back as
 * SelectedRtf. While mModifying is set, OnTextChanged marks no lines and WndProc drops WM_PAINT.
 * Line queries go through a SendMessage overload that answers from managed members under Mono.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Text;
using System.IO;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Drawing.Printing;

namespace MenuReaders.Lab.Forms
{
    public class HighlightingEditor : RichTextBox, EditFeedback
    {
        #region API

        #region Structures

        /// <summary>
        /// Mirrors the Win32 GETTEXTEX structure for EM_GETTEXTEX: buffer size in bytes, flags,
        /// code page and the two default-character pointers, which stay zero here.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA1801:ReviewUnusedParameters", MessageId = "usr32")]
        struct GetTextExStruct
        {
            public Int32 ByteCount;
            public Int32 Flags;
            public Int32 CodePage;
            public IntPtr DefaultCharBuffer;
            public IntPtr UsedDefaultCharBuffer;
        };
        /// <summary>
        /// Mirrors GETTEXTLENGTHEX: how the length is counted and in which code page.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        struct GetTextLengthExStruct
        {
            public Int32 Flags;
            public Int32 CodePage;
        };

        /// <summary>
        /// Mirrors the Win32 RECT, filled in twips inside FormatRangeStruct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA1801:ReviewUnusedParameters", MessageId = "usr32")]
        struct NativeRect
        {
            public Int32 Left;
            public Int32 Top;
            public Int32 Right;
            public Int32 Bottom;
        };

        /// <summary>
        /// Mirrors CHARRANGE: the first character and the character after the last, as PrintTo
        /// fills it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA1801:ReviewUnusedParameters", MessageId = "usr32")]
        struct CharRangeStruct
        {
            public Int32 MinPosition;
            public Int32 MaxPosition;
        };

        /// <summary>
        /// Mirrors FORMATRANGE; PrintTo marshals it into unmanaged memory for EM_FORMATRANGE, with
        /// the printer device context in both handle fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        [SuppressMessage("Microsoft.Performance", "CA1815:OverrideEqualsAndOperatorEqualsOnValueTypes")]
        [SuppressMessage("Microsoft.Reliability", "CA1801:ReviewUnusedParameters", MessageId = "usr32")]
        struct FormatRangeStruct
        {
            public IntPtr Device;
            public IntPtr DeviceTarget;
            public NativeRect DrawRect;
            public NativeRect PageBounds;
            public CharRangeStruct CharRange;
        };

        #endregion


        /// <summary>
        /// The StringBuilder receives the text that EM_GETTEXTEX copies out.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 SendMessage(IntPtr hWnd, Int32 msg, ref GetTextExStruct wParam, StringBuilder lParam);
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern Int32 SendMessage(IntPtr hWnd, Int32 msg, ref GetTextLengthExStruct wParam, Int32 lParam);
        /// <summary>
        /// Pointer form, used by PrintTo to pass the marshalled FORMATRANGE and to clear the
        /// control's cached format data.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, Int32 msg, IntPtr wp, IntPtr lp);
        /// <summary>
        /// Raw integer form; only the managed SendMessage wrapper below calls it, and only on
        /// native platforms.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto, EntryPoint = "SendMessage")]
        private static extern Int32 SendMessageNative(IntPtr hWnd, Int32 msg, Int32 wParam, Int32 lParam);

        /// <summary>
        /// The line messages. Under Mono user32 answers 0 (its RichTextBox is no RichEdit), so the
        /// managed RichTextBox members give the answers there.
        /// </summary>
        private Int32 SendMessage(IntPtr hWnd, Int32 msg, Int32 wParam, Int32 lParam)
        {
            if (mNativeEdit)
                return SendMessageNative(hWnd, msg, wParam, lParam);
            // A negative wParam stands for the caret line, following the Win32 convention of -1;
            // here the selection start gives that line.
            if (msg == EM_LINEFROMCHAR)
                return GetLineFromCharIndex(wParam < 0 ? base.SelectionStart : wParam);
            if (msg == EM_LINEINDEX)
                return wParam < 0 ? GetFirstCharIndexOfCurrentLine() : GetFirstCharIndexFromLine(wParam);
            Int32 line = GetLineFromCharIndex(Math.Max(wParam, 0)); // EM_LINELENGTH
            Int32 next = GetFirstCharIndexFromLine(line + 1);
            return (next < 0 ? TextLength : next - 1) - GetFirstCharIndexFromLine(line);
        }
        #endregion
        #region Constants

        /// <summary>
        /// Win32 message and flag values; the three RichEdit text and format messages lie above
        /// WM_USER.
        /// </summary>
        const Int32 WM_USER = 1024;
        const Int32 EM_GETTEXTEX = 1118;
        const Int32 EM_GETTEXTLENGTHEX = 1119;
        const Int32 EM_FORMATRANGE = 1081;
        const Int32 EM_LINEFROMCHAR = 201;
        const Int32 EM_LINEINDEX = 187;
        const Int32 EM_LINELENGTH = 193;
        const Int32 GTL_DEFAULT = 0;
        const Int32 GT_DEFAULT = 0;
        /// <summary>
        /// GTL_CLOSE asks for a quick length that may exceed the real one; the Text getter uses it
        /// only to size its buffer.
        /// </summary>
        const Int32 GTL_CLOSE = 4;
        const Int32 CP_ACP = 0;
        const Int32 CP_UNICODE = 1200;

        /// <summary>
        /// The code page for EM_GETTEXTEX and EM_GETTEXTLENGTHEX: Unicode, or ANSI on
        /// Win32Windows platforms.
        /// </summary>
        static Int32 mCodePage = CP_UNICODE;
        /// <summary>
        /// False under Mono, where the control is not a RichEdit window and user32 answers 0.
        /// </summary>
        static readonly bool mNativeEdit = !WeifenLuo.WinFormsUI.Docking.Win32Helper.IsRunningOnMono;
        /// <summary>
        /// Used only by PrintTo to scale the page rectangles.
        /// </summary>
        const Double FONT_PT_TO_HUNDREDTH_IN = 14.4;

        /// <summary>
        /// One hidden editor shared by every instance; ApplyHighlighter runs HighlightSelection on
        /// it with the visible editor as argument, and it is disposed on application exit.
        /// </summary>
        static HighlightingEditor mHighlightBuffer = new HighlightingEditor();
        /// <summary>
        /// Matches the run of leading whitespace at the start of a line, possibly empty; smart
        /// indent copies it to the new line, e.g. four spaces before "if" give four spaces on the
        /// next line.
        /// </summary>
        static Regex mBlanksRegex = new Regex(@"\s*");
        /// <summary>
        /// Loaded from a resource embedded next to this type; OnMouseMove shows it over the
        /// selection margin.
        /// </summary>
        static Cursor mLeftBorderCursor = new Cursor(typeof(HighlightingEditor), "NORMAL03.CUR");

        static HighlightingEditor()
        {
            // Win32Windows platforms get the ANSI code page for the text messages; all others keep
            // Unicode.
            System.PlatformID x = Environment.OSVersion.Platform;
            switch (x)
            {
                case PlatformID.Win32Windows:
                    mCodePage = CP_ACP;
                    break;
                default:
                    break;
            }
            // The static cursor and buffer editor live until the application exits and are
            // disposed then.
            Application.ApplicationExit += new EventHandler(Application_ApplicationExit);
        }

        static void Application_ApplicationExit(object sender, EventArgs e)
        {
            mLeftBorderCursor.Dispose();
            mHighlightBuffer.Dispose();
        }

        #endregion
        #region RichTextBox overrides

        public HighlightingEditor()
        {
            // Settings for editing code: tabs are typed, dropped text is accepted, the selection
            // stays visible without focus, lines do not wrap, and a selection margin on the left
            // allows whole-line selection.
            this.AcceptsTab = true;
            this.AllowDrop = true;
            this.AutoWordSelection = false;
            this.DetectUrls = true;
            this.Font = new Font("Lucida Console", 9f);
            this.HideSelection = false;
            this.ShowSelectionMargin = true;
            this.Multiline = true;
            this.WordWrap = false;
            this.ScrollBars = RichTextBoxScrollBars.ForcedBoth;
        }

        public override string Text
        {
            get
            {
                // Under Mono the base property is used; natively the text is fetched with two
                // messages, a close length estimate and then EM_GETTEXTEX into a buffer sized from
                // it.
                if (!mNativeEdit)
                    return base.Text;
                GetTextLengthExStruct r = new GetTextLengthExStruct();
                r.Flags = GTL_CLOSE;
                r.CodePage = mCodePage;
                Int32 count = SendMessage(this.Handle, EM_GETTEXTLENGTHEX, ref r, 0);
                GetTextExStruct t = new GetTextExStruct();
                // Two bytes a character, with room for the terminator beyond the reported length.
                t.ByteCount = (count + 1) * 2;
                t.Flags = GT_DEFAULT;
                t.CodePage = mCodePage;
                StringBuilder b = new StringBuilder(t.ByteCount);
                SendMessage(this.Handle, EM_GETTEXTEX, ref t, b);
                return b.ToString();
            }
            set
            {
                base.Text = value;
            }
        }

        public override int TextLength
        {
            get
            {
                // Returns 0 once disposed, before Handle is touched.
                if (IsDisposed)
                    return 0;
                // Natively the length comes from EM_GETTEXTLENGTHEX with default counting in the
                // chosen code page.
                if (!mNativeEdit)
                    return base.TextLength;
                GetTextLengthExStruct lengthInfo = new GetTextLengthExStruct();
                lengthInfo.Flags = GTL_DEFAULT;
                lengthInfo.CodePage = mCodePage;
                return SendMessage(this.Handle, EM_GETTEXTLENGTHEX, ref lengthInfo, 0);
            }
        }
        #endregion

        #region Event handling

        /// <summary>
        /// Set when the user edits; mChangedLine is the caret line at that edit, highlighted again
        /// later by FlushPendingLine or a navigation key.
        /// </summary>
        bool mChanged;
        int mChangedLine;
        /// <summary>
        /// Set by a mouse press and consumed by OnDragEnter: if it is still set there, the drag
        /// started in this editor and its selection start is taken as the drag source.
        /// </summary>
        bool mDragging;
        /// <summary>
        /// Length of the dropped plain text, used by OnTextChanged to highlight again the lines it
        /// covers.
        /// </summary>
        int mDragLength;
        /// <summary>
        /// Set after a Tab indent; the next text change is undone and the lines mTabbedLineFrom to
        /// mTabbedLineTo, stored by IndentLines, are selected again.
        /// </summary>
        bool mOverTabbed;
        int mTabbedLineFrom;
        int mTabbedLineTo;
        /// <summary>
        /// Set through Highlighter, which also prepares it; null turns all highlighting off.
        /// </summary>
        HighlightConfiguration mHighlighter;
        /// <summary>
        /// True during UndoEdit and RedoEdit, so their text changes do not mark a line as edited.
        /// </summary>
        bool mMoving;
        /// <summary>
        /// True while the code itself rewrites text or selections for highlighting: OnTextChanged
        /// marks nothing and WndProc drops paints.
        /// </summary>
        bool mModifying;
        /// <summary>
        /// True during LoadFile, which keeps the TextChanged event from reaching subscribers.
        /// </summary>
        bool mLoading;

        /// <summary>
        /// Holds a character index, the selection start when a drag from this editor entered; -1
        /// when the drop came from outside.
        /// </summary>
        int mPostEditLine = -1;
        /// <summary>
        /// Set to the caret line by OnDragDrop; any value of 0 or more tells OnTextChanged that a
        /// drop is pending.
        /// </summary>
        int mPreEditLine = -1;
        protected override void OnTextChanged(EventArgs e)
        {
            // Changes made by highlighting or by undo and redo are not user edits, so only other
            // changes mark the caret line.
            if (!mModifying && !mMoving)
            {
                mChanged = true;
                mChangedLine = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);   // get current line
            }

            // The indent itself was done by IndentLines; mOverTabbed is set only after that
            // returns, so the indent's own changes pass and only the next change is reverted.
            if (mOverTabbed)
            {
                UndoEdit();
                mOverTabbed = false;
                SelectLineRange(mTabbedLineFrom, mTabbedLineTo);
            }

            if (mPreEditLine >= 0)
            {
                if (mHighlighter != null)
                {
                    Int32 cursor = base.SelectionStart;
                    mModifying = true;

                    if (mPostEditLine >= 0)
                    {
                        // added
                        if (cursor < mPostEditLine)
                            mPostEditLine += mDragLength;
                        // A drag within this editor: if the drop landed before the source, the
                        // source text sits later by the dropped length. Example: source at 10, 5
                        // characters, caret at 4, so the source counts from 15, and whole lines
                        // from character 4 to 20 are highlighted, covering both places.
                        SelectCoveringLines(mPostEditLine, mDragLength, cursor, mDragLength);
                        mPostEditLine = -1;
                        ApplyHighlighter();
                        Select(cursor, mDragLength);
                    }
                    else
                    {
                        // removed
                        SelectCoveringLines(cursor - mDragLength, mDragLength, cursor - mDragLength, mDragLength);
                        // For a drop from outside, the caret is taken to follow the dropped text,
                        // so the mDragLength characters before it are highlighted with their
                        // lines; afterwards the caret stays where it was.
                        ApplyHighlighter();
                        Select(cursor, 0);
                    }
                    mModifying = false;
                }
                // Clearing both markers ends the drop handling, and the line edit the drop caused
                // counts as highlighted.
                mPreEditLine = -1;
                mChanged = false;
            }

            // During LoadFile subscribers get no TextChanged.
            if (!mLoading)
                base.OnTextChanged(e);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);

            // Only text-like data (plain text, RTF, string or HTML) may be dropped; anything else
            // is refused.
            if (!drgevent.Data.GetDataPresent(DataFormats.Text) && !drgevent.Data.GetDataPresent(DataFormats.Rtf) && !drgevent.Data.GetDataPresent(DataFormats.StringFormat) && !drgevent.Data.GetDataPresent(DataFormats.Html))
                drgevent.Effect = DragDropEffects.None;
            else
            {
                mPostEditLine = -1;
                // mDragging from OnMouseDown means this drag began here, so the current selection
                // start is the source position of a move.
                if (mDragging)
                {
                    mPostEditLine = base.SelectionStart;
                    mDragging = false;
                }
                drgevent.Effect = drgevent.AllowedEffect;
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);

            if (!drgevent.Data.GetDataPresent(DataFormats.Text) && !drgevent.Data.GetDataPresent(DataFormats.Rtf) && !drgevent.Data.GetDataPresent(DataFormats.StringFormat) && !drgevent.Data.GetDataPresent(DataFormats.Html))
                drgevent.Effect = DragDropEffects.None;
            else
            {
                // The caret line here only marks a pending drop for OnTextChanged.
                mPreEditLine = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
                // Data that carries only RTF or HTML has no Text format: its length counts as 0.
                mDragLength = Convert.ToString(drgevent.Data.GetData(DataFormats.Text)).Length;
                drgevent.Effect = drgevent.AllowedEffect;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // The listed Ctrl combinations, and Ctrl+Shift+A, are marked handled so the control
            // does nothing for them. Undo, redo, cut and paste go through the highlight-aware
            // methods, and in a read-only editor they are still swallowed.
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Oemplus:
                    case Keys.D1:
                    case Keys.D2:
                    case Keys.D5:
                    case Keys.E:
                    case Keys.J:
                    case Keys.L:
                    case Keys.R:
                        e.Handled = true;
                        break;
                    case Keys.A:
                        if (e.Shift)
                            e.Handled = true;
                        break;
                    case Keys.Z:
                        if (!this.ReadOnly)
                            UndoEdit();
                        e.Handled = true;
                        break;
                    case Keys.Y:
                        if (!this.ReadOnly)
                            RedoEdit();
                        e.Handled = true;
                        break;
                    case Keys.X:
                        if (!this.ReadOnly)
                            CutWithHighlight();
                        e.Handled = true;
                        break;
                    case Keys.V:
                        if (!this.ReadOnly)
                            PasteWithHighlight();
                        e.Handled = true;
                        break;
                }
            }

            // Keys that move the caret or commit a line end the edit of the pending line. KeyDown
            // comes before the control moves the caret, so line -1 is still the edited line; under
            // Mono the undo history is cleared as in FlushPendingLine.
            if (mChanged)
            {
                switch (e.KeyCode)
                {
                    case Keys.LButton:
                    case Keys.Enter:
                    case Keys.PageUp:
                    case Keys.PageDown:
                    case Keys.End:
                    case Keys.Home:
                    case Keys.Left:
                    case Keys.Up:
                    case Keys.Right:
                    case Keys.Down:
                    case Keys.Insert:
                        mChanged = false;
                        RehighlightLine(-1);
                        if (!mNativeEdit)
                            ClearUndo();
                        break;
                }
            }

            // smart-indent
            if (!base.ReadOnly)
                if (e.KeyCode == Keys.Enter || e.KeyCode == Keys.Return)
                {
                    // Smart indent: the caret line's start and length give its text, and its
                    // leading whitespace is typed after the new line break. Example: Enter in "
                    // x = 1" inserts a break followed by four spaces at the caret.
                    Int32 here = SendMessage(base.Handle, EM_LINEINDEX, -1, 0);
                    Int32 lineLen = SendMessage(base.Handle, EM_LINELENGTH, here, 0);
                    string thisLine = Text.Substring(here, lineLen);
                    Match m = mBlanksRegex.Match(thisLine);
                    if (!mNativeEdit)
                    {
                        // Mono: its key press would add a second line break, and after an RTF
                        // load its caret must be placed again before inserting there.
                        e.SuppressKeyPress = true;
                        base.Select(base.SelectionStart, base.SelectionLength);
                    }
                    this.SelectedText = "\n";
                    this.SelectedText = m.Value;
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Tab && this.SelectionLength != 0)
                {
                    //tab indent
                    Int32 currSelection = base.SelectionStart;
                    // Tab indents and Shift+Tab outdents the lines of the selection; afterwards
                    // the caret goes to the old selection start.
                    if (e.Modifiers == Keys.None)
                    {
                        e.Handled = IndentLines(false);
                        base.Select(currSelection, 0);
                    }
                    else if (e.Modifiers == Keys.Shift)
                    {
                        e.Handled = IndentLines(true);
                        base.Select(currSelection, 0);
                    }
                    mOverTabbed = true;
                }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // A click may move the caret off the edited line, so that line is highlighted first;
            // the press may also begin a drag.
            FlushPendingLine();
            mDragging = true;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Over the leftmost 8 pixels, the selection margin, the margin cursor is shown, and
            // elsewhere the text beam; each is assigned only when it differs from the current one.
            if (e.X <= 8 && this.Cursor != mLeftBorderCursor)
            {
                this.Cursor = mLeftBorderCursor;
            }
            else if (e.X > 8 && this.Cursor != Cursors.IBeam)
            {
                this.Cursor = Cursors.IBeam;
            }
        }
        protected override void OnLostFocus(EventArgs e)
        {
            // Leaving the editor highlights the pending line before focus goes.
            FlushPendingLine();
            base.OnLostFocus(e);
        }

        protected override void OnLinkClicked(LinkClickedEventArgs e)
        {
            base.OnLinkClicked(e);
            Uri link;
            // Only links that TryGetWebLink accepts are opened, through the system's default
            // handler.
            if (TryGetWebLink(e.LinkText, out link))
                System.Diagnostics.Process.Start(link.AbsoluteUri);
        }

        /// <summary>
        /// Accepts absolute http, https, ftp and mailto URIs; text that does not parse as an
        /// absolute URI is tried again with the http scheme prefixed. Empty or null text, and other
        /// schemes such as file, give false with link null.
        /// </summary>
        private static bool TryGetWebLink(string text, out Uri link)
        {
            link = null;
            if (String.IsNullOrEmpty(text))
                return false;
            Uri candidate;
            if (!Uri.TryCreate(text.Trim(), UriKind.Absolute, out candidate)
                && !Uri.TryCreate(Uri.UriSchemeHttp + Uri.SchemeDelimiter + text.Trim(), UriKind.Absolute, out candidate))
                return false;
            string scheme = candidate.Scheme;
            if (scheme != Uri.UriSchemeHttp && scheme != Uri.UriSchemeHttps
                && scheme != Uri.UriSchemeFtp && scheme != Uri.UriSchemeMailto)
                return false;
            link = candidate;
            return true;
        }

        protected override void OnReadOnlyChanged(EventArgs e)
        {
            base.OnReadOnlyChanged(e);
            // setting readonly, clears selection
            // so I "emulate" return with same selection
            OnSelectionChanged(e);
        }

        #endregion

        #region Text selection, reset and redo
        /// <summary>
        /// Highlights a certain line of the text again and keeps the selection
        /// </summary>
        private void RehighlightLine(Int32 line)
        {
            // Without a highlighter nothing happens. The selection is saved, the line is selected
            // and highlighted with mModifying set, and then the selection is restored; -1 means
            // the caret line.
            if (mHighlighter != null)
            {
                Int32 currSelection = base.SelectionStart;
                Int32 currSelectionLength = this.SelectionLength;

                mModifying = true;
                SelectLine(line);
                ApplyHighlighter();
                mModifying = false;

                if (currSelection >= 0)
                    base.Select(currSelection, currSelectionLength);
            }
        }

        /// <summary>
        /// Selects a certain line of the text
        /// </summary>
        public void SelectLine(Int32 line)
        {
            // The selection covers the line's characters without its line break.
            Int32 index = SendMessage(base.Handle, EM_LINEINDEX, line, 0);
            Int32 length = SendMessage(base.Handle, EM_LINELENGTH, index, 0);
            base.Select(index, length);
        }

        /// <summary>
        /// Selects a range of lines of the text
        /// </summary>
        public void SelectLineRange(Int32 lineFrom, Int32 lineTo)
        {
            Int32 min = Math.Min(lineFrom, lineTo);
            Int32 max = Math.Max(lineFrom, lineTo);
            Int32 startIndex = SendMessage(base.Handle, EM_LINEINDEX, min, 0);
            Int32 endIndex = SendMessage(base.Handle, EM_LINEINDEX, max, 0);
            endIndex += SendMessage(base.Handle, EM_LINELENGTH, endIndex, 0);
            base.Select(startIndex, endIndex - startIndex);
        }

        private void SelectCoveringLines(Int32 i1, Int32 n1, Int32 i2, Int32 n2)
        {
            // Selects the whole lines that cover both character ranges, from the lower start to
            // the higher end.
            Int32 firstLine = SendMessage(base.Handle, EM_LINEFROMCHAR, Math.Min(i1, i2), 0);
            Int32 lastLine = SendMessage(base.Handle, EM_LINEFROMCHAR, Math.Max(i1 + n1, i2 + n2), 0);
            SelectLineRange(firstLine, lastLine);
        }

        protected override void WndProc(ref Message m)
        {
            // Skipping WM_PAINT hides the selection jumps and RTF swaps done while highlighting,
            // and all painting while PaintSuppressed is set.
            if (m.Msg == 0x000F && (mModifying || mPaintSuppressed))
            { // 0x000F / WM_PAINT
                m.Result = System.IntPtr.Zero;
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        public void RefreshHighlight()
        {
            if (mHighlighter != null)
            {
                mModifying = true;
                // Highlighting the full RTF replaces the content, so the undo history is cleared
                // and the caret is put at the start. Mono's writer escapes the backslashes and
                // braces of a text run only within the run's length before escaping, and writes a
                // non-ASCII character as \' and its hex code of any length, so its text does not
                // read back right: there the body is written from the plain text, after Mono's
                // header without the colours of an earlier highlighting (a second colour table
                // would mix up the colours). It gets a \viewkind, where the colour table goes, a
                // \par on the next line for each line break, as Mono writes it, and \uN? for a
                // non-ASCII character (N its signed 16-bit code).
                string rtf = this.Rtf;
                if (!mNativeEdit)
                {
                    // Example: "a{b}", a break and "c" become "a\{b\}", a break and "\par c".
                    string text = Regex.Replace(base.Text, @"[\\{}]", @"\$0").Replace("\n", "\n\\par ");
                    text = Regex.Replace(text, @"[^\x00-\x7F]", m => @"\u" + (Int16)m.Value[0] + "?");
                    // Relies on the control's RTF containing \pard: the header before it is kept,
                    // minus any colour table, and the rebuilt body is appended.
                    rtf = Regex.Replace(rtf.Substring(0, rtf.IndexOf(@"\pard")), @"\{\\colortbl[^}]*\}", "") + @"\viewkind4\pard " + text + "}";
                }
                // The highlighter rewrites the whole RTF document, and assigning the result
                // replaces the content.
                this.Rtf = mHighlighter.Highlight(rtf);
                mModifying = false;
                this.ClearUndo();
                this.Select(0, 0);
                mChanged = false;
            }
        }

        void ApplyHighlighter()
        {
            // Uses this editor's own configuration; with none, HighlightSelection does nothing.
            ApplyHighlighter(Highlighter);
        }

        /// <summary>
        /// Runs on the shared buffer editor, with this editor passed as the one whose selection is
        /// highlighted.
        /// </summary>
        public void ApplyHighlighter(HighlightConfiguration highlighter)
        {
            mHighlightBuffer.HighlightSelection(this, highlighter);
        }
        /// <summary>
        /// Runs on the buffer, so this is the buffer and ctl is the visible editor; a null
        /// highlighter does nothing.
        /// </summary>
        private void HighlightSelection(HighlightingEditor ctl, HighlightConfiguration highlighter)
        {
            if (highlighter != null && !mNativeEdit)
            {
                // Mono garbles the text when it replaces the selection with RTF (braces are lost,
                // line breaks added and line ends broken), so there the whole text is highlighted
                // again, which keeps it exactly; the caller puts its selection back. That scrolls
                // to the start, so the character at the top left is put back at the top: from the
                // end, selecting it scrolls it to the first row.
                Int32 top = ctl.GetCharIndexFromPosition(Point.Empty);
                ctl.RefreshHighlight();
                ctl.Select(ctl.TextLength, 0);
                ctl.Select(top, 0);
            }
            else if (highlighter != null)
            {
                // The buffer takes the target's font and colour so the RTF it writes back matches
                // the surrounding text. It copies the selected plain text, highlights its own
                // whole content with the given configuration, and hands the result to the target
                // as SelectedRtf, which replaces the selection.
                this.Font = ctl.Font;
                this.ForeColor = ctl.ForeColor;
                base.Clear();
                this.Highlighter = highlighter;
                this.SelectedText = ctl.SelectedText;
                RefreshHighlight();
                base.SelectAll();
                ctl.SelectedRtf = base.SelectedRtf;
                // The buffer is emptied and its undo cleared, so nothing is held between calls.
                base.Clear();
                base.ClearUndo();
            }
        }
        #endregion
        #region Text changing

        public void CutWithHighlight()
        {
            // After the cut the text on both sides meets on the caret line, which is highlighted
            // again at once, so nothing is left pending.
            base.Cut();
            RehighlightLine(-1);
            mChanged = false;
        }

        public void PasteWithHighlight()
        {
            mModifying = true;
            Int32 lineBefore = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            base.Paste(DataFormats.GetFormat(DataFormats.Text));
            Int32 cursor = base.SelectionStart;
            Int32 lineAfter = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            if (mHighlighter != null)
            {
                SelectLineRange(lineBefore, lineAfter);
                ApplyHighlighter();
                base.Select(cursor, 0);
            }
            mModifying = false;
            mChanged = false;
        }

        public void InsertText(String text)
        {
            // Same steps as PasteWithHighlight, with the text typed over the current selection.
            mModifying = true;
            Int32 lineBefore = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            this.SelectedText = text;
            Int32 cursor = base.SelectionStart;
            Int32 lineAfter = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            if (mHighlighter != null)
            {
                SelectLineRange(lineBefore, lineAfter);
                ApplyHighlighter();
            }
            mModifying = false;
            mChanged = false;
            base.Select(cursor, 0);
        }

        public void InsertTextAs(String text, String language)
        {
            // Highlights the inserted lines with the configuration FindByLanguage returns,
            // whatever this editor's own Highlighter is; a null result leaves them as typed.
            mModifying = true;
            Int32 lineBefore = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            this.SelectedText = text;
            Int32 cursor = base.SelectionStart;
            Int32 lineAfter = SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            SelectLineRange(lineBefore, lineAfter);
            ApplyHighlighter(HighlightSet.FindByLanguage(language));
            mModifying = false;
            mChanged = false;
            base.Select(cursor, 0);
        }

        /// <summary>
        /// mMoving keeps the restored text from being marked as an edit. Natively a highlighted
        /// edit leaves two undo steps, the edit and then its highlighting, so with a highlighter
        /// Undo runs twice; flushing first gives a pending edit its highlighting step, so both
        /// steps are there to undo.
        /// </summary>
        public void UndoEdit()
        {
            mMoving = true;
            // Under Mono highlighting adds no undo step (see HighlightSelection), so the pending
            // line is not flushed and one undo reverts the edit.
            if (mNativeEdit)
                FlushPendingLine();
            if (mHighlighter != null && mNativeEdit)
                base.Undo();
            base.Undo();
            // Mono's Undo and Redo do not repaint.
            if (!mNativeEdit)
                Invalidate();
            mMoving = false;
        }
        public void RedoEdit()
        {
            // Mirrors UndoEdit: natively, with a highlighter, the edit and its highlighting are
            // redone as two steps.
            mMoving = true;
            if (mHighlighter != null && mNativeEdit)
                base.Redo();
            base.Redo();
            if (!mNativeEdit)
                Invalidate();
            mMoving = false;
        }

        public new void LoadFile(String path)
        {
            // While loading, TextChanged reaches no subscribers. The highlighter is chosen from
            // the path's extension even when no file exists there, and a missing file leaves the
            // editor empty. After reading, RefreshHighlight highlights the whole text, clears undo
            // and puts the caret at the start.
            mLoading = true;
            base.Clear();
            this.ForeColor = this.ForeColor;
            Highlighter = HighlightSet.FindByExtension(path);
            if (File.Exists(path))
            {
                // Mono's LoadFile drops the last line break, so the text is read directly there.
                if (mNativeEdit)
                    base.LoadFile(path, RichTextBoxStreamType.PlainText);
                else
                    base.Text = File.ReadAllText(path);
                RefreshHighlight();
            }
            mLoading = false;
        }

        public void GoToPosition(Int32 line, Int32 chr)
        {
            // A line that does not exist gives a negative start, taken as 0, so chr then counts
            // from the top of the text.
            Int32 index = SendMessage(base.Handle, EM_LINEINDEX, line, 0);
            if (index < 0)
                index = 0;
            base.Select(index + chr, 0);
        }

        public void CollapseSelectionEnd()
        {
            // Moves the caret to the end of the selection and empties the selection.
            Int32 currSelection = base.SelectionStart + this.SelectionLength;
            if (currSelection < 0)
                currSelection = 0;
            base.Select(currSelection, 0);
        }

        public void SelectToEnd()
        {
            // The length reaches one past the last character, counted from the selection start.
            base.Select(base.SelectionStart, this.TextLength + 1 - base.SelectionStart);
        }
        #endregion
        #region Properties

        [Browsable(false)]
        [DefaultValue(null)]
        public HighlightConfiguration Highlighter
        {
            get
            {
                return mHighlighter;
            }
            set
            {
                // PrepareReplacements runs once for each newly assigned configuration; assigning
                // the current one again does nothing.
                if (value != mHighlighter)
                {
                    mHighlighter = value;
                    if (mHighlighter != null)
                        mHighlighter.PrepareReplacements();
                }
            }
        }
        #endregion
        #region Tab Indentation
        public void IndentSelection()
        {
            IndentLines(false);
        }
        public void OutdentSelection()
        {
            IndentLines(true);
        }

        bool IndentLines(Boolean decrease)
        {
            // A selection ending in a line break would also take in the next line, so it is
            // shortened by one.
            if (this.SelectedText.EndsWith("\n"))
                this.SelectionLength = this.SelectionLength - 1;
            Int32 len = this.SelectionLength;
            // The line range is stored for OnTextChanged, which selects it again after the next
            // change when Tab caused this call.
            Int32 lineFrom = mTabbedLineFrom = SelectionStartLine;
            Int32 lineTo = mTabbedLineTo = SelectionEndLine;
            if (len != 0)
            {
                // Whole lines are selected and their RTF is edited as text. Indenting turns the
                // first space of the RTF into \tab plus a space and puts \tab after each \par and
                // line break; where such a \tab is followed by the closing brace, that text is
                // replaced by the plain \par and break. Outdenting removes the first \tab not at
                // the very start and one \tab after each line break.
                SelectLineRange(lineFrom, lineTo);
                String search = @"\par" + Environment.NewLine;
                String replace = search + @"\tab ";
                StringBuilder sb = new StringBuilder(SelectedRtf);
                if (!decrease)
                {
                    Int32 lastTabstop = SelectedRtf.IndexOf(" ");
                    sb.Replace(" ", @"\tab ", lastTabstop, 1);
                    sb.Replace(search, replace);
                    sb.Replace(replace + @"}", search);
                }
                else
                {
                    Int32 tabrmv = SelectedRtf.IndexOf(@"\tab");
                    if (tabrmv > 0)
                        sb.Replace(@"\tab", "", tabrmv, 4);
                    sb.Replace("\n" + @"\tab ", "\n");
                    sb.Replace("\n" + @"\tab\", "\n" + @"\");
                }
                // The selection is emptied before the new RTF goes in, and the same lines are
                // selected again afterwards; without a selection false is returned and the text is
                // left as it is.
                this.SelectedText = "";
                SelectedRtf = sb.ToString();
                SelectLineRange(lineFrom, lineTo);
                mChanged = false;
                return true;
            }
            return false;
        }
        #endregion

        internal void FlushPendingLine()
        {
            if (mChanged)
            {
                // The recorded line is used rather than the caret line, since the caret may have
                // moved away by now.
                RehighlightLine(mChangedLine);
                mChanged = false;
                // Mono records all typing as one undo step at the place of its first character,
                // so its history is cleared where the re-highlight clears it in a highlighted file.
                if (!mNativeEdit)
                    ClearUndo();
            }
        }

        [Browsable(false)]
        public Int32 SelectionStartLine
        {
            get
            {
                return SendMessage(base.Handle, EM_LINEFROMCHAR, -1, 0);
            }
        }

        [Browsable(false)]
        public Int32 SelectionStartCol
        {
            get
            {
                Int32 start = base.SelectionStart;
                Int32 lineFrom = SendMessage(base.Handle, EM_LINEINDEX, SelectionStartLine, 0);
                return start - lineFrom;
            }
        }

        [Browsable(false)]
        public Int32 SelectionEndLine
        {
            get
            {
                // Uses the index just past the selection, so a selection ending right after a line
                // break reports the next line.
                return SendMessage(base.Handle, EM_LINEFROMCHAR, base.SelectionStart + this.SelectionLength, 0);
            }
        }

        [Browsable(false)]
        public Int32 SelectionEndCol
        {
            get
            {
                Int32 end = base.SelectionStart + this.SelectionLength;
                Int32 lineTo = SendMessage(base.Handle, EM_LINEINDEX, SelectionEndLine, 0);
                return end - lineTo;
            }
        }

        public void SetHighlighter(HighlightConfiguration highlighter) { Highlighter = highlighter; }

        /// <summary>
        /// Prints the characters from charFrom to charTo that fit in the margin bounds of the page
        /// and returns the index after the last one printed.
        /// </summary>
        public int PrintTo(int charFrom, int charTo, PrintPageEventArgs e)
        {
            if (!mNativeEdit)
            {
                // Mono: the plain text is drawn instead of EM_FORMATRANGE.
                int chars, lines;
                string s = base.Text.Substring(charFrom, charTo - charFrom);
                // MeasureString counts the characters that fit the margin rectangle; only those
                // are drawn, and the index after them is returned.
                e.Graphics.MeasureString(s, Font, e.MarginBounds.Size, StringFormat.GenericTypographic, out chars, out lines);
                e.Graphics.DrawString(s.Substring(0, chars), Font, Brushes.Black, e.MarginBounds, StringFormat.GenericTypographic);
                return charFrom + chars;
            }
            // The rectangles are in twips: hundredths of an inch times 14.4.
            FormatRangeStruct fr = new FormatRangeStruct();
            // Example: a left margin of 100 hundredths of an inch becomes 1440 twips.
            fr.DrawRect.Left = (Int32)(e.MarginBounds.Left * FONT_PT_TO_HUNDREDTH_IN);
            fr.DrawRect.Top = (Int32)(e.MarginBounds.Top * FONT_PT_TO_HUNDREDTH_IN);
            fr.DrawRect.Right = (Int32)(e.MarginBounds.Right * FONT_PT_TO_HUNDREDTH_IN);
            fr.DrawRect.Bottom = (Int32)(e.MarginBounds.Bottom * FONT_PT_TO_HUNDREDTH_IN);
            fr.PageBounds.Left = (Int32)(e.PageBounds.Left * FONT_PT_TO_HUNDREDTH_IN);
            fr.PageBounds.Top = (Int32)(e.PageBounds.Top * FONT_PT_TO_HUNDREDTH_IN);
            fr.PageBounds.Right = (Int32)(e.PageBounds.Right * FONT_PT_TO_HUNDREDTH_IN);
            fr.PageBounds.Bottom = (Int32)(e.PageBounds.Bottom * FONT_PT_TO_HUNDREDTH_IN);
            // Characters from charFrom up to charTo are formatted.
            fr.CharRange.MinPosition = charFrom;
            fr.CharRange.MaxPosition = charTo;
            IntPtr hdc = e.Graphics.GetHdc();
            fr.Device = fr.DeviceTarget = hdc;
            IntPtr lp = Marshal.AllocCoTaskMem(Marshal.SizeOf(fr));
            try
            {
                Marshal.StructureToPtr(fr, lp, false);
                // A wParam of 1 renders to the device rather than only measuring. The result is
                // the index of the first character that did not fit, which a caller can pass as
                // charFrom for the next page.
                return SendMessage(this.Handle, EM_FORMATRANGE, new IntPtr(1), lp).ToInt32();
            }
            finally
            {
                // A null lParam frees the format information the control cached.
                SendMessage(this.Handle, EM_FORMATRANGE, IntPtr.Zero, IntPtr.Zero);
                // The unmanaged copy and the device context are released even if the message
                // fails.
                Marshal.FreeCoTaskMem(lp);
                e.Graphics.ReleaseHdc(hdc);
            }
        }

        #region Properties

        bool mPaintSuppressed;
        /// <summary>
        /// While this is true WndProc drops every WM_PAINT; nothing here resets it.
        /// </summary>
        public bool PaintSuppressed
        {
            get
            {
                return mPaintSuppressed;
            }
            set
            {
                mPaintSuppressed = value;
            }
        }

        /// <summary>
        /// Edit flags other than EditCopy are set only when the control can be modified.
        /// EditCopy, SelectionMade and FileCopy depend only on the selection and the text length.
        /// </summary>
        public SelectionStatus SelectionStatus
        {
            get
            {
                Boolean selected = this.SelectionLength > 0;
                Boolean canModify = this.Enabled && !this.ReadOnly && !this.SelectionProtected;
                SelectionStatus stat = SelectionStatus.NotChanged;
                if (canModify)
                {
                    if (this.CanUndo) stat |= SelectionStatus.EditUndo;
                    if (this.CanRedo) stat |= SelectionStatus.EditRedo;
                    if (selected)
                        stat |= SelectionStatus.EditCut;
                    // Paste counts only when the clipboard holds plain text, the one format
                    // PasteWithHighlight pastes.
                    if (this.CanPaste(DataFormats.GetFormat(DataFormats.Text)))
                        stat |= SelectionStatus.EditPaste;
                }

                if (selected)
                    stat |= SelectionStatus.SelectionMade | SelectionStatus.EditCopy;
                if (this.TextLength != 0)
                    stat |= SelectionStatus.FileCopy;
                return stat;
            }
        }
        #endregion
        #region Events
        /// <summary>
        /// Forwards the interface's SelectionChanged to the RichTextBox event of the same name.
        /// </summary>
        event EventHandler EditFeedback.SelectionChanged { add { this.SelectionChanged += value; } remove { this.SelectionChanged -= value; } }
        #endregion
    }
}
