/*
 * Answers, for each ProcessEntry, whether call stack data exists, and yields that call stack as
 * ILocationPresentation items.
 */
using System.Collections.Generic;
using static Jalvador.CommunicationsLibrary.PROCESS;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary
{
    public interface ICallStackInfo
    {
        bool HasCallStackInfo(ProcessEntry processEntry);
        IEnumerable<ILocationPresentation> CallStack(ProcessEntry processEntry);
    }
}
