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
    All             = 0xFF,
    /// <summary>
    /// Names the editors use for the values above: the decimal view, the binary view that shows
    /// the bits, and the hex and ASCII views; AllValues is All.
    /// </summary>
    DecimalPresenter = Decimal,
    Integer         = Decimal,
    Dec             = Decimal,
    DecValue        = Decimal,
    Real            = Decimal,
    Bits            = Binary,
    Hex             = Hexadecimal,
    HexValue        = Hexadecimal,
    AsciiValue      = Ascii,
    BoolValue       = Binary,
    AllValues       = All,
    /// <summary>
    /// Editor popups: a typed or listed value (Input, Button, CustomValueList) is decimal; a
    /// combo box of formats or unsigned integers offers every integer format; initial values
    /// and custom values keep every format.
    /// </summary>
    Input           = Decimal,
    Button          = Decimal,
    CustomValueList = Decimal,
    ComboBox        = Numerical,
    UnsignedInts    = Numerical,
    Values          = Numerical,
    InitialValue    = All,
    IncludeCustomValues = All,
    /// <summary>
    /// Undefined adds no format.
    /// </summary>
    Undefined       = 0,
    /// <summary>
    /// The IEC presenters that execute on the IEC runtime's values (the global variables
    /// editor's mask); a bit of its own inside All (this build's own value).
    /// </summary>
    ExecuteIEC      = 0x20
  }
}
