/*
 * Creates parameter editors and their views for an intelligent device, supporting only basic-setup
 * editors built from an XML configuration. The device, module, exporter and localizer given to the
 * constructor are passed unchanged to each editor it creates.
 */
using System;
using System.Windows;
using Jalvador.DrivesLib.Models.Parameters.Export.Basic;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Views.BasicSetup;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class DeviceParameterEditorFactory : IDeviceParameterEditorFactory
    {
        private IIntelligentDevice _device;
        private Module _module;
        private IViewFactory _viewFactory;
        private BasicSetupConfigurationLocalizer _localizer;
        private BasicProgramExport _basicExporter;
        public DeviceParameterEditorFactory(IIntelligentDevice device, Module module, IViewFactory viewFactory, BasicProgramExport basicExporter, BasicSetupConfigurationLocalizer localizer)
        {
            _device = device;
            _module = module;
            _viewFactory = viewFactory;
            _basicExporter = basicExporter;
            _localizer = localizer;
        }

        /// <summary>
        /// Null or empty XML throws NotSupportedException, since no default editor exists.
        /// </summary>
        public IDeviceParameterEditor CreateEditor(string xmlConfiguration)
        {
            if(!string.IsNullOrEmpty(xmlConfiguration))
                return new DeviceParameterEditor_BasicSetup(_device, _module, xmlConfiguration, _basicExporter, _localizer);

            throw new NotSupportedException("Default editor is not supported.");
        }

        /// <summary>
        /// Returns null for any other editor type and for a basic-setup editor whose configuration
        /// fails validation, so callers must handle a missing view.
        /// </summary>
        public System.Windows.UIElement CreateVisual(IDeviceParameterEditor parameterEditor)
        {
            if(parameterEditor is DeviceParameterEditor_BasicSetup)
            {
                if (!(parameterEditor as DeviceParameterEditor_BasicSetup).IsValid)
                    return null;
                return _viewFactory.CreateView((parameterEditor as DeviceParameterEditor_BasicSetup).Component, null);
            }

            return null;
        }
    }
}
