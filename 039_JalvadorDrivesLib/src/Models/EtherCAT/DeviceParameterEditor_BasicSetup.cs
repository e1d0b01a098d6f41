/*
 * Adapts a module's parameter list to the device parameter editor contract, driven by a
 * basic-setup UI configuration loaded from XML. Construction builds the setup component and
 * subscribes to value changes of each configured parameter found in the module, so raw value
 * changes surface through the Changed event keyed by display number. Values are read and written
 * by display number through the module's data link in a background operation, always transferring
 * the whole owning object. Dispose removes those subscriptions and disposes the setup component,
 * after which Component returns null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.BasicSetup;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.UIBuilder.Configuration;
using Jalvador.SharedLibrary.UIBuilder.View;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    class DeviceParameterEditor_BasicSetup : IDeviceParameterEditor
    {
        private Component_Setup _setup;
        private Component_Parameters _parameters;
        private bool _isValidated;
        private bool _isValid;
        /// <summary>
        /// Parameters whose value events are subscribed; Dispose needs this list to unsubscribe and
        /// then sets it to null.
        /// </summary>
        private List<Parameter> _subscribedParameters = new List<Parameter>();
        public DeviceParameterEditor_BasicSetup(IIntelligentDevice device, Module module, string xmlConfiguration, BasicProgramExport basicExporter, BasicSetupConfigurationLocalizer localizer)
        {
            if (string.IsNullOrEmpty(xmlConfiguration))
                throw new ArgumentNullException("No xml configuration supplied.");

            Device = device;

            _setup = new Component_Setup(module, UISetupConfigurationLoader.GetUISetupConfiguration<BasicSetupConfiguration>(xmlConfiguration, localizer), basicExporter);
            _parameters = module.GetComponent<Component_Parameters>();

            foreach (var parameter in _setup.Configuration.Parameters)
            {
                // Configured entries that match no module parameter are skipped without error.
                Parameter dev = FindParameter(_parameters.Parameters, parameter.Id, (int)parameter.Index);
                if (dev != null)
                {
                    dev.Value.PropertyChanged += OnParameterValueChanged;
                    _subscribedParameters.Add(dev);
                }
            }
        }

        /// <summary>
        /// Validation runs once and the result is cached, so later configuration changes are not
        /// rechecked. The validator's exception is discarded and only the boolean is kept.
        /// </summary>
        internal bool IsValid
        {
            get
            {
                if (!_isValidated)
                {
                    Exception ex;
                    _isValid = UIBuildersBuilder.IsValid(_setup.Configuration, _setup.Configuration, new Views.BasicSetup.BasicSetupUIBuilderContext(_setup.Module), new Views.BasicSetup.BasicSetupUIBuilderItemManager(), out ex);
                    _isValidated = true;
                }
                return _isValid;
            }
        }

        /// <summary>
        /// Only RawValue changes are forwarded. The sender is compared by reference with each
        /// subscribed parameter's value, and the first match raises Changed with that parameter's
        /// display number and new raw value.
        /// </summary>
        private void OnParameterValueChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "RawValue")
            {
                foreach(var parameter in _subscribedParameters)
                {
                    if(parameter.Value == sender)
                    {
                        RaiseParameterChanged(parameter.DisplayNO, parameter.Value.RawValue);
                        return;
                    }
                }
            }
        }

        public Component_Setup Component
        {
            get { return _setup; }
        }

        public IIntelligentDevice Device { get; private set; }

        public event EventHandler<DeviceParameterValueChangedEventArgs> Changed;
        private void RaiseParameterChanged(string parameterId, string value)
        {
            if (Changed != null)
                Changed(this, new DeviceParameterValueChangedEventArgs(parameterId, value));
        }

        /// <summary>
        /// The null checks let Dispose run more than once with no further effect.
        /// </summary>
        public void Dispose()
        {
            if(_subscribedParameters != null)
            {
                foreach(var subscribedParameter in _subscribedParameters)
                {
                    subscribedParameter.Value.PropertyChanged -= OnParameterValueChanged;
                }
                _subscribedParameters.Clear();
                _subscribedParameters = null;
            }
            if (_setup != null)
            {
                _setup.Dispose();
                _setup = null;
            }
        }

        /// <summary>
        /// Returns null; parameters are reached by id through GetValue, SetValue and the info
        /// methods instead.
        /// </summary>
        public IDeviceParameterList GetParameters()
        {
            return null;
        }

        /// <summary>
        /// Looks up a top-level parameter by display number; a negative subIndex returns that
        /// parent itself, otherwise only its direct children are searched by SubIndex. Example:
        /// index -1 gives the parent, index 2 gives the child with SubIndex 2, or null if there is
        /// none.
        /// </summary>
        private Parameter FindParameter(IEnumerable<Parameter> parameters, string displayNo, int subIndex)
        {
            Parameter parent = parameters.FirstOrDefault(p => p.DisplayNO == displayNo);

            if (subIndex < 0)
                return parent;

            if (parent != null && parent.HasChildren)
                return parent.Children.FirstOrDefault(c => c.SubIndex == subIndex);

            return null;
        }

        /// <summary>
        /// Depth-first search through all levels by display number, returning the first match in
        /// list order.
        /// </summary>
        private Parameter FindParameter(IEnumerable<Parameter> parameters, string parameterId)
        {
            foreach (Parameter parameter in parameters)
            {
                if (parameter.DisplayNO == parameterId)
                    return parameter;
                if(parameter.HasChildren)
                {
                    var ret = FindParameter(parameter.Children, parameterId);
                    if (ret != null)
                        return ret;
                }
            }
            return null;
        }

        public string GetValue(string parameterId)
        {
            var parameter = FindParameter(_parameters.Parameters, parameterId);
            if (parameter == null)
                throw new ArgumentException("Invalid parameter id supplied.");

            // A value not in the Sync state triggers a read of the whole owning object, the parent
            // when there is one, in a cancelable background operation with 500 as its last
            // argument; the parameter's raw value is then returned.
            if (parameter.Value.State != ValueState.Sync)
            {
                CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
                {
                    _parameters.GetDataLink().ReadObjectValue(parameter.Parent ?? parameter, oc);
                }, new SimpleCommunicationsContext(), 500);
            }
            return parameter.Value.RawValue;
        }

        public void SetValue(string parameterId, string parameterValue)
        {
            var parameter = FindParameter(_parameters.Parameters, parameterId);
            if (parameter == null)
                throw new ArgumentException("Invalid parameter id supplied.");

            // The raw value is set locally before the background write, so the write sends the new
            // value together with the rest of the owning object.
            parameter.Value.RawValue = parameterValue;
            CancelableOperation.ExecuteInThread((SimpleCommunicationsContext oc) =>
            {
                _parameters.GetDataLink().WriteObjectValue(parameter.Parent ?? parameter, oc);
                // After writing, the drive's state component, if it has one, is asked to refresh
                // whether a restart is needed.
                var vm = _parameters.Module.Drive.GetComponent<Component_State>();
                if (vm != null)
                {
                    vm.UpdateNeedsRestart(oc);
                }
            }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Throws NotSupportedException when the setup has no exporter; otherwise exports the
        /// module with the drive's vendor and product IDs and empty strings for the two text
        /// arguments.
        /// </summary>
        public void SaveToStartup(uint vrAddress, ushort errorChannel, ushort lineMaxLen, ICommunicationsContext context)
        {
            if (_setup.BasicProgramExporter != null)
            {
                _setup.BasicProgramExporter.Export(new ModuleExportModel(_setup.Module, null, context), string.Empty, string.Empty, vrAddress, errorChannel, lineMaxLen, _setup.Module.Drive.DriveData.vendorID, _setup.Module.Drive.DriveData.productID, context);
            }
            else
                throw new NotSupportedException("STARTUP program export is not supported.");
        }

        /// <summary>
        /// Lists non-advanced top-level parameters and their direct children with raw default
        /// values; children of advanced parameters and deeper levels are left out, unlike the
        /// recursive lookup that GetValue uses.
        /// </summary>
        public IEnumerable<DeviceParameterInfo> GetParametersInfo()
        {
            List<DeviceParameterInfo> ret = new List<DeviceParameterInfo>();
            foreach(var p in _parameters.Parameters)
            {
                if (!p.Info.isAdvancedParameter)
                {
                    ret.Add(new DeviceParameterInfo(p.DisplayNO, p.DisplayName, p.Value.RawDefaultValue));
                    if (p.HasChildren)
                    {
                        foreach (var child in p.Children)
                        {
                            ret.Add(new DeviceParameterInfo(child.DisplayNO, child.DisplayName, child.Value.RawDefaultValue));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Same scope as GetParametersInfo; returns null when the id is not found there, even if
        /// GetValue could still reach it.
        /// </summary>
        public DeviceParameterInfo GetParameterInfo(string id)
        {
            foreach (var p in _parameters.Parameters)
            {
                if (!p.Info.isAdvancedParameter)
                {
                    if (p.DisplayNO == id)
                        return new DeviceParameterInfo(p.DisplayNO, p.DisplayName, p.Value.RawDefaultValue);
                    if (p.HasChildren)
                    {
                        foreach (var child in p.Children)
                        {
                            if (child.DisplayNO == id)
                                return new DeviceParameterInfo(child.DisplayNO, child.DisplayName, child.Value.RawDefaultValue);
                        }
                    }
                }
            }
            return null;
        }
    }
}
