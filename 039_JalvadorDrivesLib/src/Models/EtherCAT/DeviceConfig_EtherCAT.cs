using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Represents a drive configuration for the EtherCAT connection interface.
    /// </summary>
    internal class DeviceConfig_EtherCAT : NotifyPropertyChangedBase, IDeviceConfig
    {
        #region Private Members

        private IEnumerable<IDeviceModuleConfig> _modules = null;
        private IPdoMappingGroup _activeMappingGroup = null;
        private int _vrInputMapping = 100;
        private int _vrOutputMapping = 200;
        
        #endregion

        #region Construction
        
        /// <summary>
        /// Initializes new device config instance.
        /// </summary>
        public DeviceConfig_EtherCAT(EtherCATLib.Models.Device device, IEnumerable<DeviceModuleConfigTemplate> templates, IEnumerable<PdoMappingGroup> groups)
        {
            // The module index passed to each template is its position in the template sequence,
            // starting at 0; it drives the slot PDO offset of relatively addressed modules.
            var modules = new List<IDeviceModuleConfig>();
            
            int index = 0;
            foreach (var template in templates)
            {
                modules.Add(template.CreateModuleConfig(device, index));
                index += 1;
            }

            _modules = modules;
            Mappings = groups;
            // Selecting the first group here also writes its display name into every module's
            // MappingGroup; an empty group list leaves them all set to an empty string only if a
            // group was set before, otherwise they keep their defaults.
            ActiveMapping = groups.FirstOrDefault();
        }
        
        #endregion
        
        #region IDeviceConfig Implementation
        
        /// <summary>
        /// Virtual (VR INPUT) mapping offset.
        /// </summary>
        public int VrInputMapping { get => _vrInputMapping; set {
            if (_vrInputMapping != value) {
                _vrInputMapping = value;
                NotifyPropertyChanged();
            }
        }}
        
        /// <summary>
        /// Virtual (VR OUTPUT) mapping offset.
        /// </summary>
        public int VrOutputMapping { get => _vrOutputMapping; set {
            if (_vrOutputMapping != value) {
                _vrOutputMapping = value;
                NotifyPropertyChanged();
            }
        }}

        /// <summary>
        /// Gets the collection available modules that can be used during EtherCAT communications.
        /// </summary>
        public IEnumerable<IDeviceModuleConfig> Modules => _modules;

        /// <summary>
        /// Gets and sets the active PDO mapping group.
        /// </summary>
        public IPdoMappingGroup ActiveMapping { get => _activeMappingGroup; set {
            // Reassigning the same group instance is a no-op, so module names are not rewritten
            // and no change notification fires.
            if (!ReferenceEquals(_activeMappingGroup, value))
            {
                _activeMappingGroup = value;
                
                // Update the mapping group names of each module to the new value.
                
                foreach (var module in Modules.OfType<DeviceModuleConfig_EtherCAT>())
                {
                    // Only EtherCAT module configs take the name; any other module type in Modules
                    // is left untouched.
                    module.MappingGroup = _activeMappingGroup != null ? _activeMappingGroup.DisplayName : string.Empty;
                }
                
                NotifyPropertyChanged();
            }
        } }
        
        /// <summary>
        /// Gets the collection of available PDO mapping groups.
        /// </summary>
        public IEnumerable<IPdoMappingGroup> Mappings { get; }
        
        #endregion
    }
}
