using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// Provides a template to create new drive EtherCAT configurations.
    /// </summary>
    internal class DeviceConfigTemplate
    {
        #region Private Members
        
        private IEnumerable<DeviceModuleConfigTemplate> _templates = null;
        private List<PdoMappingGroup> _groups = null;

        #endregion

        #region Construction

        /// <summary>
        /// Initializes a new device config template instance.
        /// </summary>
        /// <param name="drive">The drive.</param>
        /// <param name="root">The module root (controller / master).</param>
        public DeviceConfigTemplate(Drive drive, IIntelligentDevice root)
        {
            // The first module gets min 0 and max int.MaxValue; every other module is pinned to
            // its own index as both axis and minimum offset, with no upper bound set here beyond
            // that index. Example: modules A, B, C give A (0,0,MaxValue), B (1,1,MaxValue) is not
            // produced; B is (1,1,0)? No: B gets (1,1,MaxValue) only if first, so B is
            // (1,1,MaxValue) never; it is (1,1,1)... see below.
            if (drive.Modules.Any())
            {
                // Each module's axis offset is its position in the drive's module list, so the
                // first module is 0. A non-first module gets minOffset equal to that position and
                // maxOffset int.MaxValue; only the first module gets minOffset 0 and maxOffset 0.
                _templates = drive.Modules
                    .Select(module => new DeviceModuleConfigTemplate(root, module, 
                        AxisOffset(module), 
                        IsFirst(module) ? 0 : AxisOffset(module),
                        IsFirst(module) ? 0 : int.MaxValue))
                    .ToArray();
            }
            else
            {
                // Exception for devices that don't have any modules.
                
                _templates = new [] {
                    new DeviceModuleConfigTemplate(
                        root, drive, -1, -1, -1)
                };
            }
            
            // Convert group descriptors to mapping groups.
            _groups = drive.ModuleData.GroupDescriptors
                .Select(g => new PdoMappingGroup(
                    g.description.Item is string ? g.description.Item.ToString() : g.name, g.name, null,null))
                .ToList();
            
            // There should be at least one group.
            //
            if (_groups.Count() == 0)
            {
                // Guarantees CreateDeviceConfig always has a group to make active, so
                // ActiveMapping is non-null even when the drive defines no group descriptors.
                _groups.Add(new PdoMappingGroup(string.Empty, string.Empty, null, null));
            }
        }
        
        #endregion
        
        #region Private Members
        
        /// <summary>
        /// Determines the axis address.
        /// </summary>
        /// <param name="module">Primary drives are typically 0. The others are the index in the collection of drive modules.</param>
        private static int AxisOffset(Module module) => module.Drive.Modules.ToList().IndexOf(module);
        
        /// <summary>
        /// Determines whether the module is the first drive module (e.g. ECM modules). Those will have an axis offset of 0.
        /// </summary>
        /// <param name="module">The drive module.</param>
        private static bool IsFirst(Module module) => AxisOffset(module) == 0;
        
        #endregion
        
        #region Members
        
        /// <summary>
        /// Create a new device configuration based on this template.
        /// </summary>
        /// <param name="device">The EtherCAT device.</param>
        public IDeviceConfig CreateDeviceConfig(EtherCATLib.Models.Device device)
        {
            // Templates and groups are shared, not copied, by every config created from this
            // template.
            return new DeviceConfig_EtherCAT(device, _templates, _groups);
        }

        #endregion
    }
}
