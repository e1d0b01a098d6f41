/*
 * Declares a contract for an item that reports whether it is implemented and exposes a selected
 * profile along with its set of profiles.
 */
using System;
using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    interface IEtherCATDisplayProfileInfo : ITool, INotifyPropertyChanged, IReadOnly
    {
        Boolean IsImplemented { get; }
        Boolean HasMultipleProfiles { get; }
        Boolean HasMultipleProfilesForMode { get; }
        ProfileInfo ProfileInfo { get; set; }
        ProfileInfo[] ProfileInfos { get; set; }
    }
}
