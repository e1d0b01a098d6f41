using System;
using System.ComponentModel;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Input;

using IECLib61131 = Jalvador.PlugIns.IECProjectProvider.IEC61331;


namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    public interface IK5Control : IDisposable, INotifyPropertyChanged
    {
        ///
        /// The project item that contains this control, serves as the context
        /// for the controls navigation, printing, etc.
        ///
        IECLib61131.IECItem Context { get; }
        /// <summary>
        /// Builds the visual element that the owner hosts.
        /// </summary>
        UIElement CreateControl(FrameworkElement owner);
        /// <summary>
        /// Checked before Close; passing true to Close asks it to go ahead regardless.
        /// </summary>
        bool CanClose { get; }
        void Close(bool force);
        void ResizeControl(int x, int y, int cx, int cy);
        /// <summary>
        /// Debug mode goes together with SetEditorMode, which hides structure indicators and line
        /// numbers while debugging.
        /// </summary>
        bool IsDebugMode { get; set; }
        bool IsReadOnly { get; }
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
        void SelectAll();
        bool CanSelectAll { get; }

        bool CanZoom { get; }
        void ZoomIn();
        void ZoomOut();
        /// <summary>
        /// The ratio only counts where CanZoom is true.
        /// </summary>
        int ZoomRatio { get; set; }
        /// <summary>
        /// Cell sizes are set apart from the zoom ratio.
        /// </summary>
        int CellWidth { get; set; }
        int CellHeight { get; set; }

        ///
        /// Toggle a bookmark on the current ( caret ) line
        ///
        void ToggleBookmark();
        void NavigateToNextBookmark();
        void NavigateToPrevBookmark();
        void DeleteAllBookmarks();

        string Text { get; set; }
        FrameworkElement Owner { get; set; }
        /// <summary>
        /// Load, clear and save act on the control's contents; saving takes a CancelEventArgs so
        /// that it can be cancelled.
        /// </summary>
        void LoadContents();
		void ClearContents();
        void SaveContents(CancelEventArgs args);
        /// <summary>
        /// The step position marks where execution stopped; Reset clears it and Set moves it to the
        /// given position, caller and instance.
        /// </summary>
        void ResetStepPos();
        void SetStepPos(string pos, string caller, string instance);
        /// <summary>
        /// The position string comes from a build error entry.
        /// </summary>
        void LocateError(string pos);
        void Focus();

        ///
        /// Controls can expose commands that will appear in the
        /// context menu
        ///
        IEnumerable<object> EditCommands { get; }
        /// <summary>
        /// Each list holds commands of one group; items are typed as object, so any command kind
        /// may appear.
        /// </summary>
        IEnumerable<object> ToolCommands { get; }
        IEnumerable<object> DebugCommands { get; }
        IEnumerable<object> ControlCommands { get; }
        /// <summary>
        /// Gathers the exposed commands into a container for the context menu.
        /// </summary>
        ControlCommandContainer BuildContextMenuItems();

        /// <summary>
        /// Each control exposes its own command bindings, which are attached
        /// to those UIElements that host the control.
        /// </summary>
        IEnumerable<CommandBinding> CommandBindings { get; }

        /// Allow a control to easily announce an event
        event EventHandler<StringEventArgs> ControlStatusChanged;

        /// <summary>
        /// Tells whether this control is the default editor for the given program.
        /// </summary>
        bool IsDefaultEditorFor( IECLib61131.ProjectItemProgram prog );
        void ShowHelp(IECHelp helpFile);

        /// <summary>
        /// The caret properties below only count when HasCaretInfo is true; each value comes both
        /// as a number and as text.
        /// </summary>
        bool HasCaretInfo { get; }
        uint CaretLine { get; }
        string CaretLineText { get; }
        uint CaretColumn { get; }
        string CaretColumnText { get; }

        /// <summary>
        /// Raised around saving; it can be cancelled.
        /// </summary>
        event CancelEventHandler SavingContents;

        ///
        /// Insert new variables into the control.
        /// 
        bool CanInsert { get; }
        void Insert();

        /// <summary>
        /// Passing true forces the refresh to run.
        /// </summary>
        void UpdateControlState(bool force);

        ///
        /// Show the variable selection dialog to the user and insert
        /// the selected variable into the edit control at the
        /// current position.
        /// 
        bool CanSelectVar { get; }
        /// <summary>
        /// Passing true lets the user create a new variable from the dialog.
        /// </summary>
        void SelectVariable(bool allowCreate);

        /// <summary>
        /// Show the Blocks in the System Offline Libraries.
        /// </summary>
        bool CanSelectBlock { get; }
        /// <summary>
        /// Passing true allows creating a block from the selection.
        /// </summary>
        void SelectBlock(bool allowCreate);
        
        ///
        /// Update the editor to show or hide backing information
        /// related to the control's contents.
        ///
        /// This method is used to conceal Command structure indicators
        /// and line numbers when a control is in debug mode.
        ///
        /// <param name="editorMode">True to display backing data, false
        /// to conceal it.</param>
        /// 
        /// <param name="deferredUpdate">If true the operation is actually
        ///	performed later, safe to call inside UI events.</param>
        void SetEditorMode(bool editorMode, bool deferredUpdate);
    }
}
