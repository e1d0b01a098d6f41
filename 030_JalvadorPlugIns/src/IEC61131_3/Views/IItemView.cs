using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.ToolBox;
using static Jalvador.SharedLibrary.TextEditing.Snippets;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Receives the descriptor to validate and returns a string describing the outcome.
    /// </summary>
    public delegate string ValidateDescriptorCallback(IECObjectDescriptor data);
    /// <summary>
    /// Callback that receives the SFC child editor whose contents are loaded or saved.
    /// </summary>
    public delegate void LoadSaveSFCChildDelegate(IItemView editor);

    /// <summary>
    /// Describes the view of a document.
    /// </summary>
    /// <remarks>
    /// All method calls are performed in the UI thread.
    /// </remarks>
    public interface IItemView : IItemViewBase, IDisposable, INotifyPropertyChanged, IXmlSerializable, IHelp
    {
        /// <summary>
        /// Target of this view, used with MatchCodeElement to decide whether a code element belongs
        /// here.
        /// </summary>
        CodeElement.Target Target { get; }

        /// <summary>
        /// Settable by the owner of the view, which assigns the identifier after construction.
        /// </summary>
        uint ItemID { get; set; }

        IDocumentContainer Container { get; set; }

        /// <summary>
        /// Check if the specified context match this item view
        /// </summary>
        /// <param name="context">Context to match with</param>
        /// <returns>True if the specified context matches</returns>
        bool MatchSFCChildContext(SFCChildContext context);

        /// <summary>
        /// Check if the specified code element match this item view
        /// </summary>
        /// <param name="element">Element to match with</param>
        /// <returns>True if the specified element matches</returns>
        bool MatchCodeElement(CodeElement element);

        /// <summary>
        /// Set the current valid project
        /// </summary>
        /// <remarks>
        /// This is set when the project or one of its element changes, like a variable being renamed or removed.
        /// It is used to validate that the local variables are unique.
        /// An empty project means that no variable are part of the project.
        /// </remarks>
        void SetProject(IECContainer project);

        /// <summary>
        /// Wrap an internal editor or any other user interface
        /// </summary>
        /// <returns>The editor's content or the user interface</returns>
        UIElement Create(FrameworkElement owner);

        /// <summary>
        /// Return the element to be focussed after load, i.e. directly after Create() is called.
        /// </summary>
        /// <returns>The element to be focused</returns>
        IInputElement GetDefaultFocusedElement();

        /// <summary>
        /// Queried before closing; a view reporting false keeps the document open.
        /// </summary>
        bool CanClose { get; }

        /// <summary>
        /// Switching this changes which command sets apply, such as DebugCommands versus
        /// EditCommands.
        /// </summary>
        bool IsDebugMode { get; set; }

        bool IsReadOnly { get; }

        /// <summary>
        /// Settable so the owner can clear the flag after a save or mark the view changed.
        /// </summary>
        bool IsModified { get; set; }

        bool CanPrint { get; }

        void Print();

        void Cut();

        bool CanCut { get; }

        void Copy();

        bool CanCopy { get; }

        void Paste();

        bool CanPaste { get; }

        void Undo();

        bool CanUndo { get; }

        void Redo();

        bool CanRedo { get; }

        void FindAllReferences();

        bool CanFindAllReferences { get; }

        void SelectAll();

        void SelectNone();

        bool HasSelection { get; }

        /// <summary>
        /// The x and y coordinate overload places text at a given position, while the single
        /// argument overload inserts at the caret.
        /// </summary>
        void InsertText(int x, int y, string text);

        void InsertText(string text);

        void InsertSnippet(int x, int y, SnippetSource snippet);

        void Delete();

        bool CanSelectAll { get; }

        bool CanZoom { get; }

        void ZoomIn();

        void ZoomOut();

        /// <summary>
        /// Paired with CanZoom; callers check CanZoom before ZoomIn, ZoomOut or setting the ratio.
        /// </summary>
        int ZoomRatio { get; set; }

        int CellWidth { get; set; }

        int CellHeight { get; set; }

        void EnableSyntax(bool enable);

        void ToggleBookmark();

        void NavigateToNextBookmark();

        void NavigateToPrevBookmark();

        void DeleteAllBookmarks();

        /// <summary>
        /// Counterpart of StoreBookmarks in IItemViewBase; restoring assumes bookmarks were stored
        /// earlier.
        /// </summary>
        void RestoreBookmarks();

        bool CodeCollapsingSupported { get; }

        void CollapseAllSections();

        void ExpandAllSections();

        /// <summary>
        /// The same flag selects commenting or uncommenting, so CanCommentSelection and
        /// CommentSelection must be called with matching values.
        /// </summary>
        bool CanCommentSelection(bool comment);

        void CommentSelection(bool comment);

        bool CanIndent();

        void Indent();

        string Text { get; set; }

        /// <summary>
        /// Redeclares the base Owner with a setter; the base interface exposes only the getter.
        /// </summary>
        FrameworkElement Owner { get; set; }

        void ClearContents();

        /// <summary>
        /// Pos, caller and instance identify the current debug step; ResetStepPos in the base
        /// clears it.
        /// </summary>
        void SetStepPos(string pos, string caller, string instance);

        void LocateError(string pos, bool selectWord = false);

        void Focus();

        IEnumerable<object> EditCommands { get; }

        IEnumerable<object> SnippetCommands { get; }

        IEnumerable<object> ToolCommands { get; }

        IEnumerable<object> DebugCommands { get; }

        IEnumerable<object> ControlCommands { get; }

        ControlCommandContainer BuildContextMenuItems();

        IEnumerable<CommandBinding> CommandBindings { get; }

        string Status { get; }

        bool HasCaretInfo { get; }

        uint CaretLine { get; }

        string CaretLineText { get; }

        uint CaretColumn { get; }

        string CaretColumnText { get; }

        /// <summary>
        /// Pop the caret without any restore
        /// </summary>
        /// <remarks>
        /// Normally this function is never called because the "PopCaret(bool)"
        /// function is called directly by the caller.
        /// </remarks>
        void PopCaret();

        /// <summary>
        /// Cancelable, so handlers can stop a save before SaveContents writes anything.
        /// </summary>
        event CancelEventHandler SavingContents;

        bool CanInsert { get; }

        void Insert();

        void InsertSymbol(string symbol);

        void UpdateControlState(bool force);

        void UpdateControlStateForLibrary(ContainerLibrary lib, bool force);

        void UpdateControlStateForTask(ContainerTask task, bool force);

        bool CanSelectReplaceSymbol { get; }

        void SelectReplaceSymbol(string text);

        /// <summary>
        /// When generateCall is true, a call is inserted in addition to the symbol definition.
        /// </summary>
        void DefineInsertSymbol(
            string type,
            string name,
            bool generateCall);

        void DefineInsertSymbol();

        bool CanChangeBlock { get; }

        void ChangeBlock();

        void ChangeCurrentBlock(FunctionBlockInfo bi);

        void SetDefaultBlock();

        /// <summary>
        /// With deferredUpdate set, the mode change is applied later rather than immediately.
        /// </summary>
        void ForceEditMode(bool editorMode, bool deferredUpdate);

        InstanceInfo InstanceData { get; set; }

        bool IsGridVisible { get; set; }

        bool CanSwapItemStyle();

        void SwapItemStyle();

        void GoToCurrentSymbolDefinition();

        bool CanRenameSymbol();

        void RenameSymbol(FrameworkElement sender);

        void ToggleBreakpoint();

        void AddWatchVariable(int watchIndex);

        /// <summary>
        /// A null spyListId is allowed by the nullable type and must be handled by implementers.
        /// </summary>
        void AddSpyListVariable(uint? spyListId);

        bool GetValueInText();

        /// <summary>
        /// RememberValue controls whether the enabled state is kept for later, not only for this
        /// call.
        /// </summary>
        void SetValueInText(bool enable, bool rememberValue);

        event EventHandler Disposing;

        ToolBoxCategory CreateControlToolBoxCategory();

        /// <summary>
        /// Returns whether the debug command may proceed, so implementers can stop it before
        /// execution.
        /// </summary>
        bool StartingCommandExecution(DebugProgramCommandID command);

        void ApplyStoredSettings();
    }

    /// <summary>
    /// Experimental interface, that will allow deferred creation of the item views.
    /// </summary>
    public interface IItemViewBase
    {
        /// <summary>
        /// Sets Cancel on the args to report that saving was aborted.
        /// </summary>
        void SaveContents(CancelEventArgs args);
        void ApplyEditorSettings();
        void ResetStepPos();
        void LoadContents(bool force = false);
        void PushCaret();
        /// <summary>
        /// Restore tells whether to move the caret back to the position saved by PushCaret; pushes
        /// and pops are expected in pairs.
        /// </summary>
        void PopCaret(bool restore);
        IECObject Model { get; }
        FrameworkElement Owner { get; }
        bool IsDefaultEditorFor(IECObject model);
        List<IFindReplaceResult> FindAll(IFindReplaceTextParams frp, bool replaceAll);
        void Close();
        void StoreBookmarks();

        /// <summary>
        /// Reported separately from creation, since views here may exist before their UI is
        /// created.
        /// </summary>
        bool IsVisible { get; }
    }

    /// <summary>
    /// Experimental interface, that will allow deferred creation of the item views.
    /// </summary>
    internal interface IItemViewInternal
    {
        /// <summary>
        /// Same signature as IItemView.Create, so one implementation serves both interfaces.
        /// </summary>
        UIElement Create(FrameworkElement owner);
        /// <summary>
        /// IsHidden lets contents be loaded for a view that is not shown yet, which the public
        /// overload cannot express.
        /// </summary>
        void LoadContents(bool force = false, bool isHidden = false);
    }
}
