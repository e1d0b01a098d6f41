using System;
using System.Windows;
using Jalvador.LadderEditorCore.Models;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// A class to contain type edit args. Used on the textual box (or other view) when changing cell instruction type.
  /// </summary>
  public class CellEditEventArgs : EventArgs
  {
    /// <summary>
    /// The network order inside the program. (id for selection and other operations). 
    /// </summary>
    public int NetworkOrder { get; private set; }

    /// <summary>
    /// The row of the cell.
    /// </summary>
    public int Row { get; private set; }

    /// <summary>
    /// The column of the cell.
    /// </summary>
    public int Column { get; private set; }

    /// <summary>
    /// The cell model it self.
    /// </summary>
    public Cell Data { get; private set; }

    /// <summary>
    /// Location of the cell.
    /// </summary>
    public Point Location { get; private set; }

    /// <summary>
    /// Initialize the arguments.
    /// </summary>
    /// <param name="position">Position of the edited instruction.</param>
    /// <param name="data">The cell model data.</param>
    /// <param name="location">Location of the cell.</param>
    public CellEditEventArgs(NavigationPosition position, Cell data, Point location)
    {
      // The position is copied field by field, so position must not be null and later changes to
      // it cannot occur.
      NetworkOrder = position.NetworkOrder;
      Row = position.Row;
      Column = position.Column;
      Data = data;
      Location = location;
    }
  }
}
