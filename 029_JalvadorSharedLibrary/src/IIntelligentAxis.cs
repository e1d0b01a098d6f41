/*
 * Describes a device that is an axis. It joins the full device contract with its drive, its axis
 * object, a remote error handler and a ResetFault operation.
 */
using System;
using System.ComponentModel;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    public interface IIntelligentAxis :
        IIntelligentDevice,
        IModuleControl, IDisposable, IBaseModule, INotifyPropertyChanged, IErrorLog, IHelp, IBaseDevice
    {
        IIntelligentDrive Drive { get; }
        IAxis Axis { get; }
        void ResetFault();
        IRemoteDriveErrorInfo ErrorHandler { get; }
        /// <summary>
        /// Nullable, so callers must handle the case where no control mode is present.
        /// </summary>
        int? CtrlMode { get; }
    }
}
