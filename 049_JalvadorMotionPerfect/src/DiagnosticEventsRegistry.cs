/*
 * Keeps one shared list of diagnostic events, reached through the Singleton base, in which each
 * event ID may appear at most once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class DiagnosticEventsRegistry : Singleton<DiagnosticEventsRegistry>
    {



        public IEnumerable<DiagnosticEvent> Events
        {
            get { return _events; }
        }



        public void RegisterEvent(DiagnosticEvent diagnosticEvent)
        {
            if (diagnosticEvent == null)
            {
                throw new ArgumentNullException("diagnosticEvent");
            }
            // The ID check scans the whole list, so registering n events costs on the order of n²
            // comparisons. A duplicate throws and leaves the list unchanged.
            if (_events.Any(c => c.EventID == diagnosticEvent.EventID))
            {
                throw new ArgumentException(StringTable.StrEventWithSuchIDAlreadyRegistered, "diagnosticEvent");
            }
            _events.Add(diagnosticEvent);
        }



        private List<DiagnosticEvent> _events = new List<DiagnosticEvent>();
    }
}
