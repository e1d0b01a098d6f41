/*
 * Abstract base for project items stored as text files. It provides searching and replacing,
 * bookmarks, line-count notifications, loading and saving of source text, and export. FindAll
 * searches the open editor when one exists, otherwise it scans the file on disk with a regex. Each
 * hit becomes a FindReplaceResult that can later select or replace its match. Replacement works
 * either through a live editor anchor that AttemptTarget sets, or through a ReplaceContext that
 * edits a copy of the file text. ReplaceAll calls FindAll, applies the new results in order, saves
 * the text and transfers the item to the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

using IO = System.IO;
using Text = System.Text;
using RegEx = System.Text.RegularExpressions;

using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;

using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Utils;

using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.TextEditing;

using Localizable = Jalvador.SharedLibrary.Properties.Localizable;

namespace Jalvador.SharedLibrary
{
    public abstract class TextProjectItemBase : ProjectItemBase, IFindReplaceProvider, IExportable
    {   
        /// <summary>
        /// The registered descriptor whose Type is Profile and whose ItemType string equals
        /// "Profile", choosing the lowest SearchOrder. It is null if none matches.
        /// </summary>
        public static IProjectItemDescriptor DefaultTextDescriptor { get; private set; }

        /// <summary>
        /// The static constructor runs once, before the type is first used, so it sees only the
        /// descriptors registered by then.
        /// </summary>
        static TextProjectItemBase ()
        {
            DefaultTextDescriptor = RegistryProjectItemDescriptors.Descriptors
                .Where ((IProjectItemDescriptor d) => d.Type == ProgramType_t.Profile && d.ItemType == ProgramType_t.Profile.ToString ())
                .OrderBy ((d) => d.SearchOrder).FirstOrDefault ();
        }

        protected TextProjectItemBase (IProject project, string itemName, ItemDescriptor descriptor, ProgramStorage_t? storage = null)
            : base (project, itemName, descriptor, storage)
        {
            // RaiseLineCountChanged uses the bookmark collection, so it is created for every
            // instance.
            _bookmarks = new BookmarkCollection ();
        }

        public abstract Interfaces.IFindReplaceScopeEntryCollection<Interfaces.FindReplaceContentScope> SupportedContentScopes { get; }

        public const string EOL = "\r\n";

        public event EventHandler<LineCountChangedEventArgs> LineCountChanged;
        #region LineCountChangedEventArgs
        public class LineCountChangedEventArgs : EventArgs
        {
            public int StartLine { get; private set; }
            public int Delta { get; private set; }

            public LineCountChangedEventArgs (int startLine, int delta)
            {
                StartLine = startLine;
                Delta = delta;
            }
        };
        #endregion
        /// <summary>
        /// Bookmarks are shifted before the event fires, so handlers already see the adjusted
        /// bookmark lines.
        /// </summary>
        public virtual void RaiseLineCountChanged (int startLine, int delta)
        {
            _bookmarks.AdjustLineNumbers (startLine, delta);
            if (LineCountChanged != null)
                LineCountChanged (this, new LineCountChangedEventArgs (startLine, delta));
        }

        /// <summary>
        /// Inside a project, the current file is copied to the target path unless the two paths are
        /// equal, ignoring case. The target is then created empty if it still does not exist, and
        /// metadata is saved unless contentsOnly is set. Exceptions from the copy propagate, while
        /// failures to create the file are only logged.
        /// </summary>
        public override void SaveContentTo (string path, bool contentsOnly = false)
        {
            var itemPath = GetItemFilePathName (path);
            if (Project.IsProject)
            {
                string currentFilePath = this.FileNameAndPath;
                if (string.Compare (itemPath, currentFilePath, true) != 0)
                    IO.File.Copy (currentFilePath, itemPath, true);
            }

            if (!IO.File.Exists (itemPath))
            {
                try
                {
                    // The empty using block creates a zero-length file and closes the stream at
                    // once.
                    using (var fs = new IO.FileStream (itemPath, IO.FileMode.Create, IO.FileAccess.ReadWrite)) { }
                }
                catch (Exception e)
                {
                    Logger.LogMessage (LogMessageType.Error, e.Message, e, LogMessageSystemInfo.None);
                }
            }

            if (!contentsOnly)
                SaveMetadata (path);
        }

        #region Metadata

        protected abstract void LoadMetadata ();

        public abstract void SaveMetadata (string pathFolder);

        #endregion        

        #region TextProjectItemBase.FindReplaceResult

        /// <summary>
        /// A snapshot of one match: the item name, a 0-based line index, absolute offsets, the
        /// regex pattern and options, and the replacement text. It can later select the match in an
        /// editor or replace it.
        /// </summary>
        public class FindReplaceResult : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation
        {
            protected string _programName;

            protected int _lineNumber;
            protected int _posLineStart;
            protected int _posMatch;
            protected int _matchLength;
            protected string _searchPattern;
            protected string _replaceString;
            protected RegEx.RegexOptions _searchOptions;

            /// <summary>
            /// Set by AttemptTarget while an editor is open. It follows the match through edits and
            /// is cleared when that editor closes.
            /// </summary>
            private TextAnchor _anchor;

            private ResourceKey _iconKey;
            private string _searcString;
            private bool _matchCase;
            private bool _matchWholeWord;
            private string _documentDisplayName;
            private string _documentLocation;
            private TextSegment[] _matches;
            public ResourceKey DocumentIconKey => _iconKey;
            public string DocumentName => _documentDisplayName;
            public object DocumentLocation => _documentLocation;
            public TextSegment[] Matches => _matches;

            private FindReplaceResultStatus _status = 0;
            /// <summary>
            /// Finds the item by name and reuses its open document or opens the default editor. In
            /// a text editor it selects the match and activates the document when that succeeds. An
            /// ArgumentOutOfRangeException is swallowed and counts as failure. Any failure sets
            /// Status to NotValid.
            /// </summary>
            public virtual bool Select ()
            {
                bool willSelect = false;
                IMainWindow mainWindow = MPSingletons.MainWindow;
                var textItem = mainWindow.Project.FindItemByName <TextProjectItemBase> (_programName);
                if (textItem != null)
                {
                    var dc = mainWindow.HasOpenedDocumentFor (textItem) ?? mainWindow.OpenDefaultEditor (textItem, true)?.Container;
                    if (dc?.Content is ITextEditorControl textEditor)
                    {
                        var textEditorProgram = textEditor.TextEditor;
                        try
                        { 
                            int pos = 0;
                            if (_anchor != null && !_anchor.IsDeleted)
                            {
                                // A live anchor has already moved with edits, so it is preferred
                                // over the stored file offset, which is converted with
                                // ToEditorOffset.
                                pos = (_anchor.Offset);
                            }
                            else
                            {
                                pos = (textEditorProgram.ToEditorOffset (_posMatch));
                            }

                            FindReplaceTextParamsBase p = new FindReplaceTextParamsBase();
                            p.SearchString = _searcString;
                            p.MatchCase = _matchCase;
                            p.MatchWholeWord = _matchWholeWord;
                            if ((willSelect = textEditorProgram.SelectText(pos, _lineNumber, p)))
                                dc.Activate ();
                        }
                        catch (ArgumentOutOfRangeException)
                        {
                        }                        
                    }
                    else if (dc != null)
                    {
                        // The document is activated whatever TrySelectInAlternativeEditor returns.
                        willSelect = TrySelectInAlternativeEditor (dc);
                        dc.Activate ();
                    }
                }
                if (!willSelect)
                    Status = FindReplaceResultStatus.NotValid;
                return willSelect;
            }

            /// <summary>
            /// By default this reports success. Subclasses can override it to select in other kinds
            /// of editors.
            /// </summary>
            protected virtual bool TrySelectInAlternativeEditor (IDocumentContainer dc)
            {
                return true;
            }

            public FindReplaceResultStatus Status
            {
                get => _status;
                set
                {
                    // The notification fires only when the value actually changes.
                    if (_status != value)
                    {
                        _status = value;
                        NotifyPropertyChanged(nameof(Status));
                    }
                }
            }

            public DataTemplate DocumentLocationTemplate => null;

            public void AttemptTarget (IDocumentControl dc)
            {

                // Creates the anchor once, and only when the editor shows a program whose
                // DisplayName equals the stored item name.
                if (dc is ITextEditorControl textEditor && _anchor == null && _programName == textEditor.TextEditor.Program.DisplayName)
                {
                    try
                    {
                        _anchor = textEditor.TextEditor.Document.CreateAnchor(textEditor.TextEditor.ToEditorOffset (_posMatch));
                        // SurviveDeletion false marks the anchor deleted when its text is removed,
                        // so Select falls back to the stored offset and Replace fails.
                        // AfterInsertion keeps the anchor after text inserted exactly at its
                        // offset. Exceptions leave the anchor null.
                        _anchor.SurviveDeletion = false;
                        _anchor.MovementType = AnchorMovementType.AfterInsertion;
                        // The anchor belongs to that editor's document, so it is dropped when the
                        // container closes.
                        dc.Container.Closed += OnEditorClosed;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            void OnEditorClosed (object sender, EventArgs e)
            {
                _anchor = null;
                if (sender is IDocumentContainer dc)
                    dc.Closed -= OnEditorClosed;
            }

            /// <summary>
            /// Needs the item to be found and editable. With an anchor it edits the editor document
            /// directly at the anchor offset, and a deleted anchor means failure. Without an anchor
            /// it asks the ReplaceContext to edit the file text. Status ends as Replaced or
            /// CannotReplace.
            /// </summary>
            public bool Replace (ReplaceContext context)
            {
                bool success = false;
                TextProjectItemBase textItem = MPSingletons.MainWindow.Project.FindItemByName<TextProjectItemBase> (_programName);

                if (textItem != null && textItem.CanReplace)
                {
                    if (_anchor != null)
                    {
                        if (!_anchor.IsDeleted)
                        {
                            _anchor.Document.Replace (_anchor.Offset, _matchLength, _replaceString);
                            success = true;
                        }
                    }
                    else if (context != null)
                    {
                        // Passes the original file offset. The context adds the shift caused by
                        // earlier replacements.
                        success = context.CheckAndReplace (_posMatch, _matchLength, _searchPattern, _searchOptions, _replaceString);
                    }
                }
                Status = success? FindReplaceResultStatus.Replaced : FindReplaceResultStatus.CannotReplace;

                return success;
            }

            public int Line { get { return _lineNumber; } }
            public int PosLineStart { get { return _posLineStart; } }
            public int PosMatch { get { return _posMatch; } }


            /// <summary>
            /// Copies the search settings now, so later changes to the search parameters do not
            /// affect this result.
            /// </summary>
            public FindReplaceResult (TextProjectItemBase item, string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
            {
                _programName = item.ItemName;

                _lineNumber = lineNumber;
                _posLineStart = posLineStart;
                _posMatch = posMatch;
                _matchLength = matchLength;

                _documentDisplayName = item.DisplayName;
                _documentLocation = string.Format ("({0})", lineNumber);
                // The segment start is relative to the line. For example, a line starting at 100
                // with a match at 107 gives a segment at 7.
                _matches = new TextSegment[] { new TextSegment (lineText, posMatch - posLineStart, matchLength) };


                // The pattern and options are stored so that ReplaceContext can check that the
                // text still matches before replacing.
                _searchPattern = search.ToRegexSearchString ();
                _searchOptions = search.ToRegexOptions (true);

                _replaceString = search.ReplaceString;
                _iconKey = item.Descriptor.IconKey;

                _searcString = search.SearchString;
                _matchCase = search.MatchCase;
                _matchWholeWord = search.MatchWholeWord;
            }
        }
        #endregion

        #region ReplaceContext
        /// <summary>
        /// Applies a series of replacements to a StringBuilder copy of the file text. Requests must
        /// arrive in ascending order of original offset, and _offsetCorrection adds up the length
        /// change so far.
        /// </summary>
        public class ReplaceContext
        {
            private System.Text.StringBuilder _documentText;
            private int _offsetCorrection;
            private int _lastPosRequested;
            private bool _isDocumentModified;

            public bool IsDocumentModified { get { return _isDocumentModified; } }

            public ReplaceContext (string docText, int estimatedNewSize)
            {
                // estimatedNewSize only presizes the builder's capacity.
                _documentText = new System.Text.StringBuilder (docText, estimatedNewSize);
                _offsetCorrection = 0;
            }

            /// <summary>
            /// Maps an original offset to the current text, checks the bounds, checks that the
            /// slice still matches the pattern, and then replaces it. For example, replacing "ab"
            /// at 10 with "xyz" raises the correction to +1, so a later match at 20 is looked up at
            /// 21.
            /// </summary>
            public bool CheckAndReplace (int atPos, int length, string searchPattern, RegEx.RegexOptions searchOptions, string replaceString)
            {
                int docLength = _documentText.Length;

                // A position below the previous request is rejected, because the correction no
                // longer applies to it. An equal position is allowed.
                if (atPos < _lastPosRequested)
                    return false;

                int currentMatchPos = atPos + _offsetCorrection;
                if (currentMatchPos >= docLength || currentMatchPos + length > docLength)
                    return false;

                string currentMatchText = _documentText.ToString (currentMatchPos, length);
                if (!RegEx.Regex.IsMatch (currentMatchText, searchPattern, searchOptions))
                    return false;
                // Replacement is limited to the matched range, so only that slice changes.
                _documentText.Replace (currentMatchText, replaceString, atPos + _offsetCorrection, length);
                _offsetCorrection += _documentText.Length - docLength;
                _isDocumentModified = true;
                _lastPosRequested = atPos;
                return true;
            }

            public string GetResult ()
            {
                return _documentText.ToString ();
            }
        }
        #endregion
        /// <summary>
        /// Virtual so that subclasses can produce their own result type. FindAll creates every
        /// result through this method.
        /// </summary>
        public virtual IFindReplaceResult CreateFindReplaceResult (string lineText, int lineNumber, int posLineStart, int posMatch, int matchLength, IFindReplaceTextParams search)
        {
            return new FindReplaceResult(this, lineText, lineNumber, posLineStart, posMatch, matchLength, search);
        }


        /// <summary>
        /// Returns the FindReplaceResult on the caret line that is nearest to the caret position,
        /// together with the CodeLabel located on the caret line, if any
        /// </summary>
        /// <param name="presenter">Presenter of the navigation items</param>
        /// <returns></returns>
        public Tuple<IFindReplaceResult, CodeLabel> FindNearResultMatchToCurrentPosition (IEditorNavigationItemsPresenter presenter)
        {

            IEnumerable<IFindReplaceResult> findReplaceResults = presenter.FindReplaceResults;
            CodeLabel codeLabel = null;
            IFindReplaceResult result = null;
            var dc = Project.Controller.MainWindow.HasOpenedDocumentFor (this);
            var possibleResults = new List<FindReplaceResult>();
            if (dc?.Content is ITextEditorControl tec)
            {
                // Editor positions are 1-based, so they are reduced by 1 to compare with the
                // stored 0-based line indexes and segment positions.
                int caretLine = tec.TextEditor.CaretPosition.Line - 1;
                if (findReplaceResults != null && findReplaceResults.Any ())
                {
                    foreach (var item in findReplaceResults.Where (item => item.DocumentName == this.DisplayName))
                    {
                        if (item is FindReplaceResult fid && caretLine == fid.Line)
                            possibleResults.Add (fid);
                    }
                    if (possibleResults.Count > 1)
                    {
                        // When several results lie on the caret line, they are ordered by their
                        // leftmost segment. The first segment that contains the caret wins, with
                        // its end inclusive. Otherwise the first one starting at or after the
                        // caret is chosen. For example, segments at 3 (length 4) and 12, with the
                        // caret at position 8, pick 12.
                        var sortedResults = possibleResults.OrderBy(item => item.Matches.Min(m => m.SegmentPos)).ToArray ();
                        int pos = tec.TextEditor.CaretPosition.Column - 1;
                        result = Array.Find (sortedResults, item => item.Matches.Any (m => m.SegmentPos <= pos && !(pos > (m.SegmentPos +m .SegmentLength))));
                        if (result == null)
                            result = Array.Find (sortedResults, item => item.Matches.Any (m => m.SegmentPos >= pos));
                    }
                    // With a single candidate, or when no segment qualifies, the first result on
                    // the line is used.
                    if (result == null)
                        result = possibleResults.FirstOrDefault ();
                }
                if (presenter != null && presenter.CodeLabels?.Any () == true)
                {
                    // The label must belong to this item and lie on the caret line.
                    codeLabel = presenter.CodeLabels.Where (item => item.Location == this)
                        .FirstOrDefault (item => item.Line == caretLine);
                }
            }
            return new Tuple<IFindReplaceResult, CodeLabel> (result, codeLabel);
        }

        public virtual int ToTextEditorDocumentLine (IFindReplaceResult result)
        {

            // Returns the stored line for this class's own result type and -1 for any other.
            // Subclasses can override the mapping.
            if (result is FindReplaceResult matchResultDescriptor)
                return matchResultDescriptor.Line;
            return -1;
        }

        public IEnumerable<IFindReplaceResult> GetResultsForCurrentItem (IEnumerable<IFindReplaceResult> findReplaceResults)
        {
            // Matches by display name and copies the matches into a list.
            return findReplaceResults.Where (item => item.DocumentName == this.DisplayName).ToList ();
        }

        public event NotifyCodeFileEventHandler NotifyCodeFileChanged;
        public event NotifyCodeFileEventHandler NotifyCodeFileLoaded;
        public delegate void NotifyCodeFileEventHandler (object sender, TextProjectItemBase p);

        public virtual void RaiseCodeFileChanged (object sender)
        {
            if (NotifyCodeFileChanged != null)
                NotifyCodeFileChanged (sender, this);
        }

        public virtual void RaiseCodeFileLoaded (object sender)
        {
            if (NotifyCodeFileLoaded != null)
                NotifyCodeFileLoaded (sender, this);
        }

        /// <summary>
        /// If this item is open in a text editor, the editor searches its current text, including
        /// unsaved edits. Otherwise the file on disk is scanned, unless the scope is limited to
        /// open documents or the operation was cancelled.
        /// </summary>
        public virtual void FindAll (IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            if (Project.Controller != null)
            {
                var dc = Project.Controller.MainWindow.HasOpenedDocumentFor (this);
                if (dc != null && dc.Content is ITextEditorControl tec)
                {
                    if (operationContext != null) // method runs within a progress context
                    {
                        CancelableOperation.Progress.LogMessage (Localizable.StrSearchingIn, DisplayName);
                        CancelableOperation.UpdateUI ();
                    }
                    tec.TextEditor.FindAll (search, matches, operationContext);
                    return;
                }
            }
            if (search.Scope?.Scope == FindReplaceScope.OpenDocuments || operationContext?.Cancel == true)
                return;
            if (operationContext != null) // method runs within a progress context
            {
                CancelableOperation.Progress.LogMessage (Localizable.StrSearchingIn, DisplayName);
                CancelableOperation.UpdateUI ();
            }
            string code = LoadSourceCode ();
            var regEx = new RegEx.Regex (search.ToRegexSearchString (), search.ToRegexOptions (true));
            // Regex matches come in increasing order, so the line iterator only moves forward.
            // MoveNext is called once before the loop to position it on the first line.
            var lines = new LineIteratorText (code);
            lines.MoveNext ();
            for (RegEx.Match match = regEx.Match (code); match.Success; match = match.NextMatch ())
            {
                // Lines are advanced until the match starts no later than the end of the current
                // line, so each hit is attributed to the line it begins on.
                while (match.Index > lines.LineStart + lines.LineLength)
                {
                    lines.MoveNext ();
                }
                // The offsets passed here are absolute positions in the file text, which
                // ReplaceContext later relies on.
                matches.Add (CreateFindReplaceResult (code.Substring (lines.LineStart, lines.LineLength), lines.LineIndex, lines.LineStart, match.Index, match.Length, search));
            }
        }

        /// <summary>
        /// Replacing depends on the item's RemoteState being editable.
        /// </summary>
        public virtual bool CanReplace { get { return RemoteState.IsEditable; } }

        /// <summary>
        /// The matches list may already hold results from other documents. Only the entries that
        /// FindAll appends here are handled. If the item cannot be edited, they are marked as plain
        /// finds. Otherwise they are replaced in file order, and the text is saved and synchronized
        /// with the controller.
        /// </summary>
        public virtual void ReplaceAll (IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext)
        {
            int numMatchesOpenDocs = matches.Count;
            FindAll (search, matches, operationContext);
            // FindAll added nothing for this item, so there is nothing to replace.
            if (matches.Count == numMatchesOpenDocs)
                return;

            if (!CanReplace)
            {
                foreach (var i in matches.Skip (numMatchesOpenDocs).OfType<FindReplaceResult>())
                    i.Status = FindReplaceResultStatus.Find;
                return;
            }

            if (operationContext != null)
            {
                if (operationContext.Cancel)
                    return;
                CancelableOperation.Progress.LogMessage (Localizable.StrReplacingIn, DisplayName);
            }
            string code = LoadSourceCode ();
            // The capacity is only an estimate, made from the current length and the match count.
            var ctxt = new ReplaceContext (code, code.Length + matches.Count * search.ReplaceString.Length);
            foreach (var i in matches.Skip (numMatchesOpenDocs).OfType<FindReplaceResult> ())
                i.Replace (ctxt);
            if (ctxt.IsDocumentModified)
            {
                code = ctxt.GetResult();
                // Cancellation is checked before writing, so a cancelled run leaves the file
                // untouched.
                if (operationContext?.Cancel == true)
                    return;
                SaveSourceCode (code);
                var transferContext = new TransferToControllerContext (TransferToControllerFlags.SyncBack, null);
                // If the transfer fails, an error is reported, using the transfer error text when
                // one exists.
                if (!MPSingletons.Controller.TransferToController (this, transferContext))
                    MPErrorReport.ReportError (MPSingletons.MainWindow.Window, Localizable.StrReplaceAll, transferContext.error?.ErrorString ?? string.Format (Localizable.StrFailedToTransfer_0_ToController, ItemName));
            }
        }

        #region Bookmarks
        public BookmarkCollection Bookmarks => _bookmarks;
        private BookmarkCollection _bookmarks;
        #endregion Bookmarks

        #region Helper Methods

        /// <summary>
        /// Reads the whole file and computes a CRC16 with the default polynomial. The first two
        /// hash bytes are read as a UInt16 with BitConverter. Any exception is wrapped in an
        /// ApplicationException, and a null hash returns 0.
        /// </summary>
        public static ushort GetProgramCRC (string programFile)
        {
            try
            {
                var crc = new CRC16 (CRC16.DefaultPolynomial);
                crc.Initialize ();
                byte[] fileBytes = IO.File.ReadAllBytes (programFile);
                byte[] hash = crc.ComputeHash (fileBytes);

                if (hash != null)
                    return BitConverter.ToUInt16 (hash, 0);

            }
            catch (Exception exc)
            {
                throw new ApplicationException (Localizable.StrCRCCalculationFailed, exc);
            }

            return 0;
        }

        public static string LoadSourceCode (string fileNameAndPath)
        {
            try
            {
                // Reads with the same encoding that SaveSourceCode writes with. Read errors are
                // rethrown as an ApplicationException.
                return IO.File.ReadAllText (fileNameAndPath, CommunicationsPort.GetEncoding ());
            }
            catch (Exception exc)
            {
                throw new ApplicationException (Localizable.ErrDiskRead, exc);
            }
        }

        public virtual string LoadSourceCode ()
        {
            return LoadSourceCode (FileNameAndPath);
        }

        public static void SaveSourceCode (IProject project, string code, string fileNameAndPath)
        {
            try
            {
                // Writes only when there is no project or when it is a real project. In any other
                // case nothing is written and no error is raised.
                if (project == null || project.IsProject)
                    IO.File.WriteAllText (fileNameAndPath, code, CommunicationsPort.GetEncoding ());
            }
            catch (Exception exc)
            {
                throw new ApplicationException (Localizable.ErrDiskWrite, exc);
            }
        }

        public virtual void SaveSourceCode (string code)
        {
            SaveSourceCode (Project, code, FileNameAndPath);
        }

        /// <summary>
        /// By default this only saves the file. Subclasses can override it to do more when code is
        /// replaced.
        /// </summary>
        public virtual void ReplaceSourceCode (string programCode)
        {
            SaveSourceCode (programCode);
        }

        public virtual void SaveMetadata ()
        {
            // A null folder is passed to the abstract overload.
            SaveMetadata (null);
        }
        #endregion
        public void SaveToFile (string fileName)
        {
            // Copies only when the descriptor allows export. File.Copy does not overwrite here, so
            // an existing target file raises an exception.
            if (Descriptor.Capabilities.IsSet (ProjectItemTypeCapabilities.UserCanExport))
                IO.File.Copy (this.FileNameAndPath, fileName);
        }
    }
}
