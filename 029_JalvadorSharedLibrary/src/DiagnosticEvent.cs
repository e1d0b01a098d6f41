/*
 * Pairs a Guid identifier with a text description, both assigned only in the constructor because
 * the setters are private.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class DiagnosticEvent
    {
        public Guid EventID { get; private set; }
        public string Description { get; private set; }

        public DiagnosticEvent(Guid eventID, string description)
        {
            EventID = eventID;
            Description = description;
        }
    }
}
