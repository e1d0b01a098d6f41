using System.Collections.Generic;
using System.Windows;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Defines the editing operations of an item editor.
  /// </summary>
  public interface IItemEditor
  {

    /// <summary>
    /// True if the item was modified.
    /// </summary>
    bool IsModified { get; set; }

    /// <summary>
    /// True if the code is editable (basic, symbol, or debug extensions).
    /// </summary>
    bool IsEditable { get; set; }

    /// <summary>
    /// Entries are nullable, so implementations must skip null items.
    /// </summary>
    void SetCompilerErrors(IEnumerable<KeyValuePair<NavigationPosition, string>?> errors);

    /// <summary>
    /// Entries are nullable, just as for errors.
    /// </summary>
    void SetCompilerWarnings( IEnumerable<KeyValuePair<NavigationPosition, string>?> warnings );

    #region "Cut and Printing"

    /// <summary>
    /// Gets a value that determines whether the program allows print operation.
    /// </summary>
    bool CanPrint { get; }

    /// <summary>
    /// Performs the printing operation
    /// </summary>
    void Print();

    /// <summary>
    /// Check CanCut before calling.
    /// </summary>
    void Cut();

    /// <summary>
    /// Gets a value that determines whether the program allows cut operation.
    /// </summary>
    bool CanCut { get; }

    #endregion

    #region "Copy/Paste"

    /// <summary>
    /// Check CanCopy before calling.
    /// </summary>
    void Copy();

    /// <summary>
    /// Gets a value that determines whether the program allows copy operation.
    /// </summary>
    bool CanCopy { get; }

    /// <summary>
    /// Check CanPaste before calling.
    /// </summary>
    void Paste();

    /// <summary>
    /// Gets a value that determines whether the program allows paste operation.
    /// </summary>
    bool CanPaste { get; }
    #endregion

    #region "Undo"

    /// <summary>
    /// Check CanUndo before calling.
    /// </summary>
    void Undo();

    /// <summary>
    /// Gets a value that determines whether the program allows undo operation.
    /// </summary>
    bool CanUndo { get; }

    /// <summary>
    /// Check CanRedo before calling.
    /// </summary>
    void Redo();

    /// <summary>
    /// Gets a value that determines whether the program allows redo operation.
    /// </summary>
    bool CanRedo { get; }

    /// <summary>
    /// Drops undo and redo history, so CanUndo and CanRedo become false.
    /// </summary>
    void ResetUndoStack();

    #endregion

    #region "Selection"

    /// <summary>
    /// Gets the selected text
    /// </summary>
    string SelectedText { get; }

    /// <summary>
    /// Gets or sets the program text
    /// </summary>
    string Text { get; set; }

    /// <summary>
    /// Name of the edited program.
    /// </summary>
    string ProgramName { get; set; }

    /// <summary>
    /// Selects everything in the program
    /// </summary>
    void SelectAll();

    /// <summary>
    /// Selects nothing in the program
    /// </summary>
    void SelectNone();

    /// <summary>
    /// Gets a value that determines whether the program allows a selection operation.
    /// </summary>
    bool HasSelection { get; }

    #endregion

    #region "Text editing"

    /// <summary>
    /// Inserts text from given coordinates on screen
    /// </summary>
    /// <param name="x"></param>
    /// <param name="y"></param>
    /// <param name="text"></param>
    void InsertText( int x, int y, string text );

    /// <summary>
    /// Inserts at the current position rather than at screen coordinates.
    /// </summary>
    void InsertText( string text );

    /// <summary>
    /// Inserts a symbol name at the current position.
    /// </summary>
    void InsertSymbol( string symbol );

    /// <summary>
    /// Inserts a snippet at the given screen coordinates.
    /// </summary>
    void InsertSnippet( int x, int y, SnippetSource snippet );

    /// <summary>
    /// Deletes the selected text
    /// </summary>
    void Delete();

    /// <summary>
    /// Deletes everything
    /// </summary>
    void ClearContents();
    #endregion

    /// <summary>
    /// Gets a value that determines whether the program allows select all.
    /// </summary>
    bool CanSelectAll { get; }

    /// <summary>
    /// Grid line display for the editor.
    /// </summary>
    bool ShowGridLines { get; set; }

    #region "Zoom"

    /// <summary>
    /// Gets a value that determines whether the program allows zoom.
    /// </summary>
    bool CanZoom { get; }

    /// <summary>
    /// Check CanZoom before calling.
    /// </summary>
    void ZoomIn();

    /// <summary>
    /// Check CanZoom before calling.
    /// </summary>
    void ZoomOut();

    /// <summary>
    /// Current zoom level of the editor.
    /// </summary>
    int ZoomRatio { get; set; }

    #endregion

    #region "Bookmarks"

    /// <summary>
    /// Toggle a bookmark on a network.
    /// </summary>
    /// <param name="isEnable">True if bookmark is on.</param>
    /// <param name="networkID">Network id.</param>
    void ToggleBookmark( bool isEnable, int networkID );

    /// <summary>
    /// Navigate text selection to the next bookmark in the list.
    /// </summary>
    void NavigateToNextBookmark();

    /// <summary>
    /// Navigate text selection to the previous bookmark in the list.
    /// </summary>
    void NavigateToPrevBookmark();

    /// <summary>
    /// Removes every bookmark.
    /// </summary>
    void DeleteAllBookmarks();

    /// <summary>
    /// Reapplies stored bookmarks to the networks.
    /// </summary>
    void RestoreBookmarks();

    #endregion

    #region "Code Collapsing"

    /// <summary>
    /// Gets a value that indicate if code collapsing is supported.
    /// </summary>
    bool CodeCollapsingSupported { get; }

    /// <summary>
    /// Collapses all the code sections in the textual representation of ladder editor.
    /// </summary>
    void CollapseAllSections();

    /// <summary>
    /// Expandss all the code sections in the textual representation of ladder editor.
    /// </summary>
    void ExpandAllSections();

    #endregion

    /// <summary>
    /// checking comment or Uncomment the current selected lines.
    /// </summary>
    /// <param name="comment"></param>
    /// <returns></returns>
    bool CanCommentSelection( bool comment );

    /// <summary>
    /// Comments the current selected lines in case comment is true, Uncomments otherwise.
    /// </summary>
    /// <param name="comment"> True for comment, False for uncomment.</param>
    void CommentSelection( bool comment );

    /// <summary>
    /// Checking if can translate current block from function to function block, 
    /// In case is function block to function and viceversa.
    /// </summary>
    /// <returns></returns>
    bool CanSwapItemStyle();

    /// <summary>
    /// Translate the current block from function to function block, 
    /// In case is function block to function and viceversa.
    /// </summary>
    void SwapItemStyle();
  }
}
