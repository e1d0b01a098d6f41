/*
 * Enumerates referred globals of a GlobalDataManager through a Variable-to-bool callback.
 */
using System;
using Jalvador.SharedLibrary.Global;

namespace Jalvador.SharedLibrary
{
    public interface IGlobalsInfoService
    {
        void EnumerateReferredGlobals(GlobalDataManager allGlobals, Func<Variable, bool> variableReferred);
    }
}
