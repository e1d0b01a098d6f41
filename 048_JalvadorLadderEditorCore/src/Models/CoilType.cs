namespace Jalvador.LadderEditorCore.Models
{
  /// <summary>
  /// Enum that represents coil types.
  /// </summary>
  public enum CoilType
  {
    /// <summary>
    /// The numeric values are fixed, so existing stored values keep their meaning; do not renumber.
    /// </summary>
    OTE = 0,
    OTO = 1,
    OTR = 2,
    OTS = 3,
    OTP = 4,
    OTN = 5,
  }
}
