using System;
using System.Collections.Generic;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Ladder editor program view interface.
  /// Holds the graphical representation of the program.
  /// </summary>
  public interface IProgramView : IDisposable
  {
    #region Properties

    /// <summary>
    /// True if the program is editable.
    /// </summary>
    bool IsEditable { get; set; }

    /// <summary>
    /// True if the program is in debug state.
    /// </summary>
    bool IsDebugging { get; set; }

    /// <summary>
    /// True if value should be shown in the text.
    /// </summary>
    bool ShowValueInText { get; set; }

    /// <summary>
    /// True if the network should show grid lines.
    /// </summary>
    bool ShowGridLines { get; set; }

    /// <summary>
    /// True if only show the first row of a comment.
    /// </summary>
    bool ShowOnlyFirstRowOfComment { get; set; }

    /// <summary>
    /// The program as it represent in the backend.
    /// </summary>
    Program Program { get; }

    /// <summary>
    /// The selected position in the program. This is the user last action, that maybe sparser then the selection for now but it needs compatibility
    /// for future use.
    /// </summary>
    NavigationPosition SelectedPosition { get; set; }

    /// <summary>
    /// All the cell views in the view program.
    /// </summary>
    IEnumerable<INetworkView> NetworkViews { get; }
    #region Selection

    /// <summary>
    /// All the selected network views in the view.
    /// </summary>
    IEnumerable<INetworkView> SelectedNetworks { get; }

    /// <summary>
    /// Selects specific network views by position
    /// </summary>
    /// <param name="position">The position that needs to be selected for.</param>
    /// <returns>The <see cref="INetworkView"/> that matches the position.</returns>
    IEnumerable<INetworkView> SelectNetworkByPosition( NavigationPosition position );

    /// <summary>
    /// Unselect all the selected network views.
    /// </summary>
    void UnselectAllNetworks();
    #endregion
    #endregion #Properties

    #region Network actions

    /// <summary>
    /// Add a network to the graphical representation and to the program backend it self.
    /// </summary>
    /// <param name="order">The order of the network (position) to many of big position automatically reads the oredr as last number.</param>
    /// <param name="insertBelow">True for adding network below.</param>
    /// <returns>The new <see cref="NetworkView"/> that was created.</returns>
    INetworkView AddNetwork(int order, bool insertBelow );

    /// <summary>
    /// Add a network to the graphical representation and to the program backend it self.
    /// </summary>
    /// <param name="order">The order of the network (position).</param>
    /// <param name="text">The textual representation of the network.</param>
    /// <param name="host">The host for the new network.</param>
    /// <param name="insertBelow">True for adding network below.</param>
    /// <returns>The new <see cref="NetworkView"/> that was created.</returns>
    INetworkView AddNetwork(int order, string text, ILadderEditorHost host, bool insertBelow);

    /// <summary>
    /// Update the network in the view and in the backend by code text of the network.
    /// </summary>
    /// <param name="oder">The network id.</param>
    /// <param name="text">The new textual representation of the network view.</param>
    /// <param name="host">The host of the ladder editor.</param>
    void UpdateNetwork( int oder, string text, ILadderEditorHost host );

    /// <summary>
    /// Removes selected networks from graphic represetation and for the user program it self.
    /// </summary>
    /// <returns> List of all the <see cref="Network"/> that were given remove.</returns>
    IEnumerable<Network> RemoveSelectedNetworks();

    /// <summary>
    /// Removes a network from graphic represetation and for the user program it self.
    /// </summary>
    /// <param name="position">The network position that needs to remove.</param>
    /// <returns> List of all the <see cref="Network"/> that were given remove.</returns>
    Network RemoveNetwork( int position );

    #endregion

    #region Cell actions
    
    /// <summary>
    /// Creates a cell view by a program element.
    /// </summary>
    /// <param name="programElement">The model of the element.</param>
    /// <param name="networkView">The network view  where the element needs to be inside.</param>
    /// <returns>The new <see cref="CellView"/> that was created.</returns>
    ICellView CreateCellView( ProgramElement programElement, INetworkView networkView );

    /// <summary>
    /// Moves the selection to the position and returns the cell views found there.
    /// </summary>
    IEnumerable<ICellView> SetSelectedPosition( NavigationPosition position );

    /// <summary>
    /// Clears the cell selection in all networks.
    /// </summary>
    void UnselectAllCells();

    /// <summary>
    /// Creates one element of the given type at the connection point.
    /// </summary>
    ICellView InsertCell( IBaseConnectionPoint connectionPoint, AddElementMask type );

    /// <summary>
    /// isParallelBelow places the dropped cells on a parallel branch below instead of in series.
    /// </summary>
    IEnumerable<ICellView> DropCells( IBaseConnectionPoint connectionPoint, IEnumerable<ICellView> cellView, bool isParallelBelow );

    /// <summary>
    /// Removes all selected cells from graphic represetation and for the user program it self.
    /// </summary>
    /// <returns> List of all the <see cref="CellView"/> that were given remove.</returns>
    IEnumerable<ICellView> RemoveSelectedCells();

    /// <summary>
    /// Deletes all cells from a given network
    /// </summary>
    /// <param name="connectionPointIndex"> Index of the connection point</param>
    /// <param name="originNode">Node containing the connection point from where we should start deleting from</param>
    void RemoveAllFrom(int connectionPointIndex, ICellView originNode);

    /// <summary>
    /// Deletes cells
    /// </summary>
    /// <param name="cells">List of cells</param>
    IEnumerable<ICellView> RemoveCells(IEnumerable<ICellView> cells );
    #endregion
  }
}
