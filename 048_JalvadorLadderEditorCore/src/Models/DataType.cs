namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// Enum that represents data element types.
  /// </summary>
  public enum DataType
  {
    /// <summary>
    /// Data in element.
    /// </summary>
    INP = 0,

    /// <summary>
    /// Inverted data in element.
    /// </summary>
    NIN = 1,

    /// <summary>
    /// Data out element.
    /// </summary>
    OUT = 2,

    /// <summary>
    /// Data element whose kind is not set yet.
    /// </summary>
    Uninitialized = 3,
  }
}
