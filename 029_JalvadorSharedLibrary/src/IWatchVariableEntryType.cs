/*
 * Names a variable's type, gives its .NET Type, and accepts a value type object.
 */
using System;

namespace Jalvador.SharedLibrary
{
  public interface IWatchVariableEntryType
  {
    string VariableType { get; }
    Type Type { get; }
    void SetValueType(object valueType);
  }
}
