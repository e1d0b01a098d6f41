using System;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Result presentation bit mask settings
  /// </summary>
  public enum ValuePresenterMask
  {
    /// <summary>
    /// Each format has its own bit, so several presentations can be combined.
    /// </summary>
    Decimal         = 0x01,
    Hexadecimal     = 0x02,
    Binary          = 0x04,
    Octal           = 0x08,
    Ascii           = 0x10,     
    /// <summary>
    /// Numerical equals 0x0F, which is every format except Ascii.
    /// </summary>
    Numerical       = Decimal | Hexadecimal | Binary | Octal,
    /// <summary>
    /// All sets 0xFF, which also covers bits not yet assigned.
    /// </summary>
    All             = 0xFF
  }
}
