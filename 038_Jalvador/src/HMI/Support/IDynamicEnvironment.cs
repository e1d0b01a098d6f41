/*
 * Declares what a runtime environment exposes: a TECP client, the main form and its active state,
 * pages, and error reporting.
 */
using System.Windows.Forms;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
    interface IDynamicEnvironment
    {
        TECPClient TECPClient { get; }
        Form MainForm { get; }
        bool IsMainFormActive { get; }
        PageManager PageManager { get; }
        bool LegacyTextBoxMode { get; }

        /// <summary>
        /// The flag is passed by reference, so the callee can set it and the caller sees the
        /// change.
        /// </summary>
        void NotifyBindingSourceToControl(PollRegistry currentRegistry, ref bool cancelFlag);
        DataProperty GetEnvironmentDataPoint(string name, int start, int length);
        void ErrorOccurred(TECPErrorCode z_errorCode, string z_ErrorStr);
    }
}
