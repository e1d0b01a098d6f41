namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// An indicator that is used to mark a navigation position withing the network grid.
  /// </summary>
  public class NavigationPosition
  {
    /// <summary>
    ///  The order of the network.
    /// </summary>
    public readonly int NetworkOrder;

    /// <summary>
    /// The row in the grid that the navigation position represents
    /// </summary>
    public readonly int Row;
  
    /// <summary>
    /// The Column in the grid that the navigation position represents
    /// </summary>
    public readonly int Column;
  
    /// <summary>
    /// Initialize the navigation position with an logical row and logical column.
    /// </summary>
    /// <param name="networkOrder">The order of the network.</param>
    /// <param name="row">The logical row.</param>
    /// <param name="column">The logical column.</param>
    public NavigationPosition(int networkOrder, int row, int column)
    {
      // All fields are readonly, so a position never changes after construction; create a new one
      // to move.
      NetworkOrder = networkOrder;
      Row = row;
      Column = column;
    }
  }
}
