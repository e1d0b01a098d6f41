/*
 * Contract for one axis as a live object: it raises property change notifications, takes part in
 * periodic updates and is disposable. It reports its type, slot, names, status words and DAC
 * limits, and an IIntelligentAxis motor can be attached to it and detached from it.
 */
using System;
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IAxis : INotifyPropertyChanged, IPeriodicUpdate, IDisposable
    {
        int Index { get; }
        int Type { get; set; }
        bool IsEncoderType { get; }
        string TypeName { get; }
        int Slot { get; set; }

        // Name editing
        string FriendlyName { get; set; }
        string DefaultFriendlyName { get; }

        // Status
        bool IsActive { get; }
        bool IsInError { get; }
        bool IsInWarning { get; }
        ulong AxisStatus { get; }
        /// <summary>
        /// DriveStatus is nullable, so null is a possible value that differs from a status of zero.
        /// </summary>
        uint? DriveStatus { get; }

        ulong RobotStatus { get; }

        string ErrorDescription { get; }

        // ToolTip
        string FriendlyNameWithIndex { get; }

        int DAC_MinValue { get; }           // DAC_MIN
        int DAC_MaxValue { get; }           // DAC_MAX

        IIntelligentAxis Motor { get; }

        void AssignMotor(IIntelligentAxis motor);
        void DetachMotor(IIntelligentAxis motor);
    }
}
