using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Jalvador.LadderEditorCore.Interfaces
{
  /// <summary>
  /// Mask of element types for adding.
  /// </summary>
  [Flags]
  public enum AddElementMask
  {
    /// <summary>
    /// Line element. 
    /// </summary>
    Line = 0x1,

    /// <summary>
    /// Contact element.
    /// </summary>
    Contact = 0x2,

    /// <summary>
    /// Contact element Parallel Below
    /// </summary>
    ContactParallelBelow = 0x4,
    /// <summary>
    /// Coil element.
    /// </summary>
    Coil = 0x8,

    /// <summary>
    /// Data in element.
    /// </summary>
    DataIn = 0x10,

    /// <summary>
    /// Inverted Data in element.
    /// </summary>
    InvertedDataIn = 0x20,

    /// <summary>
    /// Jump element.
    /// </summary>
    Jump = 0x40,

    /// <summary>
    /// Return Element.
    /// </summary>
    Return = 0x80,

    /// <summary>
    /// Data out element.
    /// </summary>
    DataOut = 0x100,

    /// <summary>
    /// Block Box element.
    /// </summary>
    Block = 0x200,

    /// <summary>
    /// Execute ST block Box element.
    /// </summary>
    ExecuteBlock = 0x400,

    /// <summary>
    /// Branch element. This is symbolic element, used for adding special element.
    /// </summary>
    Branch = 0x800,

    /// <summary>
    /// Network element. This is symbolic element, used for adding special element.
    /// </summary>
    Network = 0x1000,

    /// <summary>
    /// Network element, added below other network, This is symbolic element, used for adding special element.
    /// </summary>
    NetworkBelow = 0x2000,

    /// <summary>
    /// Row element. This is symbolic element, used for adding special element.
    /// </summary>
    Row = 0x4000,

    /// <summary>
    /// Remove after a specific point.
    /// </summary>
    RemoveAfter = 0x10000,

    /// <summary>
    /// Box Parallel Below
    /// </summary>
    BlockParallelBelow = 0x20000,

    /// <summary>
    /// Row element. This is symbolic element, used for adding special element.
    /// </summary>
    RowBelow = 0x8000,
    /// <summary>
    /// Each mask value is a single bit, and the order of declaration does not follow the bit order:
    /// RowBelow (0x8000) is declared after higher bits. New members need a free bit, not the next
    /// number in the list. Program.CreateCell matches exact values only, so a value with several
    /// bits set creates no cell.
    /// </summary>
    StartBranch = 0x40000,
    /// <summary>
    /// This is the highest bit in use. Any combination still fits in an int.
    /// </summary>
    PasteFromClipboard = 0x80000,

    /// <summary>
    /// The IEC ladder editor's names for the elements above (its toolbar icons): an ST block,
    /// a contact or block in parallel below, the vertical line of a branch, data in and out,
    /// a network or row before (at) or after (below) the cell, delete and paste.
    /// </summary>
    STBlock = ExecuteBlock,
    ParallelContact = ContactParallelBelow,
    ParallelBlock = BlockParallelBelow,
    VerticalLine = Branch,
    InputData = DataIn,
    OutputData = DataOut,
    NetworkBefore = Network,
    NetworkAfter = NetworkBelow,
    RowBefore = Row,
    RowAfter = RowBelow,
    Delete = RemoveAfter,
    Paste = PasteFromClipboard
  }

  /// <summary>
  /// Enum of Block IO type.
  /// </summary>
  public enum BlockIOKind
  {
    /// <summary>
    /// Input kind.
    /// </summary>
    Input,

    /// <summary>
    /// Output kind.
    /// </summary>
    Output,

    /// <summary>
    /// Input Output kind.
    /// </summary>
    IO
  }

  /// <summary>
  /// Cell view interface
  /// </summary>
	public interface ICellView : IDisposable
	{
    /// <summary>
    /// Visual representation of the column of the cell view.
    /// </summary>
    int VisualColumn { get; }

    /// <summary>
    /// Visual representation of the row of the cell view.
    /// </summary>
    int VisualRow { get; }

    /// <summary>
    /// Logical column of the cell view.
    /// </summary>
    int LogicalColumn { get; }

    /// <summary>
    /// Logical row of the cell view.
    /// </summary>
    int LogicalRow { get; }

    /// <summary>
    /// Visual width of the cell view.
    /// </summary>
    int VisualWidth { get; }

    /// <summary>
    /// Visual height of the cell view.
    /// </summary>
    int VisualHeight { get; }

    /// <summary>
    /// Logical height of the cell view.
    /// </summary>
    int LogicalHeight { get; }

    /// <summary>
    /// True if this cell view is visited.
    /// </summary>
    bool IsVisited { get; }

    /// <summary>
    /// True if this is cell view and has vertical position.
    /// </summary>
    bool IsVerticalElement { get; }

    /// <summary>
    /// True if this is vertical line view.
    /// </summary>
    bool IsVerticalLine { get; }

    /// <summary>
    /// Mask value of the cell view. See also <see cref="AddElementMask"/>
    /// </summary>
    AddElementMask ElementMaskValue { get; }

    /// <summary>
    /// True if the cell view is disposed.
    /// </summary>
    bool IsDisposed { get; }

    /// <summary>
    /// Output all output connection points.
    /// </summary>
    IEnumerable<IBaseConnectionPoint> OutputConnectionPoints { get; }

    /// <summary>
    /// Output input connection points.
    /// </summary>
    IEnumerable<IBaseConnectionPoint> InputConnectionPoints { get; }

    /// <summary>
    /// Get connection point by index.
    /// </summary>
    /// <param name="index">The index of the connection point.</param>
    /// <param name="input">True for getting only input connection points.</param>
    /// <returns>The connection point that matches the required index. null if there no such connection point.</returns>
    IBaseConnectionPoint GetConnectionPointByIndex( int index, bool input );

    /// <summary>
    /// Check if certain cell could be add output connection point on the input connection points of this cell view.
    /// </summary>
    /// <param name="cellView">The source cell view for connection point.</param>
    /// <param name="index"> The input index for binding.</param>
    /// <returns>True if the source cell view could be added as cell view output in this cell view input.</returns>
    bool CouldAddToLeftSide( ICellView cellView, int index );

    /// <summary>
    /// Check if certain cell could be add input connection point on the output connection points of this cell view.
    /// </summary>
    /// <param name="cellView">The source cell view for connection point.</param>
    /// <param name="index"> The output index for binding.</param>
    /// <returns>True if the source cell view could be added as cell view input in this cell view output.</returns>
    bool CouldAddToRightSide( ICellView cellView, int index );

    /// <summary>
    /// The network view of this cell view.
    /// </summary>
    INetworkView NetworkView { get; }

    /// <summary>
    /// The program element that this cell view as visual representation for.
    /// </summary>
    IProgramElement ProgramElement { get; }

    /// <summary>
    /// Redraw the cell view visual.
    /// </summary>
    void RedrawVisual();

    /// <summary>
    /// Get the visual coordinates of this cell view.
    /// </summary>
    /// <param name="other">The visual object that is the parent of this cell view.</param>
    /// <returns>The location of the cell view in parent visual control.</returns>
    Point VisualCoordinates(Visual other);

    /// <summary>
    /// The name of the program element.
    /// </summary>
    string Name { get; }
  }
}
