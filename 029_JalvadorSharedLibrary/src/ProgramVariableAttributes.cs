using System;

namespace Jalvador.SharedLibrary
{
  /// <summary>
  /// Combinable attributes of a program variable.
  /// </summary>
  [Flags]
  public enum ProgramVariableAttributes
  {
    None				      = 0x00000000,
    Static            = 0x00000001,     // A 'variable' defined inside of a sub-program as 'static'
    FunctionArgument  = 0x00000002,
    ProgramConst      = 0x00000004
  }
}
