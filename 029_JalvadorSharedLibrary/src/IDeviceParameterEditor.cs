using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Provides the ability to edit module parameters stored in <see cref="IIntelligentDeviceModuleControl"/>
    /// </summary>
    public interface IDeviceParameterEditor : IDisposable
    {
        /// <summary>
        /// Modifies value of a particular parameter
        /// </summary>
        /// <param name="parameterId">Parameter ID</param>
        /// <param name="parameterValue">Parameter value</param>
        void SetValue(string parameterId, string parameterValue);

        /// <summary>
        /// Gets value of a particular parameter
        /// </summary>
        /// <param name="parameterId">Parameter ID</param>
        /// <returns>Parameter value</returns>
        string GetValue(string parameterId);

        /// <summary>
        /// An event handler notifying subscriber changes of parameter values
        /// </summary>
        event EventHandler<DeviceParameterValueChangedEventArgs> Changed;

        /// <summary>
        /// Saves the device editor values to the controller startup
        /// </summary>
        /// <param name="vrAddress">VR Address to save the values to</param>
        /// <param name="errorChannel">Error reporting channel</param>
        /// <param name="lineMaxLen">Maximum line length</param>
        /// <param name="context">Communications context</param>
        void SaveToStartup(uint vrAddress, ushort errorChannel, ushort lineMaxLen, ICommunicationsContext context);

        /// <summary>
        /// Gets the parameter list this editor currently tracks.
        /// </summary>
        IDeviceParameterList GetParameters();

        /// <summary>
        /// Describes every parameter the device supports.
        /// </summary>
        IEnumerable<DeviceParameterInfo> GetParametersInfo();

        /// <summary>
        /// Describes the parameter with the given id.
        /// </summary>
        DeviceParameterInfo GetParameterInfo(string id);

        /// <summary>
        /// The device whose parameters are being edited.
        /// </summary>
        IIntelligentDevice Device { get; }

    }

    /// <summary>
    /// Builds a parameter editor from an XML configuration, and then a visual that is bound to that
    /// editor.
    /// </summary>
    public interface IDeviceParameterEditorFactory
    {
        IDeviceParameterEditor CreateEditor(string xmlConfiguration);
        UIElement CreateVisual(IDeviceParameterEditor parameterEditor);
    }

    /// <summary>
    /// Ordered set of parameter ids; Selected is null when nothing is selected.
    /// </summary>
    public interface IDeviceParameterList
    {
        void Add(string parameterId);
        void Remove(string parameterId);
        uint? Selected
        {
            get;
            set;
        }
        IEnumerable<string> GetParameters();
    }
}
