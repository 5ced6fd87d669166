/*
 * Handles the commands of waveform plot windows: saving, printing and copying the plot picture,
 * choosing the plot tool, zoom undo and redo, moving through plots and overlay order, and editing
 * plot properties. OnAttachWindow accepts either a PlotGroupPane or a PlotManagerPanel; from a
 * panel it remembers the first manager and resolves the active plot group. When the group changes,
 * the handlers on the old group are removed, the command states are recomputed for the new group,
 * and the same handlers are attached to it. From then on, the group's block-added, crop, selection
 * and tool events keep those states current. CommandExecute acts on win and does nothing while no
 * group is attached.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Windows.Forms;

using DocumentEditing;
using MenuReaders.Lab.Forms;
using DorvaTix.Lab.Plots;
using Workbench.Lab.ToolPanes;
using Workbench.Lab;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// WfmPlotMenus についての概要の説明です。
	/// </summary>
	internal class WfmPlotMenus : CommandHandler
	{
        #region メンバ定義

        /// <summary>
        /// メニュー ID。
        /// </summary>
        enum PlotCommand
        {
            /// <summary>
            /// Each member's integer value is the index of its CommandSet item, both in GetCommand
            /// and in CommandExecute's cast, so this order must match the command items; e.g.
            /// CmdEditSelectPlot2 is 8 and CmdViewRangeSetCH3 is 12.
            /// </summary>
            CmdFileSave,
            CmdFilePrintAll,
            CmdEditCopy,
            CmdEditSelectPlot,
            CmdViewPointer,
            CmdViewCrop,
            CmdViewClipBlock,
            CmdViewRangeSet40,
            CmdEditSelectPlot2,
            CmdViewRangeSetCH0,
            CmdViewRangeSetCH1,
            CmdViewRangeSetCH2,
            CmdViewRangeSetCH3,
            CmdViewUndoZoom,
            CmdViewRedoZoom,
            CmdEditGoTop,
            CmdEditGoLast,
            CmdEditGoNext,
            CmdEditGoPrev,
            CmdViewOverlayDown,
            CmdViewOverlayUp,
            CmdFormatSampling,
            CmdViewRangeSet00,
            CmdViewView2,
        }
        #endregion

        #region フィールド 
        /// <summary>
        /// 対象となる WFM プロット ウィンドウ。
        /// </summary>
        private PlotGroupPane win;

        /// <summary>
        /// 対象となる WFM プロット ビュー。
        /// </summary>
        private PlotManagerPanel plotManager;

        /// <summary>
        /// 既定のコマンドを有効化しないかどうか。
        /// </summary>
        private bool dontActivateDefaultCommand;
        #endregion

        /// <summary>
        /// インターフェイスが注目を集めた時の処理。
        /// </summary>
        protected override void OnAttachWindow(ToolPane window)
        {
            // 基本機能
            base.OnAttachWindow(window);

            // イベント ハンドラを用意
            EventHandler blockAdded = new EventHandler(OnBlockAdded);
            // The handlers are built fresh on each call. A new delegate on the same target and
            // method compares equal to an earlier one, so the removals below detach what a
            // previous call attached.
            EventHandler cropChanged = new EventHandler(OnCropChanged);
            EventHandler queryStatus = new EventHandler(OnCommandQueryStatus);
            EventHandler toolChanged = new EventHandler(OnPlotToolChanged);

            // 新しいインターフェイスを列挙
            PlotManagerPanel panel = window as PlotManagerPanel;
            // A PlotGroupPane passed directly becomes the active group; for any other pane type
            // this is null here.
            PlotGroupPane active = window as PlotGroupPane;
            if( panel != null )
            {
                // The first PlotManagerPanel seen is kept for the handler's lifetime; later panels
                // are not stored and its SelectionChanged handler is never removed.
                if(this.plotManager == null)
                {
                    this.plotManager = panel;
                    panel.SelectionChanged += queryStatus;
                }
                // アクティブなウィンドウを見つける
                active = panel.GetActivePlotGroup();
                // The panel's own active group is preferred; the application's active editor is
                // the fallback when it is a PlotGroupPane.
                if(active == null)
                    active = AppHost.ActiveEditor as PlotGroupPane;
            }

            // ウィンドウラッパーをアップデート
            if(win != active)
            {
                #region アップデートウィンドウ ラッパー
                // Reached only when the resolved group differs from the current one, so a group is
                // never subscribed twice in a row.
                if(win != null) 
                {
                    // 古いウィンドウからハンドラを外す
                    win.RemoveBlockAddedHandler(blockAdded);
                    win.RemoveCropChangedHandler(cropChanged);
                    win.SelectionChanged -= queryStatus;
                    win.RemoveToolChangedHandler(toolChanged);
                }

                // windowを更新
                win = active;

                // 更新関連のコマンド
                queryStatus(this, System.EventArgs.Empty);
                // The command states were recomputed just before this check, so with no group the
                // copy and plot commands are disabled while the zoom and tool states are left as
                // they were.
                if ( win != null )
                {
                    // ズーム履歴状態の更新
                    GetCommand( PlotCommand.CmdViewUndoZoom ).Enabled   = win.GetCanvas().GetBlockIndex() > 0;
                    // Undo is enabled past the first zoom block and redo before the last; e.g.
                    // index 1 of 3 blocks enables both, while index 2 enables only undo.
                    GetCommand( PlotCommand.CmdViewRedoZoom ).Enabled   = win.GetCanvas().GetBlockIndex() < win.GetCanvas().GetBlockCount() - 1;
                    GetCommand( PlotCommand.CmdViewCrop ).Checked       = win.IsCropEnabled();

                    // 更新関連のコマンド
                    toolChanged(this, EventArgs.Empty);

                    // 対象となるウィンドウへハンドラを関連づける
                    win.AddBlockAddedHandler(blockAdded);
                    win.AddCropChangedHandler(cropChanged);
                    win.SelectionChanged += queryStatus;
                    // After these subscriptions, the pointer tool command is activated for each
                    // newly attached group unless dontActivateDefaultCommand is set.
                    win.AddToolChangedHandler(toolChanged);
                }

                // 既定のコマンドを有効化する
                if(!dontActivateDefaultCommand)
                    GetCommand(PlotCommand.CmdViewPointer).Activate();
                #endregion
            }
        }

        #region ユーザー インターフェイス メッセージ ハンドラ

        /// <summary>
        /// ズーム ブロックが追加された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="e">引数。</param>
        private void OnBlockAdded(object sender, EventArgs e)
        {
            // 取り消しのみ可能にする
            GetCommand(PlotCommand.CmdViewUndoZoom).Enabled = true;
            // A new zoom block becomes the last one, so undo is possible and there is nothing to
            // redo.
            GetCommand(PlotCommand.CmdViewRedoZoom).Enabled = false;
        }

        /// <summary>
        /// 切り抜き状態が変更された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="e">引数。</param>
        private void OnCropChanged(object sender, EventArgs e)
        {
            // win is the group that raised the event, since this handler stays attached only to
            // the current group.
            GetCommand(PlotCommand.CmdViewCrop).Checked = win.IsCropEnabled();
        }

        /// <summary>
        /// プロット ツールが変更された時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="e">引数。</param>
        private void OnPlotToolChanged(object sender, EventArgs e)
        {
            // ツール選択用のメニュー コマンドを準備
            PlotCommand[] toolCommands = new PlotCommand[6] { 
                PlotCommand.CmdEditSelectPlot2, 
                PlotCommand.CmdViewRangeSetCH0, 
                PlotCommand.CmdViewRangeSetCH1,
                PlotCommand.CmdViewRangeSetCH2, 
                PlotCommand.CmdViewRangeSetCH3, 
                PlotCommand.CmdViewRangeSet40,
            };
            // すべてのチェックを解除
            for(int i = 0; i < toolCommands.Length; i++)
            {
                // All six tool commands are unchecked first so exactly one ends up checked.
                GetCommand(toolCommands[i]).Checked = false;
            }

            // 現在のツールのコマンドを更新
            ActionItem ui = GetCommand(toolCommands[(int)win.GetActiveTool()]);
            // The active tool's integer value indexes toolCommands, so the array order must match
            // PlotTool; e.g. value 2 picks CmdViewRangeSetCH1.
            ui.Checked = true;

            // ツール情報を反映
            if(win.GetActiveTool() == PlotTool.Select || win.GetActiveTool() == PlotTool.Pan)
            {
                // Select and Pan clear the status text. Any other tool shows the zoom prompt with
                // its command caption, ampersands removed, e.g. "&Zoom" becomes "Zoom".
                win.StatusText = null;
            }
            else
            {
                win.StatusText = string.Format(PlotStrings.GetString("Text.ZoomPrompt"), ui.Caption.Replace("&", ""));
            }
        }
        #endregion

        #region コマンド メッセージ ハンドラ

        /// <summary>
        /// コマンドを実行する。
        /// </summary>
        /// <param name="e">引数。</param>
        protected override void CommandExecute(CommandEventArgs e)
        {
            // Without an attached group no command runs, including those that only use
            // plotManager.
            if(win == null)
                return;
            PlotCommand cmd = (PlotCommand)e.GetItem().Index;
            switch(cmd)
            {
                case PlotCommand.CmdFileSave:
                    ExportPicture();
                    break;
                case PlotCommand.CmdFilePrintAll:
                    PrintPicture();
                    break;
                case PlotCommand.CmdEditCopy:
                    // Mono's GDI+ records no metafile, so a bitmap goes to the clipboard there.
                    if(ClipboardHelper.IsEmfAvailable)
                        CopyCanvasToClipboard();
                    else
                        CopyCanvasAsBitmap();
                    break;
                case PlotCommand.CmdEditSelectPlot:
                    win.DuplicatePlot();
                    break;
                case PlotCommand.CmdViewPointer:
                    win.CurrentTool = PlotTool.Pointer;
                    break;
                case PlotCommand.CmdViewCrop:
                    // Switching drawing back on redraws what changed meanwhile.
                    win.IsDrawingPaused = !win.IsDrawingPaused;
                    if(!win.IsDrawingPaused)
                        win.RedrawPlot();
                    break;
                case PlotCommand.CmdViewClipBlock:
                    win.StopDrawing();
                    break;
                // The tool is the command's offset from CmdEditSelectPlot2; e.g.
                // CmdViewRangeSetCH1 (10) minus CmdEditSelectPlot2 (8) gives tool value 2.
                case PlotCommand.CmdEditSelectPlot2:
                case PlotCommand.CmdViewRangeSetCH0:
                case PlotCommand.CmdViewRangeSetCH1:
                case PlotCommand.CmdViewRangeSetCH2:
                case PlotCommand.CmdViewRangeSetCH3:
                    // The five tool commands follow each other in PlotTool order.
                    win.CurrentTool = (PlotTool)(cmd - PlotCommand.CmdEditSelectPlot2);
                    break;
                case PlotCommand.CmdViewRangeSet40:
                    win.CurrentTool = PlotTool.SelectArea;
                    break;
                case PlotCommand.CmdViewUndoZoom:
                    OnCommandUndoZoom();
                    break;
                case PlotCommand.CmdViewRedoZoom:
                    OnCommandRedoZoom();
                    break;
                case PlotCommand.CmdEditGoTop:
                    // Top and Last pass 0 and -1 with false, while Next and Prev pass 1 and -1
                    // with true, so the meaning of -1 depends on the flag.
                    win.SelectPlot(0, false);
                    break;
                case PlotCommand.CmdEditGoLast:
                    win.SelectPlot(-1, false);
                    break;
                case PlotCommand.CmdEditGoNext:
                    win.SelectPlot(1, true);
                    break;
                case PlotCommand.CmdEditGoPrev:
                    win.SelectPlot(-1, true);
                    break;
                case PlotCommand.CmdViewOverlayDown:
                    // Overlay order is moved through the remembered manager panel and skipped when
                    // none was seen.
                    if(plotManager != null)
                        plotManager.MoveItems(-1);
                    break;
                case PlotCommand.CmdViewOverlayUp:
                    if(plotManager != null)
                        plotManager.MoveItems(1);
                    break;
                case PlotCommand.CmdFormatSampling:
                    win.ShowProperties();
                    break;
                case PlotCommand.CmdViewRangeSet00:
                    // With no zoom blocks nothing happens. Afterwards undo is off and redo is on
                    // only with more than one block, the same states OnAttachWindow gives at block
                    // index 0; e.g. 3 blocks enable redo.
                    if(win.GetCanvas().GetBlockCount() > 0)
                    {
                        win.ShowFullRange();
                        GetCommand(PlotCommand.CmdViewUndoZoom).Enabled = false;
                        GetCommand(PlotCommand.CmdViewRedoZoom).Enabled = win.GetCanvas().GetBlockCount() > 1;
                    }
                    break;
                case PlotCommand.CmdViewView2:
                    Plot2DBase plot = win.Selection as Plot2DBase;
                    if(plot != null)
                    {
                        // The dialog edits the plot; only OK marks the group modified and redraws
                        // it, and using disposes the form either way.
                        using(GlyphSelectorForm form = new GlyphSelectorForm(plot))
                        {
                            if(form.ShowDialog() == DialogResult.OK)
                            {
                                win.Modified = true;
                                win.RedrawPlot();
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// プロットを画像ファイルに保存する。
        /// </summary>
        private void ExportPicture()
        {
            // The suggested name is the plot file's name with .png, e.g. "run1.wfm" gives
            // "run1.png"; nothing is saved when the dialog returns null.
            string file = AppHost.ShowOpenOrSaveDialog(Path.GetFileNameWithoutExtension(win.FileName) + ".png",
                "PNG (*.png)|*.png|Bitmap (*.bmp)|*.bmp", FileAccess.Write, true);
            if(file != null)
            {
                using(Image image = win.PlotGroup.RenderImage(win.GetCanvas().Parent, false))
                {
                    // The format follows the chosen extension, compared in lower case: ".BMP" or
                    // ".bmp" writes a bitmap, and any other extension writes PNG.
                    image.Save(file, Path.GetExtension(file).ToLower() == ".bmp" ? ImageFormat.Bmp : ImageFormat.Png);
                }
            }
        }

        /// <summary>
        /// プロットを印刷する。
        /// </summary>
        private void PrintPicture()
        {
            // The image, document and dialog are disposed together when printing returns, after
            // the PrintPage handler has used the image.
            using(Image image = win.PlotGroup.RenderImage(win.GetCanvas().Parent, false))
            using(PrintDocument doc = new PrintDocument())
            using(PrintDialog dlg = new PrintDialog())
            {
                doc.DocumentName = win.ShortFileName;
                // The picture is scaled to the printable area, keeping its proportions.
                doc.PrintPage += delegate(object sender, PrintPageEventArgs pe)
                {
                    Rectangle margins = pe.MarginBounds;
                    // The smaller of the width and height ratios fits the picture inside the
                    // margins. For example, margins of 650 by 900 and an image of 1300 by 600 give
                    // ratios of 0.5 and 1.5, so the image prints at 650 by 300.
                    float scale = Math.Min((float)margins.Width / image.Width, (float)margins.Height / image.Height);
                    pe.Graphics.DrawImage(image, margins.Left, margins.Top, image.Width * scale, image.Height * scale);
                };
                dlg.Document = doc;
                if(dlg.ShowDialog() == DialogResult.OK)
                    doc.Print();
            }
        }

        /// <summary>
        /// コマンドの状態を更新する時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="e">引数。</param>
        private void OnCommandQueryStatus(object sender, EventArgs e)
        {
            bool isWin   = win != null;
            GetCommand(PlotCommand.CmdEditCopy).Enabled = isWin;
            // The overlay commands are updated only when a manager panel is known, and otherwise
            // keep their states; they follow NavigateItems for +1 and -1.
            if(plotManager != null)
            {
                GetCommand(PlotCommand.CmdViewOverlayUp).Enabled   = isWin && plotManager.NavigateItems(1);
                GetCommand(PlotCommand.CmdViewOverlayDown).Enabled = isWin && plotManager.NavigateItems(-1);
            }

            // プロット コマンド
            object sel  = null;
            if(win != null)
                sel = win.Selection;
            Plot2DBase plt = sel as Plot2DBase;
            DataPlot   dat = sel as DataPlot;
            bool pIsPlt = (plt != null);
            // Duplicating needs a Plot2DBase that is not a DataPlot, while the glyph dialog
            // command needs any Plot2DBase.
            GetCommand(PlotCommand.CmdEditSelectPlot).Enabled = isWin && (pIsPlt && (dat == null));
            GetCommand(PlotCommand.CmdViewView2).Enabled     = (!isWin) ? false : pIsPlt;
        }

        /// <summary>
        /// WFM プロットの直前のクリップ ブロックを回復する。
        /// </summary>
        private void OnCommandUndoZoom()
        {
            // SelectPrevious returns the new block index; undo stays enabled while that index is
            // above 0, and a step back always leaves something to redo.
            int i = win.SelectPrevious();
            GetCommand(PlotCommand.CmdViewRedoZoom).Enabled = true;
            GetCommand(PlotCommand.CmdViewUndoZoom).Enabled = i > 0;
        }

        /// <summary>
        /// WFM プロットの次のクリップ ブロックをやり直す。
        /// </summary>
        private void OnCommandRedoZoom()
        {
            int i = win.SelectNext();
            GetCommand(PlotCommand.CmdViewUndoZoom).Enabled = true;
            // Redo stays enabled while the new index is below the last block; e.g. reaching index
            // 2 of 3 blocks disables it.
            GetCommand(PlotCommand.CmdViewRedoZoom).Enabled = i < win.GetCanvas().GetBlockCount() - 1;
        }

        /// <summary>
        /// 現在のキャンバスをメタファイルとしてクリップボードにコピーする。
        /// </summary>
        private void CopyCanvasToClipboard()
        {
            Graphics graph = AppHost.MainWindow.CreateGraphics();
            IntPtr hdc = graph.GetHdc();
            // The metafile is created against the main window's device context, which serves as
            // its reference device.
            Metafile meta = new Metafile(hdc, EmfType.EmfOnly);
            Graphics gm = Graphics.FromImage(meta);
            win.GetCanvas().Draw(gm, SystemInformation.MenuFont);
            // The metafile's Graphics is disposed before the metafile goes to the clipboard, which
            // completes the recording; the screen DC is released afterwards.
            gm.Dispose();
            graph.ReleaseHdc(hdc);
            graph.Dispose();
            ClipboardHelper.PutEnhMetafile(AppHost.MainWindow.Handle, meta);
        }

        /// <summary>
        /// 現在のキャンバスをビットマップとしてクリップボードにコピーする。
        /// </summary>
        private void CopyCanvasAsBitmap()
        {
            PlotCanvas canvas = win.GetCanvas();
            // Math.Max keeps both sides at least 1 pixel, since a Bitmap cannot be created with a
            // zero size; e.g. a collapsed canvas of 0 by 200 gives 1 by 200.
            Bitmap bmp = new Bitmap(Math.Max(1, canvas.Width), Math.Max(1, canvas.Height));
            using(Graphics g = Graphics.FromImage(bmp))
            {
                // A white fill gives the copied picture an opaque background.
                g.Clear(Color.White);
                canvas.Draw(g, SystemInformation.MenuFont);
            }
            Clipboard.SetImage(bmp);
        }

        #endregion

        /// <summary>
        /// 指定した ID に対応するコマンドを返す。
        /// </summary>
        /// <param name="id">ID。</param>
        /// <returns>コマンド。</returns>
        private ActionItem GetCommand(PlotCommand id)
        {
            // Indexes CommandSet by the enum's integer value, as described on PlotCommand.
            return CommandSet.GetItems()[(int)id];
        }
    }
}
