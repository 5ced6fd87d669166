/*
 * Turns four menu commands into split orientations of an IDataView pane. OnAttachWindow keeps the
 * pane when it implements IDataView, and CommandExecute assigns the DockStyle matching the chosen
 * command to its OrientationSelect.
 */
using System;
using System.Windows.Forms;

using DocumentEditing;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// SplitMenus についての概要の説明です。
	/// </summary>
	internal class SplitMenus : CommandHandler
	{
        #region フィールド

        /// <summary>
        /// 対象となるウィンドウ。
        /// </summary>
        private IDataView win;

        #endregion

        #region メッセージ ハンドラ

        /// <summary>
        /// インターフェイスが注目を集めた時の処理。
        /// </summary>
        protected override void OnAttachWindow(ToolPane window)
        {
            // Panes that are not an IDataView set win to null.
            win = window as IDataView;
        }

        /// <summary>
        /// メニュー コマンドを実行する。
        /// </summary>
        /// <param name="e">引数。</param>
        protected override void CommandExecute(CommandEventArgs e)
        {
            // The item index is cast to DockCommand, so the command items must be ordered Top,
            // Left, Right, Bottom; for example, index 1 gives Left.
            switch((DockCommand)e.GetItem().Index)
            {
                case DockCommand.Left:
                    win.OrientationSelect = DockStyle.Left;
                    break;
                case DockCommand.Top:
                    win.OrientationSelect = DockStyle.Top;
                    break;
                case DockCommand.Bottom:
                    win.OrientationSelect = DockStyle.Bottom;
                    break;
                case DockCommand.Right:
                    win.OrientationSelect = DockStyle.Right;
                    break;
            }
        }

        #endregion

        #region メンバ定義

        /// <summary>
        /// メニュー ID。
        /// </summary>
        enum DockCommand
        {
            /// <summary>
            /// 画面を上に分割。
            /// </summary>
            Top,
            /// <summary>
            /// 画面を左に分割。
            /// </summary>
            Left,
            /// <summary>
            /// 画面を右に分割。
            /// </summary>
            Right,
            /// <summary>
            /// 画面を下に分割。
            /// </summary>
            Bottom
        }

        #endregion
    }
}
