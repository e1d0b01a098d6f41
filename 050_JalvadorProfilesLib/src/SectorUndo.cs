/*
 * Exposes the sector's undo manager, maps IEditableObject edits onto undo groups, and wraps each
 * undo-stack operation in event suppression.
 */
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
  public abstract partial class Sector
  {
    public UndoManager<Sector> UndoManager
    {
      get { return _undoManager; }
    }

    public void ResetUndoStack()
    {
      // Suppression without raising drops notifications queued during the reset, such as CanUndo
      // changes, when no outer level is active.
      using(SuppressEvents(false))
      {
        _undoManager.ResetUndoStack();
      }
    }

    /// <summary>
    /// Sector has been edited
    /// </summary>
    void IEditableObject.BeginEdit()
    {
      // BeginEdit opens an undo group; EndEdit closes it with true and CancelEdit with false.
      _undoManager.BeginUndoGroup();
    }

    /// <summary>
    /// Cancel the reference point edit.
    /// </summary>
    void IEditableObject.CancelEdit()
    {
      _undoManager.EndUndoGroup(false);
    }

    /// <summary>
    /// Reference point edit has been ended.
    /// </summary>
    void IEditableObject.EndEdit()
    {
      _undoManager.EndUndoGroup(true);
    }

    #region IEditableObjectWithUndo Members

    void IEditableObjectWithUndo.ExecuteUndo()
    {
      // Property changes made while undoing are raised together when the block ends, which leads
      // to a single output update.
      using (SuppressEvents(true))
      {
        _undoManager.ExecuteUndo();
      }
    }

    bool IEditableObjectWithUndo.CanUndo
    {
      get
      {
        return _undoManager.CanUndo;
      }
    }

    void IEditableObjectWithUndo.ExecuteRedo()
    {
      using (SuppressEvents(true))
      {
        // Same batching as undo: notifications and regeneration happen once, after the redo
        // finishes.
        _undoManager.ExecuteRedo();
      }
    }

    bool IEditableObjectWithUndo.CanRedo
    {
      get
      {
        return _undoManager.CanRedo;
      }
    }

    #endregion
  }
}
