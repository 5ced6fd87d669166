/*
 * Relays events from document panes to static events, so listeners can follow every attached
 * document without subscribing to each one. Attach hooks a pane's own events and its hosting
 * form's Closing and Closed to private static handlers. Each handler re-raises the matching static
 * event with the original sender and arguments, and only when that event has subscribers. Attach
 * should run once per pane, because a second call would deliver that pane's events twice.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Workbench.Lab.ToolPanes;

namespace DocumentEditing
{
  /// <summary>
  /// Manager of events of document-oriented tool panes.
  /// </summary>
  public sealed class DocumentEvents
  {
    /// <summary>
    /// The private constructor leaves the class usable only through its static members.
    /// </summary>
    private DocumentEvents()
    {
    }

    /// <summary>
    /// The manager method. Add form events into events manager.
    /// </summary>
    /// <remarks>Adding events only for DocumentForm documents and their inheritors.</remarks>
    internal static void Attach(DocumentForm frm)
    {
      // start documents events
      ((Form)frm.DockSite).Closing += new CancelEventHandler(OnFormClosing);
      ((Form)frm.DockSite).Closed += new EventHandler(OnFormClosed);

      // These pane events arrive with the pane as sender. The two form events above arrive with
      // the hosting form as sender.
      frm.ContextChanged += new EventHandler(OnToolPaneContextChanged);
      frm.FileNameChanged += new EventHandler(OnDocumentFileNameChanged);
      frm.ModifiedChanged += new EventHandler(OnDocumentModifiedChanged);
      frm.Opened += new EventHandler(OnDocumentOpened);
      frm.Saving += new EventHandler(OnDocumentSaving);
      frm.Saved += new EventHandler(OnDocumentSaved);

      frm.SelectionChanged += new EventHandler(OnToolPaneActivated);
      frm.ViewsUpdated += new EventHandler(OnToolPaneDeactivated);

      // Builds and code edits are forwarded only for CodeDocumentPane documents.
      CodeDocumentPane pane = frm as CodeDocumentPane;
      // Panes that are not CodeDocumentPane get no build or code-change forwarding.
      if (pane != null)
      {
        pane.BuildCompleted += new EventHandler(OnDocumentBuildCompleted);
        pane.CodeChanged += new EventHandler(OnDocumentCodeChanged);
      }
    }

    /// <summary>
    /// The static events hold their subscribers for the life of the process unless those
    /// subscribers remove themselves.
    /// </summary>
    public static event EventHandler ToolPaneContextChanged = null;

    private static void OnToolPaneContextChanged(object sender, EventArgs e) 
    {
      // When no one is subscribed, the incoming event is dropped.
      if (ToolPaneContextChanged != null)
        ToolPaneContextChanged(sender, e);
    }

    public static event EventHandler ToolPaneActivated = null;
    private static void OnToolPaneActivated(object sender, EventArgs e)
    {
      if (ToolPaneActivated != null)
        ToolPaneActivated(sender, e);
    }

    public static event EventHandler ToolPaneDeactivated = null;
    private static void OnToolPaneDeactivated(object sender, EventArgs e)
    {
      if (ToolPaneDeactivated != null)
        ToolPaneDeactivated(sender, e);
    }

    public static event EventHandler DocumentSaving = null;
    private static void OnDocumentSaving(object sender, EventArgs e)
    {
      if (DocumentSaving != null)
        DocumentSaving(sender, e);
    }

    public static event EventHandler DocumentSaved = null;
    private static void OnDocumentSaved(object sender, EventArgs e)
    {
      if (DocumentSaved != null)
        DocumentSaved(sender, e);
    }

    public static event EventHandler DocumentFileNameChanged = null;
    private static void OnDocumentFileNameChanged(object sender, EventArgs e)
    {
      if (DocumentFileNameChanged != null)
        DocumentFileNameChanged(sender, e);
    }
    
    public static event EventHandler DocumentOpened = null;
    private static void OnDocumentOpened(object sender, EventArgs e)
    {
      if (DocumentOpened != null)
        DocumentOpened(sender, e);
    }

    /// <summary>
    /// The same CancelEventArgs object is passed on, so a subscriber that sets Cancel to true stops
    /// the hosting form from closing.
    /// </summary>
    public static event CancelEventHandler FormClosing = null;
    private static void OnFormClosing(object sender, CancelEventArgs e)
    {
      if (FormClosing != null)
        FormClosing(sender, e);
    }

    /// <summary>
    /// The sender is the hosting form rather than the pane.
    /// </summary>
    public static event EventHandler FormClosed = null;
    private static void OnFormClosed(object sender, EventArgs e)
    {
      if (FormClosed != null)
        FormClosed(sender, e);
    }

    public static event EventHandler DocumentModifiedChanged = null;
    private static void OnDocumentModifiedChanged(object sender, EventArgs e)
    {
      if (DocumentModifiedChanged != null)
        DocumentModifiedChanged(sender, e);
    }

    /// <summary>
    /// Only CodeDocumentPane documents raise this event, because Attach subscribes BuildCompleted
    /// just for them.
    /// </summary>
    public static event EventHandler DocumentBuildCompleted = null;
    private static void OnDocumentBuildCompleted(object sender, EventArgs e)
    {
      if (DocumentBuildCompleted != null)
        DocumentBuildCompleted(sender, e);
    }

    public static event EventHandler DocumentCodeChanged = null;
    private static void OnDocumentCodeChanged(object sender, EventArgs e)
    {
      if (DocumentCodeChanged != null)
        DocumentCodeChanged(sender, e);
    }

  }
}
