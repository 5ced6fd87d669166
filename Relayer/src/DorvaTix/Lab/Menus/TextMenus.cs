/*
 * Supplies the text-editing commands of a document form: find and replace with history combo
 * boxes, go to line, word-wrap state, and printing of the edited text. The constructor builds the
 * three combo boxes hosted in command items and gives them cue banners taken from related command
 * captions. It also wires a PrintDocument shared by the print and page-setup dialogs.
 * OnAttachWindow follows the attached DocumentForm and, through OnWindowActivated, its text
 * control. That control's selection and state events keep nextFindPos on the caret and keep the
 * command enable states current. Pressing Enter in a combo box runs a search, a replace or a
 * go-to. Search and replace share nextFindPos and the dontCacheEditText flag, so selections made
 * by a search do not move the search start.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Reflection;
using System.Windows.Forms;

using DocumentEditing;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;
using Workbench.Lab;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// TextMenus についての概要の説明です。
	/// </summary>
	internal partial class TextMenus : CommandHandler
	{
        #region メンバ定義

        /// <summary>
        /// メニュー ID。
        /// </summary>
        enum TextCommand
        {
            /// <summary>
            /// Each member's integer value is the index of its item in CommandSet, read through
            /// GetCommand, so the order must match the command items; e.g. CmdEditGoTo is 10.
            /// </summary>
            CmdEditFind,
            CmdEditFindNext,
            WidFindWhatCtrl,
            CmdEditMatchCase,
            CmdEditWholeWord,
            CmdEditSearchUp,
            CmdEditSearchDown,
            CmdEditReplace,
            CmdEditReplaceAll,
            WidReplaceWithCtrl,
            CmdEditGoTo,
            WidGoToTextBox,
            CmdFormatWordWrap,
            CmdEditInsDate,
            CmdFilePrint,
            CmdFilePageSetup,
            CmdEditCharCode,
        }
        #endregion

        #region フィールド 
        /// <summary>
        /// 対象となるテキスト ボックス。
        /// </summary>
        private HighlightingEditor textBox;

        /// <summary>
        /// 対象となるウィンドウ。
        /// </summary>
        private DocumentForm window;

        /// <summary>
        /// WidFindWhatCtrl での最後の静的検索クエリをキャッシュ化する際使われるフラグ。
        /// </summary>
        private bool dontCacheEditText;

        /// <summary>
        /// 次に検索を開始する現在テキスト ボックスでの位置。
        /// </summary>
        private int nextFindPos;

        /// <summary>
        /// テキスト ボックスのテキストを印刷する時使われるオフセット。
        /// </summary>
        private int printCharIndex;

        /// <summary>
        /// テキスト ボックスのテキストを印刷する時使われるページ カウンタ。
        /// </summary>
        private int printPageCount;

        /// <summary>
        /// widFindWhatCtrl コントロールを表すオブジェクト。
        /// </summary>
        private ComboBox widFindWhatCtrl;

        /// <summary>
        /// widReplaceWithCtrl コントロールを表すオブジェクト。
        /// </summary>
        private ComboBox widReplaceWithCtrl;

        /// <summary>
        /// widGoToTextBox コントロールを表すオブジェクト。
        /// </summary>
        private ComboBox widGoToTextBox;

        /// <summary>
        /// コントロール属性を保持するオブジェクト。
        /// </summary>
        private CueBannerProvider cueBanners;

        /// <summary>
        /// 印刷書類。
        /// </summary>
        private PrintDocument printDoc;

        /// <summary>
        /// 印刷ダイアログ。
        /// </summary>
        private PrintDialog pdlgPrint;

        /// <summary>
        /// ページ設定ダイアログ。
        /// </summary>
        private PageSetupDialog pdlgPageSetup;

        #endregion

        #region ctor & dctor
        /// <summary>
        /// TextMenus クラスの新しいインスタンスを初期化する。
        /// </summary>
		public TextMenus()
		{
			// The controls and print objects are created once per handler and reused for every
			// attached window; Dispose releases all six.
			widFindWhatCtrl			= new ComboBox();
			widReplaceWithCtrl		= new ComboBox();
			widGoToTextBox			= new ComboBox();
            printDoc                = new PrintDocument();
            pdlgPrint               = new PrintDialog();
            pdlgPageSetup           = new PageSetupDialog();
            // コントロールを作成
            widFindWhatCtrl.Width    = 120;
            // All three combo boxes share the same handlers, which tell them apart by sender.
            widFindWhatCtrl.KeyPress += new KeyPressEventHandler(OnKeyPressOnAllCombos);
            widFindWhatCtrl.Leave   += new EventHandler(OnTextControlLeave);
            widFindWhatCtrl.Enter   += new EventHandler(OnTextControlGotFocus);

            widReplaceWithCtrl.Width    = 120;
			widReplaceWithCtrl.KeyPress += new KeyPressEventHandler(OnKeyPressOnAllCombos);
			widReplaceWithCtrl.Leave    += new EventHandler(OnTextControlLeave);
			widReplaceWithCtrl.Enter    += new EventHandler(OnTextControlGotFocus);

            widGoToTextBox.Width    = 64;
            widGoToTextBox.KeyPress += new KeyPressEventHandler(OnKeyPressOnAllCombos);
            widGoToTextBox.Leave    += new EventHandler(OnTextControlLeave);
            widGoToTextBox.Enter    += new EventHandler(OnTextControlGotFocus);

            // BeginPrint resets the page state before each print job, so OnPrintPage starts from
            // the first character and page 1.
            printDoc.BeginPrint     += new PrintEventHandler(OnBeginPrint);
            printDoc.PrintPage      += new PrintPageEventHandler(OnPrintPage);

            pdlgPrint.Document = printDoc;

            #region UseEXDialog
            // Use the EX style when it is available.
            if(Environment.Version.Major > 1)
            {
                // UseEXDialog プロパティの取得。
                PropertyInfo pEx = typeof(PrintDialog).GetProperty("UseEXDialog");
                // The property is looked up by reflection so the code also runs on runtimes whose
                // PrintDialog lacks it; when it is missing, the dialog keeps its default style.
                if(pEx != null)
                {
                    // 有効にする。
                    pEx.SetValue(pdlgPrint, true, null);
                }
            }
            #endregion

            // The page-setup dialog edits the same PrintDocument, so margins and paper chosen
            // there are used by the next print.
            pdlgPageSetup.Document = printDoc;

            // Set controls
            cueBanners = new CueBannerProvider();
            // HostControl must be assigned before the captions are read for cueBanners, since
            // both address the same command items.
            GetCommand(TextCommand.WidFindWhatCtrl).HostControl = widFindWhatCtrl;
            GetCommand(TextCommand.WidReplaceWithCtrl).HostControl = widReplaceWithCtrl;
            GetCommand(TextCommand.WidGoToTextBox).HostControl = widGoToTextBox;

            // Each cue banner is the caption of the related command with its mnemonic removed,
            // e.g. the find box shows CmdEditFind's caption.
            cueBanners.SetCueBanner(widFindWhatCtrl,    TextUtil.RemoveMnemonic(GetCommand(TextCommand.CmdEditFind).Caption));
            cueBanners.SetCueBanner(widReplaceWithCtrl, TextUtil.RemoveMnemonic(GetCommand(TextCommand.CmdEditReplace).Caption));
            cueBanners.SetCueBanner(widGoToTextBox,     TextUtil.RemoveMnemonic(GetCommand(TextCommand.CmdEditGoTo).Caption));
		}

		#endregion

		#region コードが公開していることを管理

        /// <summary>
        /// 使用されているリソースをすべてクリーンアップする。
        /// </summary>
        /// <param name="disposing">true の場合はマネージ リソースと アンマネージ リソースの両方を解放する。
        /// false の場合は、マネージ リソースを解放する。</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block makes base.Dispose run even when one of the disposals throws.
            try
            {
                if(disposing)
                {
                    // オブジェクトを片付ける。
                    widGoToTextBox.Dispose();
                    widReplaceWithCtrl.Dispose();
                    widFindWhatCtrl.Dispose();
                    pdlgPrint.Dispose();
                    pdlgPageSetup.Dispose();
                    printDoc.Dispose();          
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion

        #region メッセージ ハンドラ

        /// <summary>
        /// インターフェイスが注目を集めた時の処理。
        /// </summary>
        protected override void OnAttachWindow(ToolPane window)
        {
            base.OnAttachWindow(window);
            // A new delegate on the same target and method compares equal to the one added
            // earlier, so the removal below detaches the earlier subscription.
            EventHandler eh = new EventHandler(OnWindowActivated);
            if(this.window != null)
            {
                this.window.FocusChanged -= eh;
            }

            // ドキュメント名を設定
            printDoc.DocumentName = "";

            // Panes that are not a DocumentForm leave window null. The document name cleared just
            // above is set again only when OnWindowActivated finds a text control.
            this.window = window as DocumentForm;
            if(this.window != null)
            {
                // Calling the handler directly syncs textBox and the command states with the new
                // window at once, before any FocusChanged arrives.
                OnWindowActivated(this.window, EventArgs.Empty);
                this.window.FocusChanged += eh;
            }
        }

        /// <summary>
        /// 注目が設定された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="eventArgs">引数。</param>
        private void OnWindowActivated(object sender, EventArgs eventArgs)
        {
            // 古いイベントを前処理
            EventHandler selectionHandler = new EventHandler(OnWindowTextSelected);
            // As in OnAttachWindow, fresh delegates are equal to those added before, so the
            // removals below detach the previous text control.
            EventHandler stateHandler = new EventHandler(OnWindowTextReadOnlyChanged);

            if(textBox != null)
            {
                textBox.SelectionChanged    -= selectionHandler;
                textBox.Enter               -= selectionHandler;
                textBox.EnabledChanged      -= stateHandler;
                textBox.ReadOnlyChanged     -= stateHandler;
            }

            // 編集コントロールを取得
            ITextControlHost active = window as ITextControlHost;
            // active is not checked for null; a DocumentForm that is not an ITextControlHost would
            // throw here.
            textBox = active.TextControl;

            // With no text control, no events are attached and the commands keep their previous
            // states.
            if ( textBox != null )
            {
                // 後処理とイベントの連結
                OnWindowTextReadOnlyChanged(null, EventArgs.Empty);
                // The state update runs before the handlers are attached. SelectionChanged and
                // Enter both feed OnWindowTextSelected, so the search start follows the caret and
                // focus.
                textBox.SelectionChanged    += selectionHandler;
                textBox.Enter               += selectionHandler;
                textBox.EnabledChanged      += stateHandler;
                textBox.ReadOnlyChanged     += stateHandler;
                // The printed header shows this file name.
                printDoc.DocumentName       = window.FileName;
            }
        }

        #region 検索関連の関数

        // テキストを検索
        // パラメーターは検索を上に向けて行うかどうかを決めます。
        private void PerformSearch(bool up)
        {
            // While the flag is set, the SelectionChanged raised by textBox.Select below cannot
            // move nextFindPos to the caret; the flag is cleared at the end whatever the outcome.
            dontCacheEditText = true;
            // 検索文字列を取得
            string searchText = cueBanners.GetUserText(widFindWhatCtrl);
            // An empty query searches nothing and moves focus to the find box instead.
            if(searchText.Length != 0)
            {
                // 現在キャレット位置をキャッシュ化
                int curPos = 0;

                // 検索オプションを決める。
                RichTextBoxFinds verb = RichTextBoxFinds.None;
                if(GetCommand(TextCommand.CmdEditMatchCase).Checked)
                    verb |= RichTextBoxFinds.MatchCase;
                if(GetCommand(TextCommand.CmdEditWholeWord).Checked)
                    verb |= RichTextBoxFinds.WholeWord;
                if(up)
                    verb |= RichTextBoxFinds.Reverse;

                // テキストを見つける
                if(!up)
                {
                    // A forward search scans from nextFindPos to the end, and a backward one
                    // (Reverse) from the start up to nextFindPos; a negative result counts as no
                    // match.
                    curPos = textBox.Find(searchText, nextFindPos, textBox.TextLength, verb);
                }
                else
                {
                    curPos = textBox.Find(searchText, 0, nextFindPos, verb);
                }
                if(curPos >= 0)
                {
                    // 必要な検索アクションを実行
                    textBox.Select(curPos, searchText.Length);
                    // The next start is one past the match going forward or one before it going
                    // backward; e.g. a match at 10 gives 11 or 9 before clamping.
                    if(!up)
                    {
                        nextFindPos = curPos + 1;
                    }
                    else
                    {
                        nextFindPos = curPos - 1;
                    }
                    // 値を正規化
                    if ( nextFindPos < 0 )
                        nextFindPos = 0;
                    // The clamp keeps the start within 0 to TextLength-1; e.g. a backward match at
                    // 0 gives -1, which is raised to 0.
                    if ( nextFindPos >= textBox.TextLength )
                        nextFindPos = textBox.TextLength - 1;
                    // 必要ならキャッシュ化
                    if ( !widFindWhatCtrl.Items.Contains(searchText) )
                        widFindWhatCtrl.Items.Insert(0, searchText);
                }
                else
                {
                    // テキストが見つからなかった場合
                    int newPos = 0;
                    // On no match, the start wraps to 0 going forward or to the last character
                    // going backward. If it was not already there, the message reports a finished
                    // pass; a second miss from the wrap point reports that the text was not found.
                    if(!up)
                        newPos = 0;
                    else
                        newPos = textBox.TextLength - 1;
                    // メッセージを通知
                    if(nextFindPos != newPos)
                        AppHost.ShowInfo("Search completed.");
                    else
                        AppHost.ShowInfo("The specified text was not found.");
                    nextFindPos = newPos;
                }
            }
            else
            {
                // 検索文字列の入力を求める
                widFindWhatCtrl.Focus();
            }
            // ロックを解除
            dontCacheEditText = false;
        }

        // テキストを置き換え
        private void PerformReplace()
        {
            // 検索文字列を確認
            if(cueBanners.GetUserText(widFindWhatCtrl).Length != 0)
            {
                // 置換文字列を取得
                string replaceText = cueBanners.GetUserText(widReplaceWithCtrl);
                // 現在の選択のキャッシュ化
                int curPos = textBox.SelectionStart;
                // The selection before the search is remembered to test whether the search landed
                // on it.
                int curSelect = textBox.SelectionLength;
                // Starting the forward search at the selection start finds the selected text
                // itself when it already matches.
                nextFindPos = curPos;
                // これで、現在の選択が一致するように
                this.PerformSearch(false);
                // 検索が成功したなら、テキストを置き換えるために先に進む
                if((textBox.SelectionStart == curPos) &&
                    (textBox.SelectionLength == curSelect) &&
                    (curSelect != 0) &&
                    !textBox.SelectionProtected)
                {
                    // Replacement happens only when the match is exactly the previous non-empty,
                    // unprotected selection, e.g. a selection at 5 of length 3 and a match of
                    // "abc" at 5. Otherwise the search just selected the next match, and a second
                    // Enter replaces it. The search after replacing selects the following match.
                    textBox.SelectedText = replaceText;
                    // パスの検索
                    this.PerformSearch(false);
                }
                // 必要ならリストにキャッシュ化
                if(!widReplaceWithCtrl.Items.Contains(replaceText))
                    widReplaceWithCtrl.Items.Insert(0, replaceText);
            }
            else
            {
                // 検索文字列の入力を求める
                widFindWhatCtrl.Focus();
            }
        }

		#endregion

        /// <summary>
        /// テキスト ボックスの注目が集まった時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">引数</param>
        private void OnWindowTextSelected(object sender, EventArgs e)
        {
            if(textBox != null)
            {
                // 折り返し情報を更新
                GetCommand(TextCommand.CmdFormatWordWrap).Checked = textBox.WordWrap;

                // キャレットのキャッシュ化
                int pos = textBox.SelectionStart;
                // The caret is clamped to 0 through TextLength-1 before caching; with empty text,
                // -1 is raised to 0.
                if(pos >= textBox.TextLength)
                    pos = textBox.TextLength - 1;
                if(pos < 0)
                    pos = 0;
                // Skipped during PerformSearch so its own Select call does not reset the search
                // start.
                if(!dontCacheEditText)
                    nextFindPos = pos;
            }
        }

        /// <summary>
        /// テキスト コントロールの方法が変わった時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">引数</param>
        private void OnWindowTextReadOnlyChanged(object sender, System.EventArgs e)
        {
            // Also refreshes the word-wrap check and the search start. Find and go-to follow
            // Enabled; replace needs the control to be enabled and not read-only.
            OnWindowTextSelected(sender, e);
            bool ed = textBox.Enabled;
            GetCommand(TextCommand.CmdEditFind).Enabled  = GetCommand(TextCommand.CmdEditFindNext).Enabled  = GetCommand(TextCommand.WidFindWhatCtrl).Enabled = ed;
            GetCommand(TextCommand.CmdEditReplace).Enabled   = GetCommand(TextCommand.CmdEditReplaceAll).Enabled  = ed && !textBox.ReadOnly;
            GetCommand(TextCommand.CmdEditGoTo).Enabled = GetCommand(TextCommand.WidGoToTextBox).Enabled = ed;
        }

        #region キー関連の処理

        /// <summary>
        /// そのイベントにその制御下にある文字が生成された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">引数</param>
        private void OnKeyPressOnAllCombos(object sender, KeyPressEventArgs e)
        {
            // (char)Keys.Enter is the carriage-return character, so only the Enter key is handled
            // here.
            if(e.KeyChar == (char)Keys.Enter)
            {
                // Marking the key handled keeps the combo box from processing Enter itself.
                e.Handled = true;

                // Enter キーが押されたコントロールに応じて処理を行う。
                if(sender == widFindWhatCtrl)
                {
                    this.PerformSearch(false);
                }
                else if(sender == widReplaceWithCtrl)
                {
                    this.PerformReplace();
                }
                else if(sender == widGoToTextBox)
                {
                    // For go-to, Handled becomes the result of PerformGoTo, so an unparsed or
                    // non-positive number leaves Enter to the combo box.
                    e.Handled = PerformGoTo();
                }
            }
        }

        /// <summary>
        /// 移動の処理。
        /// </summary>
        /// <returns>結果</returns>
        private bool PerformGoTo()
        {
            bool accepted;

            // "Go to"文章ボックスを見つける
            int nLine;
            // Text that is not an integer returns false at once, with no move, no history entry
            // and no focus change.
            if(!int.TryParse(cueBanners.GetUserText(widGoToTextBox), out nLine))
                return false;

            accepted = true;
            if(nLine == 1) 
            {
                // 最初の行に移動
                textBox.SelectionStart = 0;
            }
            else if(nLine > 1)
            {
                // 指定した行の先頭に移動する。
                textBox.GoToPosition(nLine - 1, 0);
                textBox.Select(textBox.SelectionStart, 1);
            }
            else
            {
                accepted = false;
            }
           
            // 値を検証
            if(!widGoToTextBox.Items.Contains(nLine))
                widGoToTextBox.Items.Insert(0, nLine);

            // コントロールにフォーカスを返す
            textBox.Focus();
            return accepted;
        }

        #endregion

        #region 印刷の処理

        void OnBeginPrint(object sender, PrintEventArgs e)
        {
            // 印刷が始まった時の処理
            printCharIndex  = 0;
            printPageCount = 1;
        }

        void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            StringFormat format = new StringFormat();
            format.LineAlignment = StringAlignment.Near;

            // 余白の境界線オブジェクトのキャッシュ化
            RectangleF layout = e.MarginBounds;
            // The header rectangle starts three font heights above the top margin, so the header
            // prints in the margin above the body text.
            layout.Offset(0, -3 * textBox.Font.Height);
            // 文字列を印刷
            format.Alignment    = StringAlignment.Near;
            // Two left-aligned lines are drawn: the document name and the current date and time.
            e.Graphics.DrawString(printDoc.DocumentName + Environment.NewLine +
                DateTime.Now.ToString(), textBox.Font,
                Brushes.Black, layout, format);

            // ページ番号を右寄せで印刷
            format.Alignment = StringAlignment.Far;
            // The leading newline puts the page number on the second header line, right-aligned
            // beside the date.
            e.Graphics.DrawString(Environment.NewLine + printPageCount.ToString(), textBox.Font,
                Brushes.Black, layout, format);
            format.Dispose();

            // ヘッダの下に直線を引く
            float yPos = e.MarginBounds.Top - textBox.Font.Height * 0.7f;
            // The rule sits 0.7 font height above the top margin, below the two header lines.
            e.Graphics.DrawLine(Pens.Black, e.MarginBounds.Left, yPos, e.MarginBounds.Right, yPos);

            // PrintTo takes the current offset and the text end and returns the offset to resume
            // from; pages continue while that offset is short of TextLength.
            printCharIndex = textBox.PrintTo(printCharIndex, textBox.TextLength, e);

            // ページに印刷することがより多くのものがないかどうかをチェック
            e.HasMorePages = printCharIndex < textBox.TextLength;

            // ページ カウンタを進める
            printPageCount++;
        }

		#endregion

        /// <summary>
        /// 指定した ID に対応するコマンドを返す。
        /// </summary>
        /// <param name="id">ID。</param>
        /// <returns>コマンド。</returns>
        private ActionItem GetCommand(TextCommand id)
        {
            // Indexes CommandSet by the enum's integer value; see TextCommand for the ordering
            // rule.
            return CommandSet.GetItems()[(int)id];
        }

        #endregion
    }
}
