/*
 * A runtime process variable identified by its path. It has a .NET type and a type name, a string
 * runtime value with presence and validity flags, and a change event. Its source string is read
 * through a communications context.
 */
using System;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public interface IProcessVariable : IRuntimeObject, IUpdatableRuntimeValue, IRefCountedObject, IDisposable
    {
        string VariablePath { get; }
        Type Type { get; }
        string VariableType { get; }
        string RuntimeValue { get; }
        bool HasRuntimeValue { get; }
        bool IsRuntimeValueValid { get; }
        string SourceString(ICommunicationsContext context);
        event EventHandler RuntimeValueChanged;
    }
}
