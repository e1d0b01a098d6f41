using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.LadderEditorCore.Models;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.TextEditing.Snippets;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// The interface of the Ladder editor. Ladder editor is a control that provide textual, graphical and both representation
  /// of ladder programs.
  /// </summary>
  public interface ILadderEditor : IItemDebugView, IItemEditor, INotifyPropertyChanged
  {

    /// <summary>
    /// WPF grid hosting the ladder view.
    /// </summary>
    Grid LadderGrid { get; }

    /// <summary>
    /// WPF grid hosting the networks.
    /// </summary>
    Grid NetworkGrid { get; }

    /// <summary>
    /// Occurs when text is edited.
    /// </summary>
    event EventHandler<CellEditEventArgs> CellTextEdit;

    /// <summary>
    /// Occurs when user wants to select block type from a list.
    /// </summary>
    event EventHandler<CellEditEventArgs> BlockTypeEdit;

    /// <summary>
    /// Occurs when the user wants to navigate to a block code.
    /// </summary>
    event EventHandler<BlockNavigateEventArgs> BlockNavigate;

    /// <summary>
    /// Occurs when the editing is completed.
    /// </summary>
    event EventHandler EditCompleted;

    /// <summary>
    /// Returns the model of the row and column in the displayed view.
    /// </summary>
    /// <param name="position">Location of model required.</param>
    /// <returns></returns>
    Cell GetContentAt( NavigationPosition position );

    #region Networks

    /// <summary>
    /// Gets the networks in the editor.
    /// </summary>
    IEnumerable<INetworkView> Networks { get; }
    #endregion

    #region Cells

    /// <summary>
    /// Gets or sets the host interface of this ladder editor.
    /// </summary>
    ILadderEditorHost Host { get; set; }

    /// <summary>
    /// Gets or sets the caret position of this ladder editor.
    /// </summary>
    NavigationPosition Caret { get; set; }

    /// <summary>
    /// The view of the ladder editor program.
    /// </summary>
    IProgramView ProgramView { get; }
    #endregion

    /// <summary>
    /// Converts a visual grid position to a logical one, skipping line and grid rows.
    /// </summary>
    NavigationPosition VisualToLogical( NavigationPosition position );

    /// <summary>
    /// Inverse of VisualToLogical.
    /// </summary>
    NavigationPosition LogicalToVisual( NavigationPosition position );

    #region Event raisers
    /// <summary>
    /// Raises CellTextEdit with the position copied into CellEditEventArgs; position must not be
    /// null.
    /// </summary>
    void RaiseCellTextEdit( NavigationPosition position, Cell data, Point location );

    /// <summary>
    /// Raises BlockTypeEdit with the same arguments as a text edit.
    /// </summary>
    void RaiseBlockTypeEdit( NavigationPosition position, Cell data, Point location );

    /// <summary>
    /// Raises BlockNavigate; blockName becomes BlockType in the event arguments.
    /// </summary>
    void RaiseBlockNavigate( string blockName, string instance );

    /// <summary>
    /// Reacts to an add button on a cell view.
    /// </summary>
    void RaiseCellAddButtonClicked( ICellView sender, AddCellArgs e );

    void ChangeNetwork( Network network, string newLabel, string newComment, string newPragma );

    /// <summary>
    /// Removes the network at this position.
    /// </summary>
    void RemoveNetwork( int position );
    #endregion

    /// <summary>
    /// A null type leaves the choice of element to the implementation or to e.
    /// </summary>
    void InsertCell( ICellView originNode, AddElementMask? type, AddCellArgs e );

    /// <summary>
    /// Moves dragged cell views to the connection point.
    /// </summary>
    void DropCells( IBaseConnectionPoint connectionPoint, IEnumerable<ICellView> cellViews );

    /// <summary>
    /// Starts dragging the selected cells of the network view.
    /// </summary>
    void StartDragCells( INetworkView networkView );

    /// <summary>
    /// Zooms in and out according to the args direction
    /// </summary>
    /// <param name="args">MouseWheel event data containing args param</param>
    void WheelZoomInOut( MouseWheelEventArgs args );
  }
}
