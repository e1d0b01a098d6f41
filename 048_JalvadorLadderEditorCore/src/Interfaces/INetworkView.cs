using System;
using System.Collections.Generic;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Interface of Network view class, represents Network in the graphical view of Ladder Editor.
  /// </summary>
  public interface INetworkView : IDisposable
  {
    /// <summary>
    /// Show Grid Lines on this NetworkView
    /// </summary>
    bool ShowGridLines { get; set; }

    /// <summary>
    /// Network has breakpoint.
    /// </summary>
    bool? HasBreakPoint { get; set; }

    /// <summary>
    /// Network has bookmark.
    /// </summary>
    bool HasBookmark { get; set; }

    /// <summary>
    /// True if the Network represents the step position while debugging.
    /// </summary>
    bool IsStepPosition { get; set; }

    /// <summary>
    /// True if the Network is selected.
    /// </summary>
    bool IsSelected { get; set; }

    /// <summary>
    /// Visual expanded state of the network command, function, function block box in this network view.
    /// </summary>
    bool IsExpanded { get; set; }

    /// <summary>
    /// True if the network is in binding branch mode, that means that user is in adding branach last cell.
    /// </summary>
    bool IsInBranchMode { get; }

    /// <summary>
    /// Logical Width of the network. NetworkWidth must be equal or greater than all the logical widths of all cell views in the network.
    /// </summary>
    int NetworkWidth { get; }
    
    /// <summary>
    /// Logical height of the network.
    /// </summary>
    int NetworkHeight { get; }

    /// <summary>
    /// The program element behind the network view.
    /// </summary>
    Network Network { get; }
    
    /// <summary>
    /// Start Rail Cell View.
    /// </summary>
    ICellView StartRail { get; }

    /// <summary>
    /// End Rail Cell View.
    /// </summary>
    ICellView EndRail { get; }

    /// <summary>
    /// Selected Cells.
    /// </summary>
    IEnumerable<ICellView> SelectedCells { get; }

    /// <summary>
    /// Set the selected position in the visual representation of he network view.
    /// </summary>
    /// <param name="position">Position of the selection.</param>
    /// <returns>Cell views that coresponds to position value..</returns>
    IEnumerable<ICellView> SetSelectedPosition(NavigationPosition position);

    /// <summary>
    /// Gets the selected position.
    /// </summary>
    /// <returns>Postion of the cursor.</returns>
    NavigationPosition GetSelectedCursor();

    /// <summary>
    /// Indicates that the next action is branch action.
    /// </summary>
    /// <param name="cellView">The cell view for the branch to start from.</param>
    void SetBindingBranchStartPoint(ICellView cellView);

    /// <summary>
    /// The destination cell view of the branch.
    /// </summary>
    /// <param name="cellView">The destination cell view.</param>
    /// <param name="outputIndex">The destination cell view output index.</param>
    /// <returns>Return true if succeed make the branch.</returns>
    bool SetBindingBranchEndPoint(ICellView cellView, int outputIndex);

    /// <summary>
    /// Stop the branch mode of the network.
    /// </summary>
    void EscapeBindingBranchMode();

    /// <summary>
    /// Will reload the network.
    /// </summary>
    void ReloadNetwork();

    /// <summary>
    /// Get access to the points tree (the row stratified tree, rows contains lists of cell views that orders by col).
    /// </summary>
    IReadOnlyDictionary<int, IReadOnlyDictionary<int, IEnumerable<ICellView>>> Cells { get; }

    /// <summary>
    /// Gets cell view at a specific logical position.
    /// </summary>
    /// <param name="logicalRow">The row of the required network view.</param>
    /// <param name="logicalCol">The column of the required network view.</param>
    /// <returns>Cell View at the requested position.</returns>
    ICellView GetCellView(int logicalRow, int logicalCol, bool isBranch);

    /// <summary>
    /// Converts visual position values to cell position values (skip lines, grid lines ets).
    /// </summary>
    /// <param name="visualRow">Visual row value.</param>
    /// <param name="visualColumn">Visual column value.</param>
    /// <returns>True if succeed. False if there can not be a logical value to this position (could be the grid empty grid lines).</returns>
    bool VisualToLogical(ref int visualRow, ref int visualColumn);

    /// <summary>
    /// Converts Logical position values to visual position values (add lines, grid lines ets).
    /// </summary>
    /// <param name="logicalRow">Logical row value.</param>
    /// <param name="logicalColumn">Logical column value.</param>
    /// <returns>True if succeed.</returns>
    bool LogicalToVisual(ref int logicalRow, ref int logicalColumn);

    /// <summary>
    /// Update Snapshot Cells so only necessary cell views will be created.
    /// </summary>
    void UpdateSnapshotCells();
  }
}
