/*
 * Logs diagnostic messages under an event Guid, as text or a generator.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public interface IDiagnosticEventsLogger
    {
        void AsyncAddEvent(Guid eventID, string message);

        void AsyncAddEvent(Guid eventID, Func<string> messageGenerator);
    }
}
