/*
 * Brackets an edit of an IEditableObject: construction calls BeginEdit, Dispose commits with
 * EndEdit, and CancelEdit rolls back instead. Either call clears the reference, so a Dispose after
 * CancelEdit does nothing. An object that is not an IEditableObject makes every call a no-op.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
  public class EditableObjectScopeHelper : IDisposable
  {
    #region Constructors

    public EditableObjectScopeHelper(object editableObject)
    {
      _editableObject = editableObject as IEditableObject;
      if (_editableObject != null)
        _editableObject.BeginEdit();
    }

    #endregion Constructors

    #region Private Attributes

    private IEditableObject _editableObject;

    #endregion Private Attributes

    #region Methods

    public void Dispose()
    {
      if (_editableObject != null)
      {
        _editableObject.EndEdit();
        _editableObject = null;
      }
    }

    public void CancelEdit()
    {
      if (_editableObject != null)
      {
        _editableObject.CancelEdit();
        _editableObject = null;
      }
    }

    #endregion Methods

  }

}
