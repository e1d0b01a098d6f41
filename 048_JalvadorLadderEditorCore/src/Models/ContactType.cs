namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// Enum that represents contact types.
  /// </summary>
  public enum ContactType
  {
    /// <summary>
    /// The numeric values are fixed, so existing stored values keep their meaning; do not renumber.
    /// </summary>
    XIC = 0,
    XIO = 1,
    XIP = 2,
    XOP = 3,
    XIF = 4,
    XOF = 5,
  }
}
