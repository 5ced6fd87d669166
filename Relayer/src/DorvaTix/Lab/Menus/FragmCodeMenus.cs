/*
 * Drives the menu commands of a code document pane. Three commands pick a view mode, one cycles
 * through the modes, one rebuilds the code, and one opens build options in the Properties tool
 * window. The constructor keeps the original captions of two commands as format strings and
 * listens for file-name changes. OnAttachWindow then fills those captions with the attached pane's
 * title and short file name, checks the command of the current mode and copies that command's look
 * onto the toggle command. RefreshName keeps the rebuild caption in step with later file-name
 * changes.
 */
using System;

using DocumentEditing;
using MenuReaders.Lab.Forms;
using Workbench.Lab.ToolPanes;
using Workbench.Lab;

namespace DorvaTix.Lab.Menus
{
	/// <summary>
	/// FragmCodeMenus についての概要の説明です。
	/// </summary>
	internal class FragmCodeMenus : CommandHandler
	{
		#region メンバ定義

		/// <summary>
		/// メニュー ID。
		/// </summary>
		enum FragmentCommand
		{
			/// <summary>
			/// Positions matter: GetCommand and CommandExecute treat each member's integer value as
			/// the index of its item in CommandSet, so members must stay in the same order as the
			/// command items.
			/// </summary>
			SelectFirstMode,
			SelectSecondMode,
			SelectThirdMode,
			ToggleMode,
			Refresh,
			ShowProperties,
		}
		#endregion

        #region フィールド

        /// <summary>
        /// 対象となるウィンドウ。
        /// </summary>
        private CodeDocumentPane window;

        /// <summary>
        /// ファイル名をメニュー名に表示する際のフォーマット。
        /// (フォーマットの詳細は String.Format メソッドを参照。)
        /// </summary>
        private string fileNameFormat;

        /// <summary>
        /// タイトルをメニュー名に表示する際のフォーマット。
        /// (フォーマットの詳細は String.Format メソッドを参照。)
        /// </summary>
        private string descriptionFormat;

        #endregion

        #region ctor & dctor

        /// <summary>
        /// FragmCodeMenus クラスの新しいインスタンスを初期化する。
        /// </summary>
		public FragmCodeMenus()
		{
            // フォーマット文字列を初期化
            fileNameFormat      = GetCommand(FragmentCommand.Refresh).Caption;
            // Both formats are read here, before OnAttachWindow overwrites these captions with
            // formatted text; read later, their placeholders would already be gone. For example, a
            // caption of "Rebuild {0}" with a ShortFileName of "a.cs" would give "Rebuild a.cs".
            descriptionFormat   = GetCommand(FragmentCommand.SelectFirstMode).Caption;

            // The subscription receives name changes from every document raising this event;
            // RefreshName ignores those whose sender is not the attached pane.
            DocumentEvents.DocumentFileNameChanged += new EventHandler(RefreshName);

            ActionItem c = GetCommand(FragmentCommand.ToggleMode);
            // Tag keeps the toggle command's original caption, since OnAttachWindow replaces its
            // Caption with that of the current mode's command.
            c.Tag = c.Caption;
		}

        #endregion

        #region メッセージ ハンドラ

        /// <summary>
        /// コマンドを実行する時の処理。
        /// </summary>
        /// <param name="e">引数。</param>
        protected override void CommandExecute(CommandEventArgs e)
        {
            // The item's Index is cast to FragmentCommand using the same ordering as GetCommand;
            // an index outside the enum matches no case and does nothing.
            switch((FragmentCommand)e.GetItem().Index)
            {
                case FragmentCommand.SelectFirstMode:
                    window.CurrentViewMode = ViewMode.Document;
                    break;
                case FragmentCommand.SelectSecondMode:
                    window.CurrentViewMode = ViewMode.Fragments;
                    break;
                case FragmentCommand.SelectThirdMode:
                    window.CurrentViewMode = ViewMode.Split;
                    break;
                case FragmentCommand.ToggleMode:
                    // Cycles Document, Fragments, Split; the formula (1 + v % 2) relies on the
                    // ViewMode underlying values and maps Split explicitly back to Document.
                    if(window.CurrentViewMode == ViewMode.Split)
                        window.CurrentViewMode = ViewMode.Document;
                    else
                        window.CurrentViewMode = (ViewMode)(1 + (int)window.CurrentViewMode % 2);
                    break;
                case FragmentCommand.Refresh:
                    window.BuildCode();
                    break;
                case FragmentCommand.ShowProperties:
                    window.SelectBuildOptions();
                    AppHost.OpenToolWindow("Properties");
                    break;
            }
        }

        /// <summary>
        /// インターフェイスが注目を集めた時の処理。
        /// </summary>
        protected override void OnAttachWindow(ToolPane window)
        {
            base.OnAttachWindow(window);
            // Panes that are not a CodeDocumentPane leave the field null, and all caption and
            // check updates below are skipped.
            this.window = window as CodeDocumentPane;
            if(this.window != null)
            {
                // 各コマンドを取得する
                ActionItem document = GetCommand(FragmentCommand.SelectFirstMode);
                ActionItem fragments = GetCommand(FragmentCommand.SelectSecondMode);
                ActionItem split = GetCommand(FragmentCommand.SelectThirdMode);
                ActionItem rel = GetCommand(FragmentCommand.Refresh);
                ActionItem opt = GetCommand(FragmentCommand.ToggleMode);
                ActionItem sel;

                // 現在のモードに対応するコマンドを選ぶ
                switch(this.window.CurrentViewMode)
                {
                    case ViewMode.Document:
                        sel = document;
                        break;
                    case ViewMode.Fragments:
                        sel = fragments;
                        break;
                    case ViewMode.Split:
                        sel = split;
                        break;
                    // A mode outside the three leaves sel null, and the toggle command then keeps
                    // whatever caption and image it already had.
                    default:
                        sel = null;
                        break;
                }

                // 初期値を用いて各コマンドを置き換える
                document.Caption = String.Format(descriptionFormat, this.window.Title);
                // Only the Document-mode and rebuild captions are formatted; the Fragments and
                // Split captions keep their own text.
                rel.Caption = String.Format(fileNameFormat, this.window.ShortFileName);

                // 初期値を用いて各コマンドを設定する
                document.Checked = this.window.CurrentViewMode == ViewMode.Document;
                // Exactly one of the three mode commands ends up checked for Document, Fragments
                // or Split, and none for any other mode.
                fragments.Checked = this.window.CurrentViewMode == ViewMode.Fragments;
                split.Checked = this.window.CurrentViewMode == ViewMode.Split;

                // 更新コマンドの表示を切り替える
                rel.Visible = !(this.window.CurrentViewMode == ViewMode.Document);

                if(sel != null)
                {
                    // The toggle command takes on the current mode's caption and image, e.g. in
                    // Split mode it looks like the Split command.
                    opt.Caption = sel.Caption;
                    opt.ImageIndex = sel.ImageIndex;
                }
            }
        }

        #endregion

        #region ビューイベント メッセージ ハンドラ

        /// <summary>
        /// ビューの名前が変わった時の処理。
        /// </summary>
        /// <param name="sender">イベントソース。</param>
        /// <param name="e">引数。</param>
        private void RefreshName(object sender, EventArgs e)
        {
            if(window != null && sender == window)
            {
                // ウィンドウ名を更新
                GetCommand(FragmentCommand.Refresh).Caption = String.Format(fileNameFormat, window.ShortFileName);
            }
        }

        #endregion

        /// <summary>
        /// 指定した ID に対応するコマンドを返す。
        /// </summary>
        /// <param name="id">ID。</param>
        /// <returns>コマンド。</returns>
        private ActionItem GetCommand(FragmentCommand id)
        {
            // Indexes the CommandSet items by the enum's integer value, e.g. Refresh (4) returns
            // the fifth item.
            return CommandSet.GetItems()[(int)id];
        }
    }
}
