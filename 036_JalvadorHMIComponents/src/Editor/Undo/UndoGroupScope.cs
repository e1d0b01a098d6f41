/*
 * Scope for a using block: opens a named undo group on the editor, and on dispose closes it only
 * if opening succeeded.
 */
using System;

namespace Jalvador.HMIComponents.Editor.Undo
{
  class UndoGroupScope : IDisposable
  {
    bool _opened;
    HMIEditorControl _editor;

    public UndoGroupScope(HMIEditorControl editor, string groupName)
    {
      _editor = editor;
      _opened = editor.OpenUndoGroup(groupName);
    }

    public void Dispose()
    {
      if (_opened) _editor.CloseUndoGroup();
    }
  }
}
