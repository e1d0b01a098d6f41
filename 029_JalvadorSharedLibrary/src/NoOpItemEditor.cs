/*
 * Gives a view an editor that permits no editing. Every Can* property and IsModified report false,
 * and the clipboard, undo, redo and quick-find calls do nothing. GetContents returns the view's
 * DataContext. SaveContents only raises SavingContents with the caller's CancelEventArgs. Every
 * member is virtual, so a subclass can enable single operations.
 */
using System;
using System.ComponentModel;
using System.Windows;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Editor to be used when view shouldn't be editable.
  /// Doesn't actually do anything, because no editing should take place.
  /// </summary>
  public class NoOpItemEditor : IViewManipulator, IQuickFindTarget, IDisposable
  {
    #region Implementation of IDisposable
    public virtual void Dispose()
    {
      // After disposal GetContents returns null, because it reads DataContext through View;
      // MainWindow is left set.
      View = null;
    }
    #endregion  // IDisposable


    #region Implementation of IViewManipulator
    public virtual bool CanCut => false;
    public virtual bool CanCopy => false;
    public virtual bool CanPaste => false;
    public virtual bool CanUndo => false;
    public virtual bool CanRedo => false;
    public virtual bool IsModified => false;
    public virtual bool CanSave => false;

    public virtual FrameworkElement View { get; set; }
    public virtual IMainWindow MainWindow { get; set; }

    public virtual object GetContents()
    {
      return View?.DataContext;
    }
    public virtual void Copy()
    {
    }
    public virtual void Cut()
    {
    }
    public virtual void Paste()
    {
    }
    public virtual void Redo()
    {
    }
    /// <summary>
    /// ContentsSaved is not raised here; only a derived type can raise it through
    /// RaiseContentsSaved.
    /// </summary>
    public virtual void SaveContents(CancelEventArgs e)
    {
      RaiseSavingContents(e);
    }
    public event EventHandler<CancelEventArgs> SavingContents;
    protected void RaiseSavingContents(CancelEventArgs e)
    {
      if (SavingContents != null)
        SavingContents(this, e);
    }
    public event EventHandler ContentsSaved;
    protected void RaiseContentsSaved()
    {
      if (ContentsSaved != null)
        ContentsSaved(this, EventArgs.Empty);
    }

    public virtual void Undo()
    {
    }
    #endregion // IViewManipulator


    #region IQuickFindTarget Members
    public virtual void QuickFind(IFindReplaceTextParams p)
    {
    }
    #endregion // IQuickFindTarget
  }
}
