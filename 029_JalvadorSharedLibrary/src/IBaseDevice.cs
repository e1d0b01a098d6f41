/*
 * Contract for a device module that adds restart and visual identification. Each action has a
 * Support flag that callers can check before invoking it.
 */
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IBaseDevice : IBaseModule, INotifyPropertyChanged, IErrorLog, IHelp
    {
        bool SupportRestart { get; }
        bool NeedRestart { get; }
        bool SupportVisualIdentification { get; }
        bool IsVisualIdentificationOn { get; }      // MC206X only for now
        bool MotorEnabled { get; }

        /// <summary>
        /// Restart takes a communications context for the operation along with the reinitialize
        /// choice.
        /// </summary>
        void Restart(bool reinitialize, ICommunicationsContext oc);
        void IdentifyVisually();            // MC206X only for now

    }
}
