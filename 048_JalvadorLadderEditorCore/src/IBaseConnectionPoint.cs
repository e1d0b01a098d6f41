using System.Windows;
using System.Windows.Media;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore
{
  /// <summary>
  /// Interface of a connection point between two cell views.
  /// </summary>
  public interface IBaseConnectionPoint
  {
    /// <summary>
    /// Index of the connection point.
    /// </summary>
    int Index { get; }

    /// <summary>
    /// Visual row of the connection point.
    /// </summary>
    int VisualRow { get; }

    /// <summary>
    /// Visual column of the connection point.
    /// </summary>
    int VisualColumn { get; }

    /// <summary>
    /// Row of the connection point.
    /// </summary>
    int Row { get; }

    /// <summary>
    /// The cell view the connection point leads to.
    /// </summary>
    ICellView DestinationView { get; }

    /// <summary>
    /// The cell view the connection point comes from.
    /// </summary>
    ICellView SourceView { get; }

    /// <summary>
    /// Sets the source cell view.
    /// </summary>
    /// <param name="sourceView">The source cell view.</param>
    void SetSourceView( ICellView sourceView );

    /// <summary>
    /// Sets the destination cell view.
    /// </summary>
    /// <param name="sourceView">The destination cell view.</param>
    void SetDestinationView( ICellView sourceView );

    /// <summary>
    /// Gets the visual row.
    /// </summary>
    /// <returns>The visual row.</returns>
    int GetVisualRow();

    /// <summary>
    /// Gets the logical row.
    /// </summary>
    /// <returns>The logical row.</returns>
    int GetLogicalRow();

    /// <summary>
    /// Gets the next visual column.
    /// </summary>
    /// <returns>The next visual column.</returns>
    int GetNextVisualColumn();

    /// <summary>
    /// Gets the next logical column.
    /// </summary>
    /// <returns>The next logical column.</returns>
    int GetNextLogicalColumn();

    /// <summary>
    /// Gets the previous visual column.
    /// </summary>
    /// <returns>The previous visual column.</returns>
    int GetPreviousVisualColumn();

    /// <summary>
    /// Calculates the height for a cell view.
    /// </summary>
    /// <param name="cellView">The cell view.</param>
    /// <returns>The calculated height.</returns>
    int CalculateHeight( ICellView cellView );

    /// <summary>
    /// Draws the connection point.
    /// </summary>
    /// <param name="dc">The drawing context.</param>
    /// <param name="imageSize">The size of the image.</param>
    /// <param name="x">The x coordinate.</param>
    /// <param name="y">The y coordinate.</param>
    void ReDrawCore( DrawingContext dc, Size imageSize, double x, double y );
  }
}
