namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Describes one parameter that a <see cref="IDeviceParameterEditor"/> can edit.
    /// </summary>
    public class DeviceParameterInfo
    {
        /// <summary>
        /// Parameter ID, as passed to <see cref="IDeviceParameterEditor.GetValue"/>.
        /// </summary>
        public string Id { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>
        /// Null or empty when the parameter has no default value.
        /// </summary>
        public string DefaultValue { get; private set; }

        public DeviceParameterInfo(string id, string displayName, string defaultValue)
        {
            Id = id;
            DisplayName = displayName;
            DefaultValue = defaultValue;
        }
    }
}
