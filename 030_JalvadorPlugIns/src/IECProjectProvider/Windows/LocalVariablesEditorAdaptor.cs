/*
 * Two adaptors put one editing interface over the two views of a local variables editor: a grid
 * view backed by VariablesEditorContent and a text view backed by an IK5Control. Callers drive
 * both through ILocalVariablesEditorAdaptor, and each adaptor forwards the cut, copy, paste, undo,
 * redo, delete and insert commands and their availability flags to the control it wraps. They
 * differ in mode switching, unsaved state and cleanup: the text adaptor tracks modifications, can
 * save, asks the user before switching and disposes its control, while the grid adaptor reports
 * nothing unsaved and only detaches the project on cleanup.
 */
using System;
using System.Linq;
using Jalvador.BaseLib;
using System.Windows;
using Jalvador.ComponentBroker;
using Jalvador.SharedLibrary;
using Jalvador.PlugIns.IECProjectProvider.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Local variables editor for grid content
    /// </summary>
    internal class LocalVariablesEditorAdaptorForGrid : NotifyPropertyChangedBase, ILocalVariablesEditorAdaptor, IDisposable
    {
        #region Fields

        /// <summary>
        /// Set once by the constructor and never checked for null, so every member throws if a null
        /// editor was passed in.
        /// </summary>
        private VariablesEditorContent _editor;

        #endregion

        #region Initialization / cleanup

        /// <summary>
        /// Initialization
        /// </summary>
        public LocalVariablesEditorAdaptorForGrid(VariablesEditorContent editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Dispose()
        {
            // Only the project link is cleared; the grid editor itself is not disposed here,
            // unlike the text adaptor, which disposes its control.
            _editor.Project = null;
        }
        #endregion


        #region Methods / event handlers

        /// <summary>
        /// Toggle switching from text to grid mode
        /// </summary>
        public bool ToggleMode()
        {
            // There is no unsaved-changes prompt here, since this adaptor always reports
            // IsModified as false; the dialog's result alone decides whether the switch goes
            // ahead.
            return SwitchToTextModeAction.ShowDialog();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanCut
        {
            get
            {
                return _editor.CanCut;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Cut()
        {
            _editor.Cut();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanCopy
        {
            get
            {
                return _editor.CanCopy;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Copy()
        {
            _editor.Copy();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanPaste
        {
            get
            {
                return _editor.CanPaste;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Paste()
        {
            _editor.Paste();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanUndo
        {
            get
            {
                return _editor.CanUndo;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Undo()
        {
            _editor.Undo();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanRedo
        {
            get
            {
                return _editor.CanRedo;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Redo()
        {
            _editor.Redo();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanDelete
        {
            get
            {
                return _editor.CanDelete;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Delete()
        {
            _editor.Delete();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanInsert
        {
            get
            {
                return _editor.CanInsert;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Insert()
        {
            // The local group is selected before Insert runs, so Insert always acts with that
            // group selected, whatever the user had selected before.
            _editor.SelectLocalGroup();
            _editor.Insert();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool IsModified
        {
            get
            {
                // Always false, and SaveContents below does nothing, so callers never see pending
                // changes or a save step for the grid view.
                return false;
            }
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void SaveContents()
        {
        }

        #endregion
    }

    /// <summary>
    /// Local variables editor for K5
    /// </summary>
    internal class LocalVariablesEditorAdaptorForText : NotifyPropertyChangedBase, ILocalVariablesEditorAdaptor, IDisposable
    {
        #region Fields

        /// <summary>
        /// Owned by this adaptor: Dispose disposes it, so the control must not be used elsewhere
        /// after the adaptor is disposed.
        /// </summary>
        private IK5Control _editor;

        #endregion

        #region Initialization / cleanup

        /// <summary>
        /// Initialization
        /// </summary>
        public LocalVariablesEditorAdaptorForText(IK5Control editor)
        {
            _editor = editor;
        }

        /// <summary>
        /// Cleanup
        /// </summary>
        public void Dispose()
        {
            // Disposes the wrapped control itself, not just a reference to it.
            _editor.Dispose();
        }
        #endregion

        #region Methods / event handlers

        /// <summary>
        /// Toggle switching from text to grid mode
        /// </summary>
        public bool ToggleMode()
        {
            // Returns true when the switch may go ahead. An unmodified control switches at once; a
            // modified one first asks the user whether to save.
            if (_editor.IsModified)
            {
                // The prompt offers Yes, No and Cancel, with Yes as the preset result, and is
                // owned by the window that holds the text control.
                switch (MPMessageBox.Show(MPMessageBox.Outlook.Hourglass, Window.GetWindow(_editor.Owner),
                    Properties.Localizable.StrSaveChanges,
                    Properties.Localizable.StrSaveChangesToVariablesText,
                    TaskDialogButton.Yes | TaskDialogButton.No | TaskDialogButton.Cancel,
                    result: TaskDialogResult.Yes, canBeHidden: true))
                {
                    case TaskDialogResult.Yes:
                        // Yes saves the text first and then allows the switch, using the same save
                        // call as SaveContents.
                        _editor.SaveContents(null);
                        return true;
                    case TaskDialogResult.No:
                        // No allows the switch without saving, so the unsaved text edits are not
                        // written.
                        return true;
                    default:
                        // Cancel, or any other result from the dialog, blocks the switch and
                        // leaves the text editor as it is.
                        return false;
                }
            }
            return true;
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanCut
        {
            get
            {
                return _editor.CanCut;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Cut()
        {
            _editor.Cut();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanCopy
        {
            get
            {
                return _editor.CanCopy;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Copy()
        {
            _editor.Copy();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanPaste
        {
            get
            {
                return _editor.CanPaste;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Paste()
        {
            _editor.Paste();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanUndo
        {
            get
            {
                return _editor.CanUndo;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Undo()
        {
            _editor.Undo();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanRedo
        {
            get
            {
                return _editor.CanRedo;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Redo()
        {
            _editor.Redo();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanDelete
        {
            get
            {
                // Delete is carried out as a Cut, so its availability is exactly Cut's
                // availability.
                return this.CanCut;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Delete()
        {
            // Runs the same path as Cut, so deleted text is handled exactly as cut text would be.
            this.Cut();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool CanInsert
        {
            get
            {
                return _editor.CanInsert;
            }
        }
        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void Insert()
        {
            _editor.Insert();
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public bool IsModified
        {
            get
            {
                // Unlike the grid adaptor, this reflects the text control's real unsaved state,
                // which ToggleMode also checks.
                return _editor.IsModified;
            }
        }

        /// <see cref="ILocalVariablesEditorAdaptor"/>
        public void SaveContents()
        {
            // Passes null as the argument, the same call ToggleMode makes when the user chooses
            // Yes.
            _editor.SaveContents(null);
        }

        #endregion
    }
}
