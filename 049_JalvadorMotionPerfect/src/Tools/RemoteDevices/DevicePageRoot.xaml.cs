/*
 * Builds the property page for one remote device. It collects showable properties from the device
 * and, when a gateway is given, from the gateway, then groups them by GroupName into
 * DevicePropertyGroup objects exposed through Groups. Each collected property gets AddRef as it is
 * grouped. Dispose disposes every group and drops the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.MotionPerfect.Tools.RemoteDevices
{
    /// <summary>
    /// Interaction logic for DevicePageRoot.xaml
    /// </summary>
    public partial class DevicePageRoot : UserControl, IDisposable
    {
        private List<DevicePropertyGroup> _groups;

        /// <summary>
        /// Skips properties whose Showable is false. Properties with the same GroupName share one
        /// list. Nothing is deduplicated, so a property seen twice is listed twice and gets AddRef
        /// twice.
        /// </summary>
        private void AddProperties(IEnumerable<IIntelligentDeviceProperty> properties, Dictionary<string, List<IIntelligentDeviceProperty>> groups)
        {
            if (properties != null)
            {
                foreach (IIntelligentDeviceProperty property in properties)
                {
                    if (property.Showable)
                    {
                        if (!groups.ContainsKey(property.GroupName))
                        {
                            groups[property.GroupName] = new List<IIntelligentDeviceProperty>();
                        }
                        groups[property.GroupName].Add(property);
                        property.AddRef();
                    }
                }
            }
        }

        public DevicePageRoot(IRemoteDeviceModule device, IRemoteDeviceGateway gateway)
        {
            // Device properties are added before gateway properties, so within a shared group the
            // device's come first. Group order follows the dictionary's key enumeration.
            Dictionary<string, List<IIntelligentDeviceProperty>> groups = new Dictionary<string, List<IIntelligentDeviceProperty>>();

            IEnumerable<IIntelligentDeviceProperty> props = device.Properties;
            if (props != null)
            {
                AddProperties(props, groups);
            }

            if (gateway != null)
            {
                props = gateway.GetDeviceProperties(device);
                if (props != null)
                {
                    AddProperties(props, groups);
                }
            }

            List<DevicePropertyGroup> deviceGroups = new List<DevicePropertyGroup>();

            foreach(string groupName in groups.Keys)
            {
                deviceGroups.Add(new DevicePropertyGroup(groupName, groups[groupName]));
            }
            _groups = deviceGroups;
            // DataContext is set before InitializeComponent, so bindings in the markup resolve
            // against this instance.
            DataContext = this;
            InitializeComponent();
        }

        public void Dispose()
        {
            // _groups is null after the first call, so further calls do nothing.
            if (_groups != null)
            {
                foreach (DevicePropertyGroup group in _groups)
                {
                    group.Dispose();
                }

                _groups.Clear();
                _groups = null;               
            }
        }

        /// <summary>
        /// Null after Dispose.
        /// </summary>
        public IEnumerable<DevicePropertyGroup> Groups { get { return _groups; } }
    }
}
