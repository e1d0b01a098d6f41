/*
 * A tool that raises property changes, exposes a read-only state, and adds variables by name and
 * context.
 */
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
  public interface IWatchTool : ITool
    , INotifyPropertyChanged 
    , IReadOnly
  {
    void AddVariable(string compositeName, string contextName);
  }
}
