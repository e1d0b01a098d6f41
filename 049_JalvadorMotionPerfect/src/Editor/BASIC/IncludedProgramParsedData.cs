/*
 * Builds and maintains a live collection of parsed data for every program included by an editor's
 * program, using an open BASIC editor's data for an include when one exists and data read from the
 * program otherwise. ParseIncludedProgramsData subscribes to the main window's document-opened
 * event and to the include list's change event, then fills the collection. The returned collection
 * is the same instance on every call, so callers keep seeing later swaps. Opening an included
 * program in a BASIC editor replaces its file-based entry with an editor-based one, and closing
 * that document's container swaps it back. Any change to the include list tears everything down
 * and rebuilds it, and Dispose unsubscribes and disposes the entries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.BASIC
{
    internal class IncludedProgramParsedData : IDisposable
    {
        private ProgramEditor _editor = null;
        private ObservableCollection<IParsedData> _includedProgramsParsedData = new ObservableCollection<IParsedData>();

        public IncludedProgramParsedData()
        {
        }

        public IEnumerable<IParsedData> ParseIncludedProgramsData(ProgramEditor editor)
        {
            // Calling Dispose first removes the subscriptions and entries of any earlier call, so
            // repeated calls neither stack event handlers nor duplicate entries.
            Dispose();
            _editor = editor;
            var mw = _editor.Program.Controller?.MainWindow;
            if (mw != null)
                mw.DocumentContentOpened += OnDocumentContentOpened;

            _editor.Program.Includes.CollectionChanged += OnIncludesCollectionChanged;

            foreach (var inc in _editor.Program.Includes)
            {
                // An include whose name resolves to no Program is skipped, so the collection can
                // hold fewer entries than Includes.
                var prg = _editor.Program.Controller?.FindItemByName<Program>(inc.IncludedProgram);
                if (prg != null)
                {
                    ProgramEditorControl pec = null;
                    if (mw != null)
                    foreach (var d in mw.OpenDocuments)
                    {
                        // A document counts only if it shows this exact program in an editor with
                        // a BASIC context; otherwise the include falls back to the file-based
                        // entry.
                        if (d.DataContext == prg && d.Content is ProgramEditorControl
                            && (d.Content as ProgramEditorControl).__Editor.Context is ProgramEditorContext_BAS_base)
                        {
                            pec = d.Content as ProgramEditorControl;
                            break;
                        }
                    }
                    if (pec != null)
                        _includedProgramsParsedData.Add(new IncludedProgramParsedDataWithEditor(pec, OnDocumentContainerClosed));
                    else
                        _includedProgramsParsedData.Add(new IncludedProgramParsedDataFromFile(prg));
                }
            }

            return _includedProgramsParsedData;
        }

        private void OnIncludesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The editor is captured before Dispose, because Dispose sets _editor to null and the
            // rebuild needs it.
            var editor = _editor;
            Dispose();
            ParseIncludedProgramsData(editor);
        }

        private void OnDocumentContentOpened(IMainWindow mw, IDocumentControl dc)
        {
            // OnDocumentContentOpened mostly to detect included file changes. If there are changes without saving, the content opened might be modifed and has more chance to be up to date
            if (dc.Container.DataContext is Program && dc is ProgramEditorControl
                && (dc as ProgramEditorControl).__Editor.Context is ProgramEditorContext_BAS_base
                && _editor.Program.Includes.IsProgramIncluded(dc.Container.DataContext as Program))
            {
                // The break after Remove is required, since changing the collection while
                // enumerating it would throw; only the first matching file-based entry is removed.
                foreach (var pd in _includedProgramsParsedData.OfType<IncludedProgramParsedDataFromFile>())
                {
                    if (pd.Program == dc.Container.DataContext)
                    {
                        _includedProgramsParsedData.Remove(pd);
                        break;
                    }
                }
                // The editor-based entry is added even when no file-based entry for that program
                // was found.
                _includedProgramsParsedData.Add(new IncludedProgramParsedDataWithEditor(dc as ProgramEditorControl, OnDocumentContainerClosed));
            }
        }

        private void OnDocumentContainerClosed(object sender, EventArgs e)
        {
            var dc = sender as IDocumentContainer;
            // As with opening, the loop stops right after Remove so enumeration never continues
            // over a modified collection.
            foreach (var pd in _includedProgramsParsedData.OfType<IncludedProgramParsedDataWithEditor>())
            {
                if (pd.Document == dc)
                {
                    pd.Dispose();
                    _includedProgramsParsedData.Remove(pd);
                    break;
                }
            }
            // A file-based entry is added whenever the closed container's data context is a
            // Program, whether or not an editor-based entry was removed.
            var prg = dc.DataContext as Program;
            if (prg != null)
                _includedProgramsParsedData.Add(new IncludedProgramParsedDataFromFile(prg));
        }

        public void Dispose()
        {
            if (_editor != null)
            {
                var mw = _editor.Program.Controller?.MainWindow;
                if (mw != null)
                    mw.DocumentContentOpened -= OnDocumentContentOpened;

                _editor.Program.Includes.CollectionChanged -= OnIncludesCollectionChanged;
                _editor = null;
            }

            // Disposable entries are disposed before Clear, and Clear raises a Reset notification
            // to observers of the returned collection.
            foreach (var ie in _includedProgramsParsedData.OfType<IDisposable>())
                ie.Dispose();

            _includedProgramsParsedData.Clear();
        }
    }
}
