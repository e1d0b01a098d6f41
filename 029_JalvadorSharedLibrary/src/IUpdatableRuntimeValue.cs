/*
 * Declares a value refreshed through a communications context for a named variable instance,
 * optionally forced.
 */
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IUpdatableRuntimeValue
    {
        bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName);
    }
}
