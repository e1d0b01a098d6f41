/*
 * Registers the comms transmit/receive diagnostic event, under a fixed GUID and a localised
 * description, with the shared diagnostic events registry singleton.
 */
using System;
using System.Windows;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    internal static class NativeDiagnosticsEvents
    {
        /// <summary>
        /// Public, so callers can refer to the same event identity that RegisterAll registers.
        /// </summary>
        public static readonly Guid IDDiagCommsTransmitReceive = new Guid("{FFECFCBA-53B9-4E8C-A1E1-640178915551}");

        public static void RegisterAll()
        {            
            Singleton<DiagnosticEventsRegistry>.Instance.RegisterEvent(new DiagnosticEvent(IDDiagCommsTransmitReceive, StringTable.StrDiagCommsTransmitReceive));
        }
    }
}
