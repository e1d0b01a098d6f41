/*
 * Searches using the given text parameters, putting hits into a list the caller supplies, and
 * replaces matches when CanReplace allows it; the communications context defaults to null.
 */
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary.Interfaces
{
  public interface IFindReplaceProvider
  {
    void FindAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext = null);
    bool CanReplace { get; }
    void ReplaceAll(IFindReplaceTextParams search, List<IFindReplaceResult> matches, ICommunicationsContext operationContext = null);
  }
}
