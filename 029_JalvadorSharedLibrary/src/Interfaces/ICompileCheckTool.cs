/*
 * Collects entries keyed by their source object, so all of one source's entries can be removed
 * together.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface ICompileCheckTool
  {
    void Add(IEnumerable<ICompileCheckEntry> entries, object source);
    void RemoveAll(object source);
  }
}
