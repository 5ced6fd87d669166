using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Dialogs;
using MenuReaders.Lab.Forms;
using Workbench.Lab;
using Workbench.Lab.ToolPanes;

namespace DocumentEditing
{
  /// <summary>
  /// represents the features of both standard and multiple document interface
  /// document-oriented tool panes.
  /// </summary>
  /// <remarks>
  /// Attention implementers and inheritors: All inheritors must inherit constructor
  /// like: "public MyDocument() {}".  
  /// </remarks>
  public class DocumentForm : ToolPane, FileEditor
  {
    internal static bool RecentListPending;
    static int untitledCounter;
    string newDocumentName = "Document";
    string statusText;
    string hintText;
    string filePath;
    DateTime loadTime;
    bool hasSaveFormats;
    bool saveFormatsChecked;
    LinkLabel reloadNotice;
    bool modified;

    public event EventHandler FileNameChanged;
    public event EventHandler ModifiedChanged;
    public event EventHandler Opened;
    public event EventHandler Saved;
    public event EventHandler Saving;

    public DocumentForm()
    {
      // this is a base class. user must reimplement this control
      // as "public class MyDocument : DocumentEditing.DocumentForm {}"
      // so every View could create new clone of it.
      base.DrawFrame = false;
    }

    #region Protected/virtual helper methods

    protected virtual void ReadFile()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// Resets document state to default before file reading on
    /// OpenFile(). You should reset new-instanced document inside
    /// the method.
    /// </summary>
    protected virtual void Reset()
    {
    }

    #endregion

    #region Public methods

    public void OpenFile(string fileName)
    {
      OpenFile(fileName, false);
    }

    /// <summary>
    /// Opens file and show it into given document
    /// </summary>
    /// <param name="fileName">The name of the file to open</param>
    /// <param name="asNew">True, if opens file as new document
    /// (the "Untitled" prototype); otherwise, false.</param>
    public void OpenFile(string fileName, bool asNew)
    {
      filePath = fileName;
      EnsureLoaded();
      Reset();
      loadTime = DateTime.Now;
      
      try
      {
        ReadFile();
        // Only a real, existing file opened under its own name goes to the recent list, and the
        // pending flag is cleared so only the first such open is recorded.
        if (RecentListPending && File.Exists(fileName) && !asNew)
        {
          AppHost.UserSettings.AddRecentFile(fileName, true);
          RecentListPending = false;
        }
        // An "as new" open keeps the loaded content but gives the window a fresh untitled name, so
        // a later save asks for a path.
        if (asNew) 
          NewDocument(); 
        else
          SetFileName(fileName);

        // Reading the file may have set Modified through property changes; it is cleared here so a
        // freshly loaded document starts unmodified.
        Modified = false;
        OnOpened(EventArgs.Empty);
        Show();
      }
      catch (Exception ex)
      {
        // On any failure the error is shown in the status bar, the half-built window is disposed,
        // the pending recent-list entry is dropped and the caller gets a DocumentException.
        AppHost.MainWindow.SetStatusText(ex.Message);
        RecentListPending = false;
        DockSite.Dispose();
        Dispose(); 
        throw new DocumentException(ex.Message, ex);
      }
    }

    protected virtual void OnOpened(EventArgs e)
    {
      if (Opened != null)
        Opened(this, e);
    }

    protected virtual void OnSaving(EventArgs e)
    {
      if (Saving != null)
        Saving(this, e);
    }

    protected virtual void OnSaved(EventArgs e)
    {
      if (Saved != null)
        Saved(this, e);
    }

    /// <summary>
    /// Reverts file to saved version (from disk).
    /// </summary>
    public void ReloadFile()
    {
      // The path is copied first because OpenFile below reassigns filePath.
      string fp = filePath;
      if (File.Exists(fp))
      {
        PromptSaveChanges(); // ask/save if modified
        // Modified is still true only when the user cancelled the prompt or the save did not
        // complete, so the reload is abandoned and the edits stay.
        if (modified) // changes kept, cancel
          return;
        Reset(); HideReloadNotice(); // clear document
        OpenFile(fp); // then load file
      }
      else throw new FileNotFoundException(null, fp);
    }
    
    /// <summary>
    /// Initializes new instance of the document that is the "Untitled".
    /// </summary>
    public void NewDocument()
    {
      // The counter is static and only grows, so untitled names stay unique across all windows for
      // the process lifetime, for example Document1, Document2.
      string fp = newDocumentName + (++untitledCounter);
      SetFileName(fp);
    }

    #endregion

    #region ToolPane overrides

    [LocalizableAttribute(true)]
    public string NewDocumentName
    {
      get { return newDocumentName; }
      set { newDocumentName = value; }
    }

    protected internal override bool ExcludeToolBand
    {
      get { return true; }
    }

    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      // While the main window is shutting down this window does not prompt, so unsaved changes are
      // not asked about here.
      if (!AppHost.MainWindow.IsClosing) // if main window is not closing, save changes if any
      {
        PromptSaveChanges(); // ask/save if modified
        if (modified)
          e.Cancel = true; // cancel close
      }
    }
    
    /// <summary>
    /// Asks only when there are unsaved changes and the document has at least one save format. Yes
    /// saves, No drops the changes, and Cancel leaves Modified set, which callers read as "stop".
    /// </summary>
    private void PromptSaveChanges()
    {
      if (modified)
      {
        string ff = AppHost.FileFilters.BuildEditorFilter(this);
        if (!TextUtil.IsEmpty(ff))
        {
          using (FileCloseDialog dlg = new FileCloseDialog())
          {
            dlg.ItemSelectionMode = SelectionMode.None;
            DialogResult dres = dlg.ShowSavePrompt(new object[] { this });
            if (dres == DialogResult.Yes)
              Save();
            else if (dres == DialogResult.No)
              modified = false;
          }
        }
      }
    }

    protected override void OnClosed(EventArgs e)
    {
      // remove itself from Documents collection on close:
      AppHost.OpenEditors.ArrayList.Remove(this);
      base.OnClosed(e);
    }

    #endregion

    #region Document State

    /// <summary>
    /// Saves document changes to disk, with new filename
    /// if document is modified user-defined.
    /// </summary>
    public void Save()
    {
      // Saves in place when possible; a dialog is shown only if the file is missing or
      // write-denied. A save the document refuses is told and leaves it modified, so a closing
      // that asked for it stops.
      try
      {
        Save(false);
      }
      catch (NotSupportedException ex)
      {
        AppHost.ShowError(ex.Message);
      }
    }

    public void Save(bool changeFile)
    {
      if (CanSave)
      {
        bool saveFile = false;
        string oldFileName = filePath;
        // A save dialog is needed when the file does not exist yet (untitled), cannot be written,
        // or the caller asks for a new name. Cancelling the dialog skips the save.
        if (!File.Exists(filePath) || IsWriteDenied || changeFile)
        {
          string supFormats = AppHost.FileFilters.BuildEditorFilter(this);
          string newFileName = null;
          newFileName = AppHost.ShowOpenOrSaveDialog(filePath, supFormats, 
            FileAccess.Write, false);
          if (!TextUtil.IsEmpty(newFileName))
          {
            filePath = newFileName;
            saveFile = true;
          }
        }
        else
          saveFile = true;

        if (saveFile)
        {
          // Steps run in this order: subscribers are told before writing, then the modified mark
          // is cleared, the load time is reset so this write is not seen as an outside change, the
          // notice is hidden, and the copy flag is dropped because the document now owns its file.
          // The new name is taken only once written: a refused save leaves the old one.
          OnSaving(EventArgs.Empty);
          try { WriteFile(); }
          catch { filePath = oldFileName; throw; }
          SetFileName(filePath);
          Modified = false;
          loadTime = DateTime.Now;
          HideReloadNotice();
          access &= ~DocumentAccess.IsCopy;
          AppHost.UserSettings.AddRecentFile(FileName, false);
          OnSaved(EventArgs.Empty);                    
        }
      }
      else
        throw new NotSupportedException(Strings.GetString("Error.CantSave"));
    }

    protected virtual void WriteFile()
    {
      throw new NotImplementedException();
    }

    /// <summary>
    /// A copy is never written in place. ReadOnly or Hidden attributes also force the save dialog.
    /// </summary>
    bool IsWriteDenied
    {
      get
      {
        if (IsCopy)
          return true;
        return File.Exists(filePath) &&
          ((File.GetAttributes(filePath) & (FileAttributes.ReadOnly | FileAttributes.Hidden)) != 0);
      }
    }

    #endregion

    #region Others: File Name, Modified, etc.

    [Browsable(false)]
    public string FileName
    {
      get { return filePath; }
    }

    [Browsable(false)]
    public string ShortFileName
    {
      get { return System.IO.Path.GetFileName(filePath); }
    }

    public void ShowInFolder()
    {
      // Opens Explorer with the document file selected; the path is quoted to allow spaces.
      System.Diagnostics.Process.Start("explorer.exe", "/select,\"" + filePath + "\"");
    }

    private void SetFileName(string value)
    {
      // The full path becomes the tab tooltip and the bare file name the tab text.
      DockSite.ToolTipText = filePath = value;
      DockSite.Text = ShortFileName;
      OnFileNameChanged(EventArgs.Empty);
    }

    protected virtual void OnFileNameChanged(EventArgs e)
    {
      if (FileNameChanged != null)
        FileNameChanged(this, e);
    }

    #endregion

    #region File Commands/Services

    public void OpenWith()
    {
      EditorTypeInfo t;
      using (ListPickerDialog dlg = new ListPickerDialog())
      {
        dlg.DisplayMember = "EditorName";
        dlg.Prompt = Strings.GetString("OpenWithDlg.Prompt");
        dlg.Text = string.Format(Strings.GetString("OpenWithDlg.Title"), ShortFileName);
        t = dlg.ChooseItem(AppHost.FileFilters.GetFiltersForFile(filePath), null) as EditorTypeInfo;
      }
      if (t != null)
        try { AppHost.OpenFileWithHandler(FileName, t); }
        catch (System.Reflection.TargetInvocationException irreg)
        { AppHost.ShowError(irreg.InnerException.Message); }
    }

    #endregion

    #region Document State/Modifies

    /// <summary>
    /// Gets or sets value indicating whether document
    /// is modified or not.
    /// </summary>
    [Browsable(false)]
    public bool Modified
    {
      get { return modified; }
      set
      {
        // A document that cannot be saved is never marked modified, so it never gets an asterisk
        // or a save prompt.
        bool markModified = value && CanSave;
        if (markModified != modified)
        {
          // The tab shows an asterisk after the file name while there are unsaved changes; the
          // event is raised only when the value really changes.
          DockSite.Text = ShortFileName + (markModified ? "*" : null);
          modified = markModified;
          OnModifiedChanged(EventArgs.Empty);
        }
      }
    }

    protected virtual void OnModifiedChanged(EventArgs e)
    {
      if (ModifiedChanged != null)
        ModifiedChanged(this, e);
    }
    
    /// <summary>
    /// Performs common actions for modifying any document's value.
    /// <seealso cref="Modified"/>
    /// </summary>
    public override void OnPropertyValueChanged()
    {
      base.OnPropertyValueChanged();
      Modified = true;
    }
    #endregion

    #region view properties refreshing

    protected override void OnActivated(EventArgs e)
    {
      base.OnActivated(e);
      CheckExternalChange();
    }

    #endregion 

    #region Document flags properties

    /// <summary>
    /// Gets value indicating whether the current instance is a copy.
    /// </summary>
    [Browsable(false)]
    public bool IsCopy
    {
      get { return (Access & DocumentAccess.IsCopy) != 0; }
    }

    /// <summary>
    /// Gets value indicating whether the path that contains the current
    /// document is locked for saving.
    /// </summary>
    [Browsable(false)]
    public bool PathLocked
    {
      get { return (Access & DocumentAccess.PathLocked) != 0; }
    }

    /// <summary>
    /// Gets value indicating whether the current instance
    /// is locked for saving.
    /// </summary>
    [Browsable(false)]
    public bool EditorLocked
    {
      get { return (Access & DocumentAccess.EditorLocked) != 0; }
    }
    #endregion

    #region Document flags and its notification
    DocumentAccess access = 0;

    protected internal DocumentAccess Access
    {
      get { return access; }
      set
      {
        access = value;
        OnDocumentAccessChanged();
      }
    }

    protected virtual void OnDocumentAccessChanged()
    {
    }

    /// <summary>
    /// Gets value indicating whether the current instance can be saved.
    /// </summary>
    [Browsable(false)]
    public virtual bool CanSave
    {
      get
      {
        // The save-format lookup is done once and cached for the life of the instance.
        if (!saveFormatsChecked)
        {
          string ff = AppHost.FileFilters.BuildEditorFilter(this);
          hasSaveFormats = !TextUtil.IsEmpty(ff);
          saveFormatsChecked = true;
        }
        // A copy is blocked only when its path is also locked. Saving is always disabled while a
        // debugger is attached.
        return (!IsCopy || !PathLocked) && !EditorLocked && 
          !System.Diagnostics.Debugger.IsAttached && hasSaveFormats;
      }
    }
    #endregion

    [Browsable(false)]
    public string StatusText
    {
      get { return statusText; }
      set
      {
        statusText = value;
        // The text reaches the status bar only while this document is the active one; otherwise it
        // is just stored.
        if (AppHost.ActiveEditor == this)
          AppHost.MainWindow.SetStatusText(value);
      }
    }

    [Browsable(false)]
    public string HintText
    {
      get { return hintText; }
      set
      {
        hintText = value;
        if (AppHost.ActiveEditor == this)
          AppHost.MainWindow.SetHintText(value);
      }
    }

    protected override void OnCreateStub(WeifenLuo.WinFormsUI.Docking.DockContent dockSite)
    {
      base.OnCreateStub(dockSite);
      dockSite.DockAreas = WeifenLuo.WinFormsUI.Docking.DockAreas.Document;
      dockSite.ShowHint = WeifenLuo.WinFormsUI.Docking.DockState.Document;
      // adding itself into open-documents list:
      AppHost.OpenEditors.ArrayList.Add(this);
      // notify manager to attach events
      DocumentEvents.Attach(this);
    }

    internal void CheckExternalChange()
    {
      // A file written after it was loaded or last saved here counts as changed outside; the check
      // runs on each activation.
      if (File.Exists(filePath) && File.GetLastWriteTime(filePath) > loadTime)
      {
        if (reloadNotice == null)
        {
          // The icon is at least 16 pixels and grows with the font height; the notice is one icon
          // tall.
          int logoSize = Math.Max(16, DockSite.Font.Height);
          ContentAlignment cal = ContentAlignment.MiddleLeft;
          if (DockSite.RightToLeft == RightToLeft.Yes)
            cal = ContentAlignment.MiddleRight;
          reloadNotice = new LinkLabel();
          reloadNotice.BackColor = SystemColors.Info;
          reloadNotice.ForeColor = SystemColors.InfoText;
          reloadNotice.Dock = DockStyle.Top;
          reloadNotice.LinkClicked += new LinkLabelLinkClickedEventHandler(OnReloadLinkClicked);
          reloadNotice.ImageAlign = cal;
          reloadNotice.TextAlign = cal;
          using (Bitmap infoIco = SystemIcons.Information.ToBitmap())
            reloadNotice.Image = new Bitmap(infoIco, logoSize, logoSize);
          // The format places the message and link in reading order for right-to-left layouts.
          string noticeFormat = (DockSite.RightToLeft == RightToLeft.Yes) ? "{1}{0} " : " {0}{1}";
          string msg = Strings.GetString("Text.ReopenMsg");
          string lnk = Strings.GetString("Text.ReopenLink");
          reloadNotice.Text = string.Format(noticeFormat, msg, lnk);
          // The link follows the leading space and the message, or comes first right-to-left.
          reloadNotice.LinkArea = new LinkArea((DockSite.RightToLeft == RightToLeft.Yes) ? 0 : msg.Length + 1, lnk.Length);
          reloadNotice.Height = logoSize;
          DockSite.Controls.Add(reloadNotice);
        }
        // The notice is sent to the back so that with top docking it sits above the other docked
        // controls.
        reloadNotice.SendToBack();
        reloadNotice.Visible = true;
      }
    }

    #region On file notify

    void HideReloadNotice()
    {
      if (reloadNotice != null)
      {
        DockSite.Controls.Remove(reloadNotice);
        reloadNotice.Dispose();
        reloadNotice = null;
      }
    }

    void OnReloadLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
    {
      ReloadFile();
    }
    #endregion

    protected override void RequestCommandSets(string names)
    {
      base.RequestCommandSets(names);
      // Menus and toolbars are merged only for the active document, and only when the host exists.
      if ((AppHost.Instance != null) && (this == AppHost.ActiveEditor))
      {
        MenuToolBarMerger.UpdateMainMenu(AppHost.MainWindow, this);
        MenuToolBarMerger.UpdateToolBar(this);
      }
    }

  }
}
