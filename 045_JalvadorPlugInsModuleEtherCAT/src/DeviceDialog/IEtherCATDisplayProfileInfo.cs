using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog {
    /// <summary>
    /// If device implements this interface it has the ability to display the profile information
    /// using icons that are customized for EtherCAT devices. 
    /// </summary>
    internal interface IEtherCATDisplayProfileInfo : ITool, INotifyPropertyChanged, IReadOnly {

        /// <summary>
        /// Indicates the status wether profile information is available.
        /// </summary>
        bool IsImplemented { get;  }

        /// <summary>
        /// Indicates the status whether there are multiple profiles that can be selected.
        /// </summary>
        bool HasMultipleProfiles { get; }

        /// <summary>
        /// Indicates whether there are mutliple profiles for the current mode.
        /// </summary>
        bool HasMultipleProfilesForMode { get; }

        /// <summary>
        /// Gets or sets the profile information.
        /// Settings this will cause the icons etc to change appropriately.
        /// </summary>
        ProfileInfo ProfileInfo { get; set; }

        /// <summary>
        /// Gets or sets the set of profile infos that apply to this device.
        /// </summary>
        ProfileInfo[] ProfileInfos { get; set; }
            
    }
}
