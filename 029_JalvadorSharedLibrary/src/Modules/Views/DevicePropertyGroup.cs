/*
 * Holds a named set of device properties and releases them together. Dispose disposes each
 * property and then clears both members, so a second Dispose does nothing to the properties.
 */
using System;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Modules.Views
{
    public class DevicePropertyGroup : IDisposable
    {
        public DevicePropertyGroup(string displayName, IEnumerable<IIntelligentDeviceProperty> properties)
        {
            DisplayName = displayName;
            Properties = properties;
        }

        public string DisplayName { get; private set; }
        public IEnumerable<IIntelligentDeviceProperty> Properties { get; private set; }

        public void Dispose()
        {
            if (Properties != null)
            {
                foreach (IIntelligentDeviceProperty p in Properties)
                {
                    p.Dispose();
                }
                // Clearing the reference stops later Dispose calls from disposing the same
                // properties again.
                Properties = null;
            }

            DisplayName = null;
        }
    }
}
