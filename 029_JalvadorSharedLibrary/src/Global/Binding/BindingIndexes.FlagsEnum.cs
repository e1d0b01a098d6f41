using System;

namespace Jalvador.SharedLibrary.Global.Binding
{
  [Flags]
  public enum BindingIndexes
  {
    /// <summary>
    /// Flags selecting which index parts of a binding apply.
    /// </summary>
    Single = 0x0001,     // Single scalar variable 
    StartIndex = 0x0002, // Contains index of starting value
    SizeCount = 0x0004 // Contains byte count of the value
  }
}
