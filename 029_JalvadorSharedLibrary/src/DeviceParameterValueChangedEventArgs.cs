using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Data of <see cref="IDeviceParameterEditor.Changed"/>: the parameter whose value changed and its new value.
    /// </summary>
    public class DeviceParameterValueChangedEventArgs : EventArgs
    {
        public string ParameterId { get; private set; }

        public string ParameterValue { get; private set; }

        public DeviceParameterValueChangedEventArgs(string parameterId, string parameterValue)
        {
            ParameterId = parameterId;
            ParameterValue = parameterValue;
        }
    }
}
