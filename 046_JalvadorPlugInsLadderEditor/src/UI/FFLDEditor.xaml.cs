/*
 * Hosts a WPF ladder-diagram editor that wraps a Program model and the ProgramView view model
 * built from it, and offers them to a host through editing, debugging and settings interfaces.
 * Edits go through Execute, which hands each Command to an UndoManager, so cut, paste, insert,
 * delete and drag-drop each become one undo step. Debug markers, bookmarks and compiler messages
 * are applied by finding network views by their order: the debugger-facing methods take 1-based
 * network ids, while compiler positions use the 0-based order directly. Zoom scales the ladder
 * content with a layout transform whose steps come from a fixed percent table, and each layout
 * pass copies the scaled row heights into a separate network grid whose vertical scroll follows
 * the ladder's. Setting Text rebuilds the view model from serialized text, and FromXml and ToXml
 * restore and save the column width, zoom and scroll position.
 */
namespace Jalvador.PlugIns.LadderEditor.UI
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Markup;
    using System.Windows.Media;
    using System.Xml.Linq;

    using BaseLib;
    using Microsoft.Win32;
    using Jalvador.PlugIns.LadderEditor.Commands;
    using Jalvador.Themes;

    using Jalvador.LadderEditorCore;
    using Jalvador.LadderEditorCore.Interfaces;
    using Jalvador.LadderEditorCore.Models;
    using Program = Jalvador.LadderEditorCore.Models.Program;

    using Jalvador.SharedLibrary;
    using static Jalvador.SharedLibrary.TextEditing.Snippets;

    public partial class FFLDEditor : UserControl, INotifyPropertyChanged, ILadderEditor, IItemDebugView, IItemEditor, IXmlSerializable
    {
        /// <summary>
        /// Percent steps for zooming, kept in ascending order because NextZoomInScale takes the
        /// first entry above the current percent and NextZoomOutScale the last entry below it; the
        /// first and last entries also set ClampZoom's range of 0.1 to 10.0.
        /// </summary>
        public static readonly double[] ScaleFactorsInPercent = new[] {
            10d,   12.5d,  25d,    100d/3d,     50d,   200d/3d,     75d,   80d,    90d,   100d,
            125d,  150d,   175d,   200d,        250d,  300d,        400d,  500d,    800d,  1000d
        };

        /// <summary>
        /// Backing field for IsDebugMode; the setter also copies each real change to the view
        /// model's IsDebugging.
        /// </summary>
        private bool _isDebugMode;

        public bool IsDebugMode
        {
            get { return _isDebugMode; }
            set
            {
                // Setting the value it already has raises no change notification and leaves the
                // view model untouched.
                if (_isDebugMode != value)
                {
                    _isDebugMode = value;
                    NotifyPropertyChanged("IsDebugMode");
                    _globalViewModel.IsDebugging = value;
                }
            }
        }

        /// <summary>
        /// Starts true through _showValueInText; as with IsDebugMode, only a real change is
        /// announced and mirrored into the view model.
        /// </summary>
        public bool ShowValueInText
        {
            get { return _showValueInText; }
            set
            {
                if (_showValueInText != value)
                {
                    _showValueInText = value;
                    NotifyPropertyChanged("ShowValueInText");
                    _globalViewModel.ShowValueInText = value;
                }
            }
        }

        /// <summary>
        /// Clears the step marker on every network view; a null view model or network list is
        /// tolerated here, unlike in the debug methods below.
        /// </summary>
        public void ResetStepPos()
        {
            if (_globalViewModel?.NetworkViews != null)
            {
                foreach (var n in _globalViewModel.NetworkViews)
                {
                    n.IsStepPosition = false;
                }
            }
        }

        /// <summary>
        /// networkId is 1-based while Network.Order is 0-based, so id 3 marks the network with
        /// Order 2, and an id that matches nothing is ignored. Earlier markers are not cleared
        /// here, so ResetStepPos must run first to keep a single marker.
        /// </summary>
        public void SetStepPos(int networkId, string instance)
        {
            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == networkId - 1);
            if (network != null)
            {
                network.IsStepPosition = true;
            }
        }

        /// <summary>
        /// Null, not false, stands for "no breakpoint", because HasBreakpoint only tests for null.
        /// </summary>
        public void RemoveAllBreakpoints()
        {
            foreach (var n in _globalViewModel.NetworkViews)
            {
                n.HasBreakPoint = null;
            }
        }

        /// <summary>
        /// Uses the same 1-based lookup as SetStepPos. Passing false stores false, which
        /// HasBreakpoint still reports as a breakpoint.
        /// </summary>
        public void SetBreakpoint(int networkId, bool enabled)
        {
            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == networkId - 1);
            if (network != null)
            {
                network.HasBreakPoint = enabled;
            }
        }

        /// <summary>
        /// True whenever HasBreakPoint holds any value, true or false; it is false only after
        /// RemoveAllBreakpoints has set null, or when the id matches no network.
        /// </summary>
        public bool HasBreakpoint(int networkId)
        {
            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == networkId - 1);
            if (network != null)
            {
                return network.HasBreakPoint != null;
            }
            return false;
        }

        public bool GetValueInText()
        {
            return this.ShowValueInText;
        }

        /// <summary>
        /// Goes through the ShowValueInText setter, so the change notification and the view-model
        /// update both happen.
        /// </summary>
        public void SetValueInText(bool enable, bool rememberValue)
        {
            this.ShowValueInText = enable;
        }

        /// <summary>
        /// Returns true for every command id, so no debug command is held back here.
        /// </summary>
        public bool StartingCommandExecution(DebugProgramCommandID command)
        {
            return true;
        }

        /// <summary>
        /// The modified flag lives on the Program; with no program it reads false.
        /// </summary>
        public bool IsModified
        {
            get
            {
                return _program?.IsModified ?? false;
            }

            set
            {
                // Compares against the getter, so a value the program already holds raises no
                // notification.
                if (this.IsModified != value)
                {
                    if (_program != null)
                    {
                        _program.IsModified = value;
                    }
                    NotifyPropertyChanged("IsModified");
                }
            }
        }

        /// <summary>
        /// Also copied to ProgramView.IsEditable, so the view model must exist by then; CanCut,
        /// CanPaste and CanSwapItemStyle all read this flag.
        /// </summary>
        public bool IsEditable
        {
            get { return _editable; }
            set
            {
                if (this.IsEditable != value)
                {
                    _editable = value;
                    this.ProgramView.IsEditable = _editable;
                    NotifyPropertyChanged("IsEditable");
                }
            }
        }

        public bool CanPrint
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Cut and paste change the program, so they follow IsEditable; copy is offered in
        /// read-only mode as well.
        /// </summary>
        public bool CanCut
        {
            get { return this.IsEditable; }
        }

        public bool CanCopy
        {
            get { return true; }
        }

        public bool CanPaste
        {
            get { return this.IsEditable; }
        }

        public bool CanUndo
        {
            // CanUndo and CanRedo come from the undo manager, which Execute fills and
            // ResetUndoStack empties.
            get { return _undoManager.CanUndo; }
        }

        public bool CanRedo
        {
            get { return _undoManager.CanRedo; }
        }

        public bool HasSelection
        {
            get
            {
                // A selection exists whenever the view model has a selected position; selection
                // here is by cell, and SelectedText is always empty.
                return this.ProgramView.SelectedPosition != null;
            }
        }

        public string SelectedText
        {
            get
            {
                return string.Empty;
            }
        }

        public bool CanSelectAll
        {
            get
            {
                return false;
            }
        }

        public bool CanZoom
        {
            get { return true; }
        }

        /// <summary>
        /// A plain stored number starting at 100; it is not linked to ZoomFactor, which reads the
        /// scale transform, and Zoom does not update it.
        /// </summary>
        public int ZoomRatio
        {
            get { return _zoomRatio; }
            set { _zoomRatio = value; }
        }

        public bool CodeCollapsingSupported
        {
            get { return false; }
        }

        public void ClearContents()
        {
        }

        public void SetCompilerErrors(IEnumerable<KeyValuePair<NavigationPosition, string>?> errors)
        {
            // Keeps a list copy so SetCompilerWarnings can put these errors back after clearing
            // all marks; a null argument stores null, and only the clearing pass then runs.
            _compilerErrors = errors?.ToList();

            // First pass removes messages from every cell view with VisualColumn above 0 and
            // VisualRow of 0 or more, redrawing each so old marks disappear; cells outside that
            // range keep their messages.
            foreach (var network in _globalViewModel.NetworkViews)
            {
                foreach (var rows in network.Cells)
                {
                    foreach (var columns in rows.Value)
                    {
                        foreach (var cell in columns.Value)
                        {
                            if (cell.VisualColumn > 0 && cell.VisualRow >= 0)
                            {
                                cell.ProgramElement.ClearErrors();
                                cell.RedrawVisual();
                            }
                        }
                    }
                }
            }

            // Second pass marks cells. Each entry must hold a value, since .Value is read
            // directly. Its position is matched against the 0-based network Order and the Cells
            // row and column keys as given, with no visual-to-logical conversion.
            if (errors != null)
            {
                foreach (var error in errors)
                {
                    bool processed = false;
                    foreach (var network in _globalViewModel.NetworkViews)
                    {
                        // Example: an error at NetworkOrder 1, Row 2, Column 4 raises its text on
                        // every cell view stored under row key 2 and column key 4 of the network
                        // with Order 1.
                        if (network.Network.Order == error.Value.Key.NetworkOrder)
                        {
                            foreach (var row in network.Cells)
                            {
                                if (row.Key == error.Value.Key.Row)
                                {
                                    foreach (var col in row.Value)
                                    {
                                        if (col.Key == error.Value.Key.Column)
                                        {
                                            processed = true;
                                            foreach (var cell in col.Value)
                                            {
                                                cell.ProgramElement.RaiseError(error.Value.Value, LogMessageType.Error, true);
                                                cell.RedrawVisual();
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            // Once a column has matched, the processed flag stops the search over
                            // further networks for this entry; an entry that matches no cell is
                            // skipped without notice.
                            if (processed)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void SetCompilerWarnings(IEnumerable<KeyValuePair<NavigationPosition, string>?> warnings)
        {
            // This clears in the same way as SetCompilerErrors, then marks the errors set last
            // again before the warnings are added.
            foreach (var network in _globalViewModel.NetworkViews)
            {
                foreach (var rows in network.Cells)
                {
                    foreach (var columns in rows.Value)
                    {
                        foreach (var cell in columns.Value)
                        {
                            if (cell.VisualColumn > 0 && cell.VisualRow >= 0)
                            {
                                cell.ProgramElement.ClearErrors();
                                cell.RedrawVisual();
                            }
                        }
                    }
                }
            }

            // Replaying the stored errors clears the cells a second time and stores the same list
            // again, so the errors stay in place underneath the warnings added next.
            SetCompilerErrors(_compilerErrors);

            // Warnings are placed exactly like errors, only raised with LogMessageType.Warning.
            if (warnings != null)
            {
                foreach (var error in warnings)
                {
                    bool processed = false;
                    foreach (var network in _globalViewModel.NetworkViews)
                    {
                        if (network.Network.Order == error.Value.Key.NetworkOrder)
                        {
                            foreach (var row in network.Cells)
                            {
                                if (row.Key == error.Value.Key.Row)
                                {
                                    foreach (var col in row.Value)
                                    {
                                        if (col.Key == error.Value.Key.Column)
                                        {
                                            processed = true;
                                            foreach (var cell in col.Value)
                                            {
                                                cell.ProgramElement.RaiseError(error.Value.Value, LogMessageType.Warning, true);
                                                cell.RedrawVisual();
                                            }

                                            break;
                                        }
                                    }
                                }
                            }

                            if (processed)
                            {
                                break;
                            }
                        }
                    }
                }
            }
        }

        public void Print()
        {
        }

        public void Cut()
        {
            // Cut, Copy and Paste all go through Execute, so each becomes an undoable step.
            this.Execute(new CmdCut());
        }

        public void Copy()
        {
            this.Execute(new CmdCopy());
        }

        public void Paste()
        {
            // No origin cell and -1 as connection index, unlike the overload below, which pastes
            // at a given cell and connection point.
            this.Execute(new CmdPaste(null, -1));
        }

        internal void Paste(ICellView node, int connectionPointIndex)
        {
            // Used by the context-menu handler to paste at the cell and connection point the menu
            // was opened for.
            this.Execute(new CmdPaste(node, connectionPointIndex));
        }

        public void Undo()
        {
            _undoManager.ExecuteUndo();
        }

        public void Redo()
        {
            _undoManager.ExecuteRedo();
        }

        public void SelectAll()
        {
        }

        public void SelectNone()
        {
            this.ProgramView.UnselectAllCells();
        }

        #region ILadderEditor

        public string ProgramName
        {
            // The name is held here and copied onto the program; the Text setter puts it back
            // after reloading.
            get { return _programName; }
            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    NotifyPropertyChanged("ProgramName");
                    if (_program != null)
                    {
                        _program.Name = value;
                    }
                }
            }
        }

        public string Text
        {
            get
            {
                // Each read serializes the whole current program.
                return ProgramSerializator.Serialize(_program);
            }
            set
            {
                // Setting text equal to the current serialization does nothing. Otherwise the
                // program contents and the view model are disposed, the same Program instance is
                // loaded from the text with this.Host, and a new view model is built and bound as
                // DataContext.
                if (this.Text != value)
                {
                    _program.Dispose();
                    ((IDisposable)this.ProgramView).Dispose();
                    _globalViewModel = null;

                    ProgramLoader.Load(_program, value, this.Host);
                    // Puts the editor's ProgramName back onto the reloaded program.
                    _program.Name = ProgramName;
                    // LoadGlobalTopologyView receives this editor again, as in the constructor,
                    // and the result is cast to ProgramView.
                    _globalViewModel = Jalvador.LadderEditorCore.ProgramView.LoadGlobalTopologyView(_program, this) as ProgramView;
                    DataContext = _globalViewModel;
                    NotifyPropertyChanged("Text");
                }
            }
        }

        public void InsertText(int x, int y, string text)
        {
            // Inserts at the selected cell position, not at x and y, through InsertSymbol.
            this.InsertText(text);
        }

        public void InsertText(string text)
        {
            this.InsertSymbol(text);
        }

        public void InsertSymbol(string symbol)
        {
            // Does nothing when no position is selected; otherwise the insert runs as an undoable
            // command.
            if (this.ProgramView?.SelectedPosition != null)
            {
                this.Execute(new CmdInsertSymbol(symbol));
            }
        }

        public void InsertSnippet(int x, int y, SnippetSource snippet)
        {
        }

        public void Delete()
        {
            // Like InsertSymbol, Delete needs a selected position, while RemoveSelected and the
            // Delete key run the same command without this check.
            if (this.ProgramView?.SelectedPosition != null)
            {
                this.Execute(new CmdDeleteSelected());
            }
        }

        /// <summary>
        /// Converts the current factor to percent and returns the first table entry above it.
        /// Example: 1.0 is 100 percent, the first larger entry is 125, so 1.25 comes back; at 10.0
        /// (1000 percent) nothing is larger and the current factor is returned, so ZoomIn makes no
        /// change.
        /// </summary>
        private double NextZoomInScale()
        {
            bool isScaled = false;
            double zoomFactor = this.ZoomFactor * 100.0;
            var crs = ScaleFactorsInPercent;
            for (int i = 0, n = crs.Length; i < n; i++)
            {
                double scale = crs[i];
                if (scale > zoomFactor)
                {
                    zoomFactor = scale;
                    isScaled = true;
                    break;
                }
            }
            if (!isScaled)
            {
                return this.ZoomFactor;
            }
            return zoomFactor / 100.0d;
        }

        public void ZoomIn()
        {
            Zoom(this.NextZoomInScale(), null);
        }

        public void ZoomOut()
        {
            Zoom(this.NextZoomOutScale(), null);
        }

        /// <summary>
        /// Mirror of NextZoomInScale, scanning from the top for the first entry below the current
        /// percent. Example: 100 gives 90, so 0.9; at 0.1 the current factor is returned.
        /// </summary>
        private double NextZoomOutScale()
        {
            double zoomFactor = this.ZoomFactor * 100.0;
            bool isScaled = false;
            var crs = ScaleFactorsInPercent;
            for (int i = crs.Length - 1; i >= 0; i--)
            {
                double scale = crs[i];
                if (scale < zoomFactor)
                {
                    zoomFactor = scale;
                    isScaled = true;
                    break;
                }
            }
            if (!isScaled)
            {
                return this.ZoomFactor;
            }
            return zoomFactor / 100.0d;
        }

        public void WheelZoomInOut(MouseWheelEventArgs args)
        {
            ScrollViewer scrollViewer = this.__This.__ladderScroll;
            double scale = 1.0d;
            // A negative delta steps out and a positive delta steps in; a zero delta leaves scale
            // at 1.0, which Zoom takes as a jump to 100 percent.
            if (args.Delta < 0)
            {
                scale = this.NextZoomOutScale();
            }
            else if (args.Delta > 0)
            {
                scale = this.NextZoomInScale();
            }

            // The mouse position relative to the ladder scroll viewer becomes the pivot, and the
            // event is marked handled so it routes no further.
            this.Zoom(scale, args.GetPosition(scrollViewer));
            args.Handled = true;
        }

        public void ToggleBookmark(bool isEnable, int networkID)
        {
            // Uses the same 1-based network id as the breakpoint methods.
            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == networkID - 1);
            if (network != null)
            {
                network.HasBookmark = isEnable;
            }
        }

        public void NavigateToNextBookmark()
        {
        }

        public void NavigateToPrevBookmark()
        {
        }

        public void DeleteAllBookmarks()
        {
            foreach (var network in _globalViewModel.NetworkViews)
            {
                network.HasBookmark = false;
            }
        }

        public void RestoreBookmarks()
        {
        }

        public void CollapseAllSections()
        {
            // Collapsing and expanding only set IsExpanded on each network view.
            foreach (var network in _globalViewModel.NetworkViews)
            {
                network.IsExpanded = false;
            }
        }

        public void ExpandAllSections()
        {
            foreach (var network in _globalViewModel.NetworkViews)
            {
                network.IsExpanded = true;
            }
        }

        public bool CanCommentSelection(bool comment)
        {
            return false;
        }

        public void CommentSelection(bool comment)
        {
        }

        /// <summary>
        /// True only when the editor is editable and at least one selected network has a selected
        /// cell whose element is a Contact, Coil or Data; the null checks let networks without
        /// selected cells pass.
        /// </summary>
        public bool CanSwapItemStyle()
        {
            if (!this.IsEditable)
            {
                return false;
            }

            foreach (var network in this.ProgramView.SelectedNetworks)
            {
                var cellView = network?.SelectedCells?.FirstOrDefault(c => c.ProgramElement is Contact || c.ProgramElement is Coil || c.ProgramElement is Data);
                if (cellView != null)
                {
                    return true;
                }
            }

            return false;
        }

        public void SwapItemStyle()
        {
            this.Execute(new CmdToggleItemStyle(this.Host));
        }

        /// <summary>
        /// Unlike ShowComments, this flag and ShowOnlyFirstRowOfComment are also pushed to the view
        /// model when one exists.
        /// </summary>
        public bool ShowGridLines
        {
            get { return _showGridLines; }
            set
            {
                if (_showGridLines != value)
                {
                    _showGridLines = value;
                    if (ProgramView != null)
                    {
                        ProgramView.ShowGridLines = _showGridLines;
                    }
                    NotifyPropertyChanged("ShowGridLines");
                }
            }
        }

        public bool ShowOnlyFirstRowOfComment
        {
            get { return _showOnlyFirstRowOfComment; }
            set
            {
                if (_showOnlyFirstRowOfComment != value)
                {
                    _showOnlyFirstRowOfComment = value;
                    if (ProgramView != null)
                    {
                        ProgramView.ShowOnlyFirstRowOfComment = _showOnlyFirstRowOfComment;
                    }
                    NotifyPropertyChanged("ShowOnlyFirstRowOfComment");
                }
            }
        }

        /// <summary>
        /// Only stored and announced; no view-model property is set here.
        /// </summary>
        public bool ShowComments
        {
            get { return _showComments; }
            set
            {
                if (_showComments != value)
                {
                    _showComments = value;
                    NotifyPropertyChanged("ShowComments");
                }
            }
        }

        public IProgramView ProgramView
        {
            // The same object as _globalViewModel seen through its interface, so it is replaced
            // whenever Text is set.
            get { return _globalViewModel; }
        }

        public ILadderEditorHost Host { get; set; }

        /// <summary>
        /// Reads and sets the selection as a visual position.
        /// </summary>
        public NavigationPosition Caret
        {
            get
            {
                return _globalViewModel.SelectedPosition;
            }

            set
            {
                // Null clears the selection. Otherwise the view model selects the cells at the
                // position, and the point VisualCoordinates gives for the first of them, relative
                // to __ladderView, becomes the scroll viewer's offsets.
                if (value != _globalViewModel.SelectedPosition)
                {
                    if (value == null)
                    {
                        _globalViewModel.UnselectAllCells();
                        return;
                    }

                    IEnumerable<ICellView> cells = _globalViewModel.SetSelectedPosition(value);
                    if (cells != null && cells.Any())
                    {
                        var point = cells.First().VisualCoordinates(__ladderView);
                        __ladderScroll.ScrollToHorizontalOffset(point.X);
                        __ladderScroll.ScrollToVerticalOffset(point.Y);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the network by 0-based order and converts row and column in place. Null gives
        /// null; an unknown network or a failed conversion returns the input unchanged, so a caller
        /// cannot tell that apart from a position that needed no change.
        /// </summary>
        public NavigationPosition VisualToLogical(NavigationPosition position)
        {
            if (position == null)
            {
                return null;
            }

            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == position.NetworkOrder);
            if (network != null)
            {
                int visualRow = position.Row, visualCol = position.Column;
                if (network.VisualToLogical(ref visualRow, ref visualCol))
                {
                    return new NavigationPosition(position.NetworkOrder, visualRow, visualCol);
                }
            }

            return position;
        }

        /// <summary>
        /// Inverse of VisualToLogical, with the same fallbacks for null, unknown networks and
        /// failed conversion.
        /// </summary>
        public NavigationPosition LogicalToVisual(NavigationPosition position)
        {
            if (position == null)
            {
                return null;
            }

            var network = _globalViewModel.NetworkViews.FirstOrDefault(n => n.Network.Order == position.NetworkOrder);
            if (network != null)
            {
                int logicalRow = position.Row, logicalCol = position.Column;
                if (network.LogicalToVisual(ref logicalRow, ref logicalCol))
                {
                    return new NavigationPosition(position.NetworkOrder, logicalRow, logicalCol);
                }
            }

            return position;
        }
        #endregion

        #region Locals

        private bool _showValueInText = true;
        private bool _editable = true;

        #endregion

        // Program members
        private Program _program;
        private int _zoomRatio = 100;
        private string _programName = string.Empty;

        // ProgramView members
        private ProgramView _globalViewModel;
        /// <summary>
        /// Errors last passed to SetCompilerErrors, kept for SetCompilerWarnings to replay.
        /// </summary>
        private List<KeyValuePair<NavigationPosition, string>?> _compilerErrors;

        /// <summary>
        /// Undo history for the commands passed to Execute; each command acts on this editor.
        /// </summary>
        private UndoManager<FFLDEditor> _undoManager;
        private bool _showGridLines = false;
        private bool _showOnlyFirstRowOfComment = false;
        private bool _showComments = true;

        /// <summary>
        /// Order matters: the Program and its IsModified relay exist before the view model is built
        /// from it, and the view model is built after InitializeComponent, so the named grids and
        /// scroll viewers already exist when this editor is handed to LoadGlobalTopologyView.
        /// </summary>
        public FFLDEditor()
        {
            _undoManager = new UndoManager<FFLDEditor>(this);

            _program = new Program();
            _program.PropertyChanged += OnProgramPropertyChanged;            

            this.InitializeComponent();

            _globalViewModel = Jalvador.LadderEditorCore.ProgramView.LoadGlobalTopologyView(_program, this) as ProgramView;
            DataContext = _globalViewModel;
        }

        /// <summary>
        /// Re-raises only the program's IsModified change as this control's own, so bindings on
        /// IsModified follow edits made through the model.
        /// </summary>
        private void OnProgramPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsModified")
            {
                NotifyPropertyChanged("IsModified");
            }
        }

        #region Program Events

        public event EventHandler<CellEditEventArgs> CellTextEdit;
        /// <summary>
        /// Each Raise method fires its event only when a handler is attached, passing the position,
        /// the cell model and the point it was given.
        /// </summary>
        public void RaiseCellTextEdit(NavigationPosition position, Cell data, Point location)
        {
            if (this.CellTextEdit != null)
            {
                this.CellTextEdit(this, new CellEditEventArgs(position, data, location));
            }
        }

        public event EventHandler<CellEditEventArgs> BlockTypeEdit;
        public void RaiseBlockTypeEdit(NavigationPosition position, Cell data, Point location)
        {
            if (this.BlockTypeEdit != null)
            {
                this.BlockTypeEdit(this, new CellEditEventArgs(position, data, location));
            }
        }

        public event EventHandler<BlockNavigateEventArgs> BlockNavigate;

        public void RaiseBlockNavigate(string blockName, string instance)
        {
            if (this.BlockNavigate != null)
            {
                this.BlockNavigate(this, new BlockNavigateEventArgs (blockName, instance));
            }
        }

        public event EventHandler EditCompleted;

        public void RaiseEditCompleted()
        {
            if (this.EditCompleted != null)
            {
                this.EditCompleted(this, EventArgs.Empty);
            }
        }

        #endregion

        #region CellViewEvents

        /// <summary>
        /// Handles an add button on a cell view. A Network request with no network appends: it
        /// takes the Order of the last network, or 0 when there is none, and inserts below it. With
        /// a network, it inserts at that network's Order with insertBelow false. Other requests
        /// connect a branch in branch mode, or else open a context menu built from e.Mask.
        /// </summary>
        public void RaiseCellAddButtonClicked(ICellView sender, AddCellArgs e)
        {
            if (e.Mask == AddElementMask.Network)
            {
                int order;
                if (e.Network == null)
                {
                    order = this.ProgramView.NetworkViews.LastOrDefault()?.Network?.Order ?? 0;
                    this.InsertNetwork(order, true);
                    return;
                }

                order = e.Network.Order;
                this.InsertNetwork(order, false);
                return;
            }

            if (sender.NetworkView.IsInBranchMode)
            {
                this.ConnectCellViews(sender, e.ConnectionPointIndex);
            }
            else
            {
                var wnd = this.CreateContextMenu(sender, e);
                wnd.IsOpen = true;
            }
        }
        #endregion

        public IEnumerable<INetworkView> Networks
        {
            get { return this._globalViewModel.NetworkViews; }
        }

        /// <summary>
        /// Converts the visual position to logical, then finds the model cell with that row and
        /// column. A missing network, a failed conversion or no matching cell gives null, and so
        /// does any exception, such as from a null position.
        /// </summary>
        public Cell GetContentAt(NavigationPosition position)
        {
            try
            {
                Cell cell = null;
                var network = this.ProgramView.NetworkViews.FirstOrDefault(n => n.Network.Order == position.NetworkOrder);
                if (network != null)
                {
                    int row = position.Row, col = position.Column;
                    if (network.VisualToLogical(ref row, ref col))
                    {
                        cell = network.Network.Cells.FirstOrDefault(c => c.Row == row && c.Column == col);
                    }
                }

                return cell;
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Zoom

        /// <summary>
        /// The scale comes from the content's layout transform; it is 1.0 until Zoom first sets
        /// one.
        /// </summary>
        public double ZoomFactor
        {
            get
            {
                ScaleTransform trans = __ladderScrollContent.LayoutTransform as ScaleTransform;
                if (trans != null)
                {
                    return trans.ScaleX;
                }
                return 1.0d;
            }
        }

        /// <summary>
        /// Limits the factor to the table's first and last entries: 0.05 becomes 0.1, and 12
        /// becomes 10.0.
        /// </summary>
        private double ClampZoom(double zoomFactor)
        {
            double minScale = ScaleFactorsInPercent[0] / 100d;
            double maxScale = ScaleFactorsInPercent[ScaleFactorsInPercent.Length - 1] / 100d;
            double result = zoomFactor;
            if (result < minScale)
            {
                result = minScale;
            }

            if (result > maxScale)
            {
                result = maxScale;
            }

            return result;
        }

        /// <param name="pivot">in viewport coord</param>
        public void Zoom(double zoomFactor, Point? pivot)
        {
            double scale = ClampZoom(zoomFactor);
            // The factor is clamped first; if it equals the current factor, nothing changes.
            if (scale != this.ZoomFactor)
            {
                ScrollViewer scrollViewer = __This.__ladderScroll;

                var oldVal = this.ZoomFactor;
                var oldHorOffset = scrollViewer.HorizontalOffset;
                var oldVerOffset = scrollViewer.VerticalOffset;

                // The pivot defaults to the viewport's centre; adding the scroll offsets turns it
                // into a point on the content.
                var pivotOnContent = pivot ?? new Point(scrollViewer.ActualWidth / 2.0d, scrollViewer.ActualHeight / 2.0d);
                pivotOnContent.X += oldHorOffset;
                pivotOnContent.Y += oldVerOffset;

                // One ScaleTransform instance is set on both the content and the top-margin
                // element, so they scale together.
                var contentTopMargin = __networkScrollContentTopMargin;
                var zoom = new ScaleTransform(scale, scale);
                var ctrans = zoom;
                __ladderScrollContent.LayoutTransform = ctrans;
                contentTopMargin.LayoutTransform = ctrans;
                var newVal = this.ZoomFactor;
                // Keeps the pivot over the same content point. Example: old 1.0, new 1.25,
                // horizontal offset 100, pivot X 200: content point 300 moves by 300 × 0.25 = 75,
                // and the new offset 175 puts it 200 pixels into the viewport again.
                double deltaX = pivotOnContent.X * (newVal - oldVal) / oldVal;
                double deltaY = pivotOnContent.Y * (newVal - oldVal) / oldVal;
                scrollViewer.ScrollToHorizontalOffset(oldHorOffset + deltaX);
                scrollViewer.ScrollToVerticalOffset(oldVerOffset + deltaY);
            }
        }

        /// <summary>
        /// Scaling the network view is not controlled by the scroll viewer
        /// , because network view should not move when zooming in or out
        /// , the scrolling of this scroll viewer is controlled by __This.__ladderScroll.
        /// </summary>
        private void ApplyZoomToNetworkView()
        {
            // Heights are copied row for row by index, so __networkView needs at least as many row
            // definitions as __ladderView. Rows of zero height are left alone, and setting min and
            // max equal fixes each copied row's height.
            var zoom = this.ZoomFactor;
            for (int i = 0; i < __ladderView.RowDefinitions.Count; ++i)
            {
                var unzoomedRow = __ladderView.RowDefinitions[i].ActualHeight;
                if (unzoomedRow != 0d)
                {
                    var zoomedNetworkRow = __networkView.RowDefinitions[i];
                    zoomedNetworkRow.MinHeight = zoomedNetworkRow.MaxHeight = unzoomedRow * zoom;
                }
            }
        }

        #endregion

        #region Edit-Emulation API

        /// <summary>
        /// Every command must implement IUndoableAction&lt;FFLDEditor&gt;; otherwise the cast
        /// throws before anything runs.
        /// </summary>
        public void Execute(Command command)
        {
            _undoManager.ExecuteAction((IUndoableAction<FFLDEditor>)command);
        }

        public void ResetUndoStack()
        {
            // Drops all undo and redo history.
            _undoManager.ResetUndoStack();
        }

        public void InsertNetwork(int order, bool insertBelow)
        {
            // insertBelow decides on which side of the network at order the new network goes.
            this.Execute(new CmdInsertNetwork(order, insertBelow, this.Host));
        }

        public void RemoveNetwork(int position)
        {
            this.Execute(new CmdDeleteNetwork(position, this.Host));
        }

        public void UnselectAllNetworks()
        {
            this.ProgramView.UnselectAllNetworks();
        }

        public void ChangeNetwork(Network network, string newName, string newComment, string newPragma)
        {
            this.Execute(new CmdChangeNetworkProperty(network, newName, newComment, newPragma));
        }

        public IEnumerable<ICellView> SelectCells(NavigationPosition position)
        {
            // Selects without scrolling, unlike the Caret setter.
            return this.ProgramView.SetSelectedPosition(position);
        }

        public void InsertCell(ICellView originNode, AddElementMask? type, AddCellArgs e)
        {
            this.Execute(new CmdInsertCells(originNode, type, e));
        }

        public void ConnectCellViews(ICellView originNode, int cpIndex)
        {
            this.Execute(new CmdConnectViews(originNode, cpIndex));
        }

        /// <summary>
        /// Starts branch-binding mode on the cell's network view; Escape leaves it again through
        /// EscapeBindingBranchMode.
        /// </summary>
        private void SetBindingBranchStartPoint(ICellView cell)
        {
            cell.NetworkView.SetBindingBranchStartPoint(cell);
        }

        /// <summary>
        /// The pending drag command between StartDragCells and DropCells; it is null when no drag
        /// is under way.
        /// </summary>
        CmdDragDropCells cmdDragDropCells;

        /// <summary>
        /// Must run before DropCells, which completes and executes the command created here and
        /// then clears it, so the drag reaches the undo stack only when it is dropped.
        /// </summary>
        public void StartDragCells(INetworkView networkView)
        {
            cmdDragDropCells = new CmdDragDropCells();
            cmdDragDropCells.StartDrag(networkView);
        }

        public void DropCells(IBaseConnectionPoint connectionPoint, IEnumerable<ICellView> cellViews)
        {
            cmdDragDropCells.StopDrag(connectionPoint, cellViews);
            if (cmdDragDropCells != null)
            {
                this.Execute(cmdDragDropCells);
            }
            cmdDragDropCells = null;
        }

        public void DeleteCells(ICellView originNode, AddCellArgs e)
        {
            this.Execute(new CmdDeleteFrom(originNode, e));
        }

        public void RemoveSelected()
        {
            this.Execute(new CmdDeleteSelected());
        }

        #endregion
        #region Commands
        /// <summary>
        /// Routed commands for the context menus; the handlers below read the element kind from the
        /// command parameter.
        /// </summary>
        public static RoutedCommand Cmd_AddElement = new RoutedUICommand("Add Element", "Cmd_AddElement", typeof(FFLDEditor));
        public static RoutedCommand Cmd_StartBarnchElement = new RoutedUICommand("Start Branch", "Cmd_AddElement", typeof(FFLDEditor));
        #endregion

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Raised by NotifyPropertyChanged; callers in this class pass property names as literal
        /// strings.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        // Raise the PropertyChanged event
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            (this.PropertyChanged as PropertyChangedEventHandler)?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        #region Download callbacks

        /// <summary>
        /// Exposes the two grids whose row heights ApplyZoomToNetworkView keeps in step.
        /// </summary>
        public Grid LadderGrid
        {
            get { return this.__ladderView; }
        }

        public Grid NetworkGrid
        {
            get { return this.__networkView; }
        }
        #endregion

        // Scroll ladder/network views
        private void __ladderScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Vertical scrolling is mirrored between the two scroll viewers. The zero-change check
            // ends the echo: once both offsets match, the mirrored scroll makes no further change.
            if (e.VerticalChange != 0.0d)
            {
                __This.__networkScroll.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void __networkScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.VerticalChange != 0.0d)
            {
                __This.__ladderScroll.ScrollToVerticalOffset(e.VerticalOffset);
            }
        }

        private void __ladderScroll_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Keys are acted on during the preview pass, but e.Handled is not set, so they keep
            // routing. Ctrl is tested as a mask, so Ctrl+Shift+Z also undoes.
            if (e.Key == Key.Escape)
            {
                this.EscapeBindingBranchMode();
            }
            else if (e.Key == Key.Delete)
            {
                this.RemoveSelected();
            }
            else if (e.Key == Key.Y && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                this.Redo();
            }
            else if (e.Key == Key.Z && (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
            {
                this.Undo();
            }
        }

        private void EscapeBindingBranchMode()
        {
            // Leaves branch mode in every network, not only in the one where it started.
            foreach (var netView in _globalViewModel.NetworkViews)
            {
                netView.EscapeBindingBranchMode();
            }
        }

        private void Cmd_AddElement_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            // The parameter must be an AddElementMask and the sender a MenuItem; the item's
            // DataContext must be the cell view and argument pair set by CreateContextMenu.
            AddElementMask? mask = e.Parameter as AddElementMask?;
            MenuItem mi = sender as MenuItem;
            if (!mask.HasValue || mi == null)
            {
                return;
            }

            var pair = mi.DataContext as Tuple<ICellView, AddCellArgs>;
            // Network inserts at the network's Row with insertBelow false; RemoveAfter deletes
            // from the origin cell; StartBranch enters branch mode; PasteFromClipboard pastes at
            // the connection point; any other mask inserts that kind of element.
            if (mask == AddElementMask.Network)
            {
                this.InsertNetwork(pair.Item2.Network.Row, false);
            }
            else if (mask == AddElementMask.RemoveAfter)
            {
                this.DeleteCells(pair.Item1, pair.Item2);
            }
            else if (mask == AddElementMask.StartBranch)
            {
                this.SetBindingBranchStartPoint(pair.Item1);
            }
            else if (mask == AddElementMask.PasteFromClipboard)
            {
                this.Paste(pair.Item1, pair.Item2.ConnectionPointIndex);
            }
            else
            {
                this.InsertCell(pair.Item1, mask, pair.Item2);
            }

            e.Handled = true;
        }

        private void Cmd_AddElement_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {                       
            AddElementMask? mask = e.Parameter as AddElementMask?;
            // Paste is offered only when the clipboard holds data in the format named here; every
            // other mask can always run.
            if (mask.HasValue && mask.Value == AddElementMask.PasteFromClipboard)
            {
                e.CanExecute = Clipboard.ContainsData("K5CF_FFLD");
            }
            else
            {
                e.CanExecute = true;                
            }
            e.Handled = true;
        }

        private void Cmd_StartBarnchElement_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            MenuItem mi = sender as MenuItem;
            if (mi == null)
            {
                return;
            }

            // Unlike the add handler, this one lets a null origin cell pass and only skips the
            // branch start.
            var pair = mi.DataContext as Tuple<ICellView, AddCellArgs>;
            if (pair.Item1 != null)
            {
                this.SetBindingBranchStartPoint(pair.Item1);
            }
            e.Handled = true;
        }

        private void Cmd_StartBarnchElement_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {            
            e.CanExecute = true;
            e.Handled = true;
        }

        /// <summary>
        /// Builds the menu from the flags set in e.Mask. Each item is a new copy from Resources
        /// (x:Shared false, as an item can sit in one menu only), keyed "Add" plus the mask name,
        /// so its DataContext and icon are set every time the menu opens.
        /// </summary>
        private ContextMenu CreateContextMenu(ICellView originNode,  AddCellArgs e)
        {
            // filter the element need to be displayed in the context menu
            // Distinct: GetValues gives a mask that has two names (048's IEC aliases) twice.
            var menuItemArray = Enum.GetValues(typeof(AddElementMask)).Cast<AddElementMask>().Distinct().Where(m => e.Mask.HasFlag(m));
            // Each flag set in e.Mask looks up a menu item keyed "Add" plus its name, for example
            // "AddStartBranch".
            var contextMenu = new ContextMenu();
            foreach (var mask in menuItemArray)
            {
                var menuItem = this.Resources["Add" + mask.ToString()] as MenuItem;
                if (menuItem != null)
                {
                    // The pair tells the command handlers which cell and connection point the menu
                    // belongs to.
                    menuItem.DataContext = Tuple.Create(originNode, e);
                    menuItem.IsEnabled = true;

                    // The Image Icon source needs to be updated
                    var sourceKey = this.Host?.GetElementIcon(mask);
                    // If no host is set or the host has no key for this mask, the item keeps
                    // whatever icon it already has.
                    if (sourceKey != null)
                    {
                        var img = new AlignedImage();
                        ImageHelper.SetSourceResourceKey(img, sourceKey);
                        menuItem.Icon = img;
                    }

                    contextMenu.Items.Add(menuItem);
                }
                // StartBranch also adds a second item keyed by the bare name, and it is added even
                // when no "Add" item was found.
                if (mask == AddElementMask.StartBranch)
                {
                    var branchItem = this.Resources[mask.ToString()] as MenuItem;
                    if (branchItem != null)
                    {
                        branchItem.DataContext = Tuple.Create(originNode, e);
                        contextMenu.Items.Add(branchItem);
                    }
                }
            }

            return contextMenu;
        }

        #region Setting

        /// <summary>
        /// Nullable fields let Store skip values that were never set, and let FromXml apply only
        /// what was found.
        /// </summary>
        private class Settings
        {
            private const string _keyNetworkColumnWidth = "NetworkColumnWidth";
            private const string _keyZoomFactor = "ZoomFactor";
            private const string _keyScrollX = "ScrollX";
            private const string _keyScrollY = "ScrollY";

            public double? _networkColumnWidth;
            public double? _zoomFactor;
            public double? _scrollX;
            public double? _scrollY;

            /// <summary>
            /// Returns null when no value qualifies. A zero or negative zoom and zero scroll
            /// offsets are left out. Example: width 70, zoom 1 and offsets 0 and 0 give an element
            /// with only NetworkColumnWidth and ZoomFactor.
            /// </summary>
            public XElement Store(string elementName)
            {
                XElement x = null;
                if (_networkColumnWidth.HasValue)
                {
                    x = x ?? new XElement(elementName);
                    x.Add(new XAttribute(_keyNetworkColumnWidth, _networkColumnWidth.Value));
                }

                if (_zoomFactor.HasValue && _zoomFactor.Value > 0)
                {
                    x = x ?? new XElement(elementName);
                    x.Add(new XAttribute(_keyZoomFactor, _zoomFactor.Value));
                }

                if (_scrollX.HasValue && _scrollX.Value != 0.0d)
                {
                    x = x ?? new XElement(elementName);
                    x.Add(new XAttribute(_keyScrollX, _scrollX.Value));
                }

                if (_scrollY.HasValue && _scrollY.Value != 0.0d)
                {
                    x = x ?? new XElement(elementName);
                    x.Add(new XAttribute(_keyScrollY, _scrollY.Value));
                }

                return x;
            }

            /// <summary>
            /// Attribute names match regardless of case. Values are parsed with the invariant
            /// culture, which matches how XAttribute writes doubles; a value that fails to parse
            /// leaves its field unset, and unknown attributes are ignored.
            /// </summary>
            public void Load(XElement element)
            {
                if (element == null)
                {
                    return;
                }

                foreach (var a in element.Attributes())
                {
                    if (string.Compare(a.Name.ToString(), _keyNetworkColumnWidth, true) == 0)
                    {
                        NumberStyles style;
                        CultureInfo culture;
                        double t = 0.0d;
                        style = NumberStyles.Float;
                        culture = CultureInfo.InvariantCulture;
                        if (double.TryParse(a.Value, style, culture, out t))
                        {
                            _networkColumnWidth = t;
                        }
                    }
                    else if (string.Compare(a.Name.ToString(), _keyZoomFactor, true) == 0)
                    {
                        NumberStyles style;
                        CultureInfo culture;
                        double t = 0.0d;
                        style = NumberStyles.Float;
                        culture = CultureInfo.InvariantCulture;
                        if (double.TryParse(a.Value, style, culture, out t))
                        {
                            _zoomFactor = t;
                        }
                    }
                    else if (string.Compare(a.Name.ToString(), _keyScrollX, true) == 0)
                    {
                        NumberStyles style;
                        CultureInfo culture;
                        double t = 0.0d;
                        style = NumberStyles.Float;
                        culture = CultureInfo.InvariantCulture;
                        if (double.TryParse(a.Value, style, culture, out t))
                        {
                            _scrollX = t;
                        }
                    }
                    else if (string.Compare(a.Name.ToString(), _keyScrollY, true) == 0)
                    {
                        NumberStyles style;
                        CultureInfo culture;
                        double t = 0.0d;
                        style = NumberStyles.Float;
                        culture = CultureInfo.InvariantCulture;
                        if (double.TryParse(a.Value, style, culture, out t))
                        {
                            _scrollY = t;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Used when the stored column width is zero or negative.
        /// </summary>
        private const double _defaultNetworkColumnWidth = 70;

        // Load from the XML
        public void FromXml(XElement element)
        {
            // Applied in order: width, zoom, then scroll. A stored zoom goes through Zoom and is
            // clamped, and the scroll offsets come after it, so they replace the pivot correction
            // Zoom makes.
            var setting = new Settings();
            setting.Load(element);
            if (setting._networkColumnWidth.HasValue)
            {
                if (setting._networkColumnWidth.Value <= 0d)
                {
                    setting._networkColumnWidth = _defaultNetworkColumnWidth;
                }

                __mainView.ColumnDefinitions[0].Width = new GridLength(setting._networkColumnWidth.Value);
            }

            if (setting._zoomFactor.HasValue)
            {
                double zoom = setting._zoomFactor.Value;
                this.Zoom(zoom, null);
            }

            if (setting._scrollX.HasValue)
            {
                __This.__ladderScroll.ScrollToHorizontalOffset(setting._scrollX.Value);
            }

            if (setting._scrollY.HasValue)
            {
                __This.__ladderScroll.ScrollToVerticalOffset(setting._scrollY.Value);
            }
        }

        // Store to the XML
        public XElement ToXml(string elementName)
        {
            // Width and zoom always have values here, so Store always returns an element that
            // holds at least the width.
            var setting = new Settings() { _networkColumnWidth = __mainView.ColumnDefinitions[0].ActualWidth, _zoomFactor = this.ZoomFactor };
            ScrollViewer scrollViewer = __This.__ladderScroll;
            setting._scrollX = scrollViewer.HorizontalOffset;
            setting._scrollY = scrollViewer.VerticalOffset;
            return setting.Store(elementName);
        }

        #endregion

        /// <summary>
        /// Runs on every layout pass of the ladder view, so the network grid's rows follow both
        /// zoom changes and row size changes.
        /// </summary>
        private void OnLadderView_LayoutUpdated(object sender, EventArgs e)
        {
            this.ApplyZoomToNetworkView();
        }

        private void DrawHeaderGridLines(DrawingVisual container)
        {
        }
    }
}
