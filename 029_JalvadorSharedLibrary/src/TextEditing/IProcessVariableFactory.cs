/*
 * Creates a process variable for a named variable at a given line, from array index providers and
 * a running process.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.TextEditing
{
  public interface IProcessVariableFactory
  {
    IProcessVariable CreateVariableFor(int lineIndex, string variable, IEnumerable<ArrayIndexProvider> arrayIndeces, IRunningProcess process);
  }
}
