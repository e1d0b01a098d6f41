/*
 * Wraps a text-based item view so it can act as the local variables editor. Most editing commands
 * and their availability flags are passed straight to the wrapped view, while saving, mode
 * switching and variable selection add their own logic. The constructor attaches the view to the
 * document container and subscribes to its SavingContents event, and Dispose unsubscribes and
 * clears the reference. SavingContents asks the user about modified text, and a manual
 * SaveContents detaches that handler while it runs so no question appears. Select finds the first
 * case-sensitive, whole-word match of a variable name and moves the editor to it.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Adapts an <see cref="IVariablesEditor"/> to work with an <see cref="ITextEditor"/>.
    /// </summary>
    internal class LocalVariablesEditorAdaptorForText : NotifyPropertyChangedBase, ILocalVariablesEditorAdaptor, IDisposable
    {
        #region" Private "

        /// <summary>
        /// The wrapped view that every member forwards to; Dispose sets it to null.
        /// </summary>
        private IItemView _editor;

        /// <summary>
        /// Activated before the save question is shown; may be null, in which case activation is
        /// skipped.
        /// </summary>
        private IDocumentContainer _container;

        #endregion

        #region" Initializing / Disposing "

        /// <summary>
        /// Initializes a new instance of the LocalVariablesEditorAdaptorForText class with the specified <param name="editor"></param>.
        /// </summary>
        /// <param name="editor">The <see cref="IItemView"/> to initialize with.</param>
        /// <param name="container">The <see cref="IDocumentContainer"/> to attach to document control.</param>
        public LocalVariablesEditorAdaptorForText(IItemView editor, IDocumentContainer container)
        {
            _editor = editor;
            _editor.Container = container;
            _editor.SavingContents += SavingContents;
            _container = container;
        }

        /// <summary>
        /// Handles the view's SavingContents event. It asks only when the text is modified: Yes
        /// leaves Cancel false so saving goes on, and No sets Cancel true. Any other dialog result
        /// leaves Cancel false.
        /// </summary>
        private void SavingContents(object sender, CancelEventArgs e)
        {
            if (e != null)
            {
                // Reset first so an unmodified editor never cancels the save, whatever value the
                // caller passed in.
                e.Cancel = false;

                // Check if the text has changed.
                if (_editor.IsModified)
                {
                    if (_container != null)
                    {
                        // Brings the document to the front so the question is shown over the right
                        // editor.
                        _container.Activate();
                    }

                    switch (MPMessageBox.Show(MPMessageBox.Outlook.Question, Window.GetWindow(_editor.Owner), Localizable.StrSaveChanges, Localizable.StrSaveChangesToVariablesText, TaskDialogButton.YesNo, TaskDialogResult.Yes, true))
                    {
                        case TaskDialogResult.Yes:
                            e.Cancel = false;
                            break;

                        case TaskDialogResult.No:
                            e.Cancel = true;
                            break;
                    }
                }
            }
        }

        /// <inheritdoc />
        public void Dispose()
        {
            // Copying the field and clearing it before unsubscribing means a second Dispose call
            // finds null and does nothing.
            IItemView editor = _editor;
            _editor = null;

            if (editor != null)
            {
                editor.SavingContents -= SavingContents;
            }
        }

        /// <inheritdoc />
        public InstanceInfo InstanceData
        {
            get => _editor.InstanceData;
            set => _editor.InstanceData = value;
        }

        #endregion

        #region" Methods "

        /// <inheritdoc />
        public bool ToggleMode()
        {           
            // Save the contents
            if (_editor.IsModified)
            {
                // Saving through the view raises SavingContents, so the user may be asked here. If
                // they answer No, Cancel becomes true and ToggleMode returns false so the mode is
                // not switched. An unmodified editor returns true without saving.
                var e = new CancelEventArgs { Cancel = false };
                _editor.SaveContents(e);
                return !e.Cancel;
            }

            return true;
        }

        #endregion

        #region" Editing Actions "

        /// <inheritdoc />
        public bool CanCut => _editor.CanCut;

        /// <inheritdoc />
        public void Cut()
        {
            _editor.Cut();
        }

        /// <inheritdoc />
        public bool CanCopy => _editor.CanCopy;

        /// <inheritdoc />
        public void Copy()
        {
            _editor.Copy();
        }

        /// <inheritdoc />
        public bool CanPaste => _editor.CanPaste;

        /// <inheritdoc />
        public void Paste()
        {
            _editor.Paste();
        }

        /// <inheritdoc />
        public bool CanUndo => _editor.CanUndo;

        /// <inheritdoc />
        public void Undo()
        {
            _editor.Undo();
        }

        /// <inheritdoc />
        public bool CanRedo => _editor.CanRedo;

        /// <inheritdoc />
        public void Redo()
        {
            _editor.Redo();
        }

        /// <inheritdoc />
        public bool CanDelete => CanCut;

        /// <inheritdoc />
        public void Delete()
        {
            // Delete reuses Cut, and CanDelete mirrors CanCut, so both actions have the same
            // availability.
            Cut();
        }

        /// <inheritdoc />
        public bool CanInsert => _editor.CanInsert;

        /// <inheritdoc />
        public void Insert()
        {
            _editor.Insert();
        }

        /// <inheritdoc />
        public bool IsModified => _editor.IsModified;

        /// <inheritdoc />
        public bool CanSave => _editor.IsModified;

        /// <inheritdoc />
        public void SaveContents()
        {
            // Ignore the editor cancel event when saving manually.
            _editor.SavingContents -= SavingContents;

            // Runs while the handler is detached, so the modified-text question in SavingContents
            // is not shown for an explicit save. The handler is attached again right afterwards.
            _editor.SaveContents(new CancelEventArgs { Cancel = false });

            _editor.SavingContents += SavingContents;
        }

        /// <inheritdoc />
        public bool CanFindAllReferences => _editor.CanFindAllReferences;

        /// <inheritdoc />
        public void FindAllReferences()
        {
            _editor.FindAllReferences();
        }
        #endregion

        #region" ValueProvider "
        /// <inheritdoc />
        public void UpdateRuntimeValues(IToolValueConverter currentValuePresenter, bool forceNotifyRuntimeValueChanged)
        {
            // Only views that implement IToolWithSelectablePresenter receive the presenter; other
            // views are left unchanged.
            if (_editor is IToolWithSelectablePresenter withPresenter)
            {
                withPresenter.CurrentValuePresenter = currentValuePresenter;
            }
        }
        #endregion
        #region" IVariablesEditor "

        /// <inheritdoc />
        public bool Select(string variable)
        {
            // Search for the variable.
            FindReplaceTextParamsBase @params = new FindReplaceTextParamsBase
            {
                SearchString = variable,
                MatchCase = true,
                MatchWholeWord = true,
                Scope = EditorFindReplaceScopeEntry.Document
            };

            // Only the first result is used. If the list is null or empty, or its first entry is
            // not a FindReplaceResult, Select returns false.
            List<IFindReplaceResult> results = _editor.FindAll(@params, false);
            if (results != null)
            {
                FindReplaceResult result = results.FirstOrDefault() as FindReplaceResult;
                if (result != null)
                {
                    // The result is marked as program code before its location string is built,
                    // and LocateError uses that string to move the editor to the match.
                    result.ElementTarget = CodeElement.Target.Program;

                    // Format the location so that we can solve it to the right editor.
                    string location = CompilerNode.FormatCodeLocation(result);
                    _editor.LocateError(location, true);

                    return true;
                }
            }
            return false;          
        }

        /// <inheritdoc />
        public bool CanShowBindings => false;

        /// <inheritdoc />
        public bool ShowBindings { get; set; }

        #endregion
    }
}
