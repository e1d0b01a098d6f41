/*
 * Installs an AvalonEdit folding manager on an editor's text area and keeps its foldings in step
 * with a folding strategy, which either computes them at once or, through IFoldingStrategyAsync,
 * reports back later through a callback. Collapsed sections can be saved to XML and loaded back as
 * start and end offsets. Loaded offsets are applied at once and also kept pending, so the next
 * UpdateSections applies them again once the strategy has built matching foldings. KeepState
 * records the line numbers of collapsed sections and, when disposed, refolds foldings that start
 * on those lines after a rebuild. Folding margin brushes follow the shared editor color scheme
 * until Dispose detaches from it.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Folding;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary.TextEditing
{
    public class FoldingProvider : IDisposable
    {
        /// <summary>
        /// XML element and attribute names shared by ToXml and FromXml; XML written with one set of
        /// names is read back only with the same names.
        /// </summary>
        private const string s_keyCollapsedSections = "CollapsedSections";
        private const string s_keySection = "Section";
        private const string s_keyFrom = "From";
        private const string s_keyTo = "To";


        private TextEditorBase _editor;
        private FoldingManager _foldingManager;
        private AbstractFoldingStrategy _foldingStrategy;
        /// <summary>
        /// Set while a deferred update is queued on the dispatcher, so repeated
        /// DeferredUpdateSections calls before it runs queue only one update.
        /// </summary>
        private bool _updateFoldingsDispatched;
        private bool _disposed;
        /// <summary>
        /// Sections from the last CollapseSections call, kept until the next UpdateSections
        /// callback applies them once and clears them, because the foldings they name may not exist
        /// yet.
        /// </summary>
        private IEnumerable<CollapsedSection> _pendingColapsedSections;

        /// <summary>
        /// Both arguments are required. The constructor installs the folding manager and subscribes
        /// to the color scheme, so the provider must be disposed to uninstall and unsubscribe.
        /// </summary>
        public FoldingProvider(TextEditorBase editor, AbstractFoldingStrategy foldingStrategy)
        {
            if (editor == null)
                throw new ArgumentNullException(nameof(editor));
            _editor = editor;

            if (foldingStrategy == null)
                throw new ArgumentNullException(nameof(foldingStrategy));
            _foldingStrategy = foldingStrategy;

            _foldingManager = FoldingManager.Install(editor.TextArea);
            EditorColorScheme.Instance.SchemeChanged += EditorColorScheme_SchemeChanged;
            FillFoldingColors();
        }

        private void EditorColorScheme_SchemeChanged(object sender, EventArgs e)
        {
            FillFoldingColors();
        }

        private void FillFoldingColors()
        {
            var foldingMarginType = typeof(FoldingMargin);
            // Matches the exact FoldingMargin type, so a subclass is not found; without a matching
            // margin the brushes are left unchanged.
            var margin = _editor.TextArea.LeftMargins.FirstOrDefault(item => item.GetType() == foldingMarginType) as FoldingMargin;
            if (margin != null)
            {
                margin.FoldingMarkerBrush = GetBrush("Common", "FoldingMarker");
                margin.FoldingMarkerBackgroundBrush = GetBrush("Common", "FoldingMarkerBackground");
                margin.SelectedFoldingMarkerBrush = GetBrush("Common", "SelectedFoldingMarker");
                margin.SelectedFoldingMarkerBackgroundBrush = GetBrush("Common", "SelectedFoldingMarkerBackground");
            }
        }

        /// <summary>
        /// Returns null when the scheme has no entry for the ids or its background has no color
        /// value, in which case the margin receives a null brush.
        /// </summary>
        private System.Windows.Media.Brush GetBrush(string groupId, string colorId)
        {
            var color = EditorColorScheme.Instance.GetColor(groupId, colorId);
            if (color != null)
            {
                var c = color.Background.GetColor(null);
                if (c.HasValue)
                    return new SolidColorBrush(c.Value);
            }

            return null;
        }


        ~FoldingProvider()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once. The scheme event is detached on both paths, but the manager is uninstalled
        /// only on an explicit Dispose; the finalizer path just drops the reference.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                EditorColorScheme.Instance.SchemeChanged -= EditorColorScheme_SchemeChanged;
                if (_foldingManager != null)
                {
                    if (disposing)
                        FoldingManager.Uninstall(_foldingManager);
                    _foldingManager = null;
                }

                _disposed = true;
            }
        }


        /// <summary>
        /// A null element applies the editor's default folding. Otherwise each Section child with
        /// both From and To is collected; a missing attribute reads as -1 and that child is
        /// skipped. If no section remains, folding is left as it is.
        /// </summary>
        public void FromXml(XElement element)
        {
            if (element == null)
            {
                SetSectionsDefaultFolding();
            }
            else
            {
                var elements = element.Elements(s_keySection);
                var collapsedSections = new List<CollapsedSection>();
                foreach (var sectionElement in elements)
                {
                    var startOffset = sectionElement.GetAttributeValueOrDefault(s_keyFrom, -1);
                    var endOffset = sectionElement.GetAttributeValueOrDefault(s_keyTo, -1);
                    if (startOffset != -1 && endOffset != -1)
                    {
                        collapsedSections.Add(new CollapsedSection(startOffset, endOffset));
                    }
                }

                if (collapsedSections.Count > 0)
                {
                    CollapseSections(collapsedSections);
                }
            }
        }

        /// <summary>
        /// Always returns an element, named elementName or CollapsedSections when that is null or
        /// empty. It has one Section child per collapsed folding, e.g. a folding from offset 10 to
        /// 42 becomes a Section with From 10 and To 42, or no children when nothing is folded.
        /// </summary>
        public XElement ToXml(string elementName)
        {
            var sections = this.CollapsedSections;
            if (sections != null && sections.Count() > 0)
            {
                return new XElement(string.IsNullOrEmpty(elementName) ? s_keyCollapsedSections : elementName,
                    sections.Select(cs => new XElement(s_keySection, new XAttribute(s_keyFrom, cs.StartOffset), new XAttribute(s_keyTo, cs.EndOffset))));
            }
            else
                return new XElement(string.IsNullOrEmpty(elementName) ? s_keyCollapsedSections : elementName);
        }


        /// <summary>
        /// Reads the manager's foldings each time it is enumerated and reports only the folded ones
        /// as offset pairs.
        /// </summary>
        public IEnumerable<CollapsedSection> CollapsedSections => _foldingManager.AllFoldings.Where(folding => folding.IsFolded).Select(folding => new CollapsedSection(folding.StartOffset, folding.EndOffset));

        /// <summary>
        /// Folds matching foldings now and also keeps the list, so the next UpdateSections folds it
        /// again after the strategy rebuilds; a section whose folding does not exist yet gets
        /// folded in that later pass.
        /// </summary>
        public void CollapseSections(IEnumerable<CollapsedSection> sections)
        {
            CollapseSectionsCore(sections);
            _pendingColapsedSections = sections;
        }

        /// <summary>
        /// A section is matched only by a folding with exactly the same start and end offsets;
        /// unmatched sections are ignored. All lookups finish before any folding state is changed.
        /// </summary>
        private void CollapseSectionsCore(IEnumerable<CollapsedSection> sections)
        {
            List<FoldingSection> bufferFolds = new List<FoldingSection>();
            foreach (var section in sections)
            {
                var folding = _foldingManager.AllFoldings.FirstOrDefault(f => f.StartOffset == section.StartOffset && f.EndOffset == section.EndOffset);
                if (folding != null)
                    bufferFolds.Add(folding);
            }
            foreach (var folding in bufferFolds)
                folding.IsFolded = true;
        }


        /// <summary>
        /// Does nothing without a strategy or manager. With folding disabled the manager is
        /// cleared; otherwise foldings are rebuilt and the callback applies any pending sections,
        /// taking them out of the field first so each stored list is applied only once.
        /// </summary>
        public void UpdateSections()
        {
            if (_foldingStrategy != null && _foldingManager != null)
            {
                if (_editor.EnableFolding)
                {
                    UpdateSectionsCore(fm =>
                    {
                        var pendingCollapsedSections = _pendingColapsedSections;
                        _pendingColapsedSections = null;

                        if (pendingCollapsedSections != null)
                            CollapseSectionsCore(pendingCollapsedSections);
                    });
                }
                else
                {
                    _foldingManager.Clear();
                }
            }
        }

        /// <summary>
        /// An async strategy gets the callback to run when it finishes; a plain strategy updates
        /// synchronously and the callback runs right after. Callers cannot rely on foldings being
        /// ready when this returns.
        /// </summary>
        private void UpdateSectionsCore(Action<FoldingManager> action)
        {
            if (_foldingStrategy is IFoldingStrategyAsync strategyAsync)
            {
                strategyAsync.BeginUpdateFoldings(_foldingManager, _editor.Document, action);
            }
            else
            {
                _foldingStrategy.UpdateFoldings(_foldingManager, _editor.Document);
                action(_foldingManager);
            }
        }

        /// <summary>
        /// Coalesces calls: the first queues UpdateSections on the editor's dispatcher, and later
        /// calls are ignored until that queued work runs and resets the flag.
        /// </summary>
        public void DeferredUpdateSections()
        {
            if (!_updateFoldingsDispatched)
            {
                // https://github.com/icsharpcode/AvalonEdit/issues/417
                _updateFoldingsDispatched = true;
                _editor.Dispatcher.BeginInvoke(new Action(delegate
                {
                    _updateFoldingsDispatched = false;
                    UpdateSections();
                }));
            }
        }

        /// <summary>
        /// Collapses every section only when the editor's CollapseByDefault is set; otherwise
        /// current folding states stay.
        /// </summary>
        public void SetSectionsDefaultFolding()
        {
            if (_foldingManager != null)
            {
                if (this._editor.CollapseByDefault)
                    CollapseAllSections();
            }
        }


        /// <summary>
        /// Acts only while a manager is installed and folding is enabled on the editor, as does
        /// ExpandAllSections.
        /// </summary>
        public void CollapseAllSections()
        {
            if (_foldingManager != null)
            {
                if (_editor.EnableFolding)
                {
                    foreach (var f in _foldingManager.AllFoldings)
                        f.IsFolded = true;
                }
            }
        }


        public void ExpandAllSections()
        {
            if (_foldingManager != null)
            {
                if (_editor.EnableFolding)
                {
                    foreach (var f in _foldingManager.AllFoldings)
                        f.IsFolded = false;
                }
            }
        }


        /// <summary>
        /// Meant for a using block around a text change: construction records the lines of
        /// collapsed sections, and disposal rebuilds foldings and refolds those starting on the
        /// same line numbers.
        /// </summary>
        public IDisposable KeepState()
            => new StateHolder(this);

        /// <summary>
        /// Keeps folding state by line number instead of offset, so a folded section is found again
        /// after edits that shift offsets, as long as its starting line number stays the same.
        /// </summary>
        private class StateHolder : IDisposable
        {
            private FoldingProvider _provider;
            private List<int> _foldingsLines = new List<int>();

            public StateHolder(FoldingProvider provider)
            {
                _provider = provider;
                using (var e = provider.CollapsedSections.GetEnumerator())
                    if (e.MoveNext())
                    {
                        var line = provider._editor.Document.GetLineByNumber(1);
                        while (line != null)
                        {
                            if (line.Offset <= e.Current.StartOffset && e.Current.StartOffset <= line.EndOffset)
                            {
                                _foldingsLines.Add(line.LineNumber);
                                if (!e.MoveNext())
                                    break;
                                continue;
                            }

                            line = line.NextLine;
                        }
                    }
            }

            /// <summary>
            /// Takes the recorded lines and detaches from the provider. With no recorded lines
            /// nothing happens; otherwise foldings are rebuilt and the callback walks the new
            /// foldings and the recorded line numbers in step, folding each folding that starts on
            /// a recorded line.
            /// </summary>
            private void RestoreState()
            {
                var provider = _provider;
                _provider = null;
                var foldingsLines = _foldingsLines;
                _foldingsLines = null;

                if (foldingsLines.Count > 0)
                    provider.UpdateSectionsCore(fm =>
                    {
                        using (var e = fm.AllFoldings.GetEnumerator())
                        {
                            if (e.MoveNext())
                            {
                                int currentLine = 0;
                                var line = provider._editor.Document.GetLineByNumber(foldingsLines[currentLine]);
                                while (line != null)
                                {
                                    // A folding starting on the current line is folded and the
                                    // next folding is taken; a folding starting before the line is
                                    // skipped and the same line is checked again; a later folding
                                    // leaves the folding in place and moves on to the next
                                    // recorded line.
                                    if (line.Offset <= e.Current.StartOffset && e.Current.StartOffset <= line.EndOffset)
                                    {
                                        e.Current.IsFolded = true;
                                        if (!e.MoveNext())
                                            break;
                                    }
                                    else if (e.Current.StartOffset < line.Offset)
                                        if (!e.MoveNext())
                                            break;
                                        else
                                            continue;

                                    ++currentLine;
                                    if (currentLine == foldingsLines.Count)
                                        break;

                                    // Moves forward to the next recorded line number; a duplicate
                                    // number keeps the same line, so the next folding on that line
                                    // can also be folded. Running past the document end leaves
                                    // line null and stops the walk.
                                    var lineNumber = foldingsLines[currentLine];
                                    DocumentLine newLine;
                                    do
                                    {
                                        if (line.LineNumber == lineNumber)
                                            break;
                                        newLine = line.NextLine;
                                        line = newLine;
                                    } while (newLine != null);

                                    if (line == null)
                                        break;

                                    // Skips a folding that starts before the new line; any further
                                    // ones are skipped by the loop's own check.
                                    if (e.Current.StartOffset < line.Offset)
                                        if (!e.MoveNext())
                                            break;
                                }
                            }
                        }
                    });
            }




            /// <summary>
            /// State is restored only on an explicit Dispose; the finalizer path does not rebuild
            /// foldings.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        RestoreState();
                    }

                    _provider = null;
                    disposedValue = true;
                }
            }


            ~StateHolder()
            {
                Dispose(false);
            }


            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }


            private bool disposedValue = false;
        }
    }
}
