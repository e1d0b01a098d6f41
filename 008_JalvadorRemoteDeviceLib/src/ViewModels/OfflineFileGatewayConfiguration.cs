/*
 * Holds the file name for an offline-file gateway; the configuration string is the file name
 * itself, so FromString and ToString simply set and return FileName. Load copies the gateway's
 * stored Configuration in, and Apply closes the gateway and opens it again with the current name.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.RemoteDeviceLib.Models.OfflineFile;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.ViewModels
{
    public class OfflineFileGatewayConfiguration :
        NotifyPropertyChangedBase, IGatewayConfiguration
    {
        private string _fileName = string.Empty;
        public string FileName
        {
            get => _fileName;
            set
            {
                if (_fileName != value)
                {
                    _fileName = value;
                    NotifyPropertyChanged(nameof(FileName));
                    NotifyPropertyChanged(nameof(HasConfiguration));
                }
            }
        }
        /// <summary>
        /// A null or empty name means there is nothing to open.
        /// </summary>
        public bool HasConfiguration => !string.IsNullOrEmpty(FileName);

        private bool _newConfigurationSelected = true;
        /// <summary>
        /// True - user selected to create a new network configuration, False - user
        /// selected an existing configuration
        /// </summary>
        public bool NewConfigurationSelected
        {
            get => _newConfigurationSelected;
            set
            {
                if (_newConfigurationSelected != value)
                {
                    _newConfigurationSelected = value;
                    NotifyPropertyChanged(nameof(NewConfigurationSelected));
                }
            }
        }

        public void Load(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is OfflineFileRemoteDeviceGateway g))
            {
                throw new ArgumentException("Expected file.");
            }
            FromString(g.Configuration);
        }
        /// <summary>
        /// Rejects other gateway types with ArgumentException; otherwise the gateway is closed and
        /// reopened, even when the name is unchanged.
        /// </summary>
        public void Apply(IRemoteDeviceGateway gateway, ICommunicationsContext context)
        {
            if (!(gateway is OfflineFileRemoteDeviceGateway g))
            {
                throw new ArgumentException("Expected file.");
            }
            // save filename for later
            string filename = FileName;

            // Close the current configuration
            g.Close(context);

            // Re-open the file
            g.Open(filename, true, context);
        }
        /// <summary>
        /// The equality check avoids change notifications when the name already matches; a null
        /// config sets FileName to null, which HasConfiguration treats as no configuration.
        /// </summary>
        public void FromString(string config)
        {
            if (FileName != config)
            {
                FileName = config;
            }
        }
        public override string ToString()
        {
            return FileName;
        }
    }
}
