/*
 * Wraps one drive parameter as an observable info field whose text comes either from the device or
 * from the descriptor's default. The descriptor-based constructors find the parameter by number in
 * the info or monitor descriptor list and build a DriveValue around it; the other constructor
 * wraps an existing DriveValue. ReadValue refreshes from the device through the module's DataLink,
 * then follows the same formatting path as Value, which applies an optional IValueConverter.
 * DisplayValue changes on the wrapped value are re-raised as Value changes for bindings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class InfoField : NotifyPropertyChangedBase, IInfoField
    {
        private Module _module;
        private DriveValue _value;

        private IValueConverter _converter;

        private uint _id;
        private string _defaultValue;

        /// <summary>
        /// When set, replaces the descriptor's advancedAccessMask, but only for advanced
        /// parameters; see AdvancedMask.
        /// </summary>
        private int? _advancedMaskOverride;

        public InfoField(
            Module module, 
            uint id, 
            IEnumerable<deviceParameter_t> descriptors, 
            IValueConverter converter = null,
            IEnumerable<System.Resources.ResourceManager> resourceManagers = null,
            int? advancedMaskOverride = null)
        {
            _advancedMaskOverride = advancedMaskOverride;

            _id = id;
            _module = module;
            _converter = converter;

            // Only the first descriptor with this number is used; no match at all throws.
            deviceParameter_t parameterInfo = descriptors.FirstOrDefault(f => f.number == id);
            if (parameterInfo == null)
            {
                throw new ApplicationException(Properties.Localizable.StrMissingInfoConfiguration);
            }
            _value = new DriveValue(parameterInfo, new ParameterValue_Direct(parameterInfo, resourceManagers));

            _value.Value.PropertyChanged += OnValuePropertyChanged;
            // The descriptor default is kept as the fallback text used whenever the data link does
            // not support this object.
            if (parameterInfo.Item is defaultValueInfo_i)
            {
                _defaultValue = (parameterInfo.Item as defaultValueInfo_i).defaultAsString;
            }
            else
            {
                _defaultValue = string.Empty;
            }
        }

        public InfoField(
            Module module, 
            RalvaToInfoConstants field, 
            IValueConverter converter = null,
            IEnumerable<System.Resources.ResourceManager> resourceManagers = null,
            int? advancedMaskOverride = null)
            : this(module, (uint)field, module.ModuleData.InfoDescriptors, converter, resourceManagers, advancedMaskOverride)
        {
        }
        public InfoField(
            Module module, 
            RalvaToMonitorConstants field, 
            IValueConverter converter = null,
            IEnumerable<System.Resources.ResourceManager> resourceManagers = null,
            int? advancedMaskOverride = null)
            : this(module, (uint)field, module.ModuleData.MonitorDescritors, converter, resourceManagers, advancedMaskOverride)
        {
        }

        /// <summary>
        /// This path sets no converter and leaves the fallback default null, so Value returns null
        /// when the data link does not support the object.
        /// </summary>
        public InfoField(Module module, DriveValue value, int? advancedMaskOverride = null)
        {
            _advancedMaskOverride = advancedMaskOverride;

            _id = value.Index;
            _module = module;
            _value = value;
            _value.Value.PropertyChanged += OnValuePropertyChanged;
        }

        private void OnValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Value is computed from DisplayValue, so only that change is forwarded, under the
            // name Value.
            if (e.PropertyName == "DisplayValue")
            {
                NotifyPropertyChanged("Value");
            }
        }

        public string ReadValue(ICommunicationsContext context)
        {
            // A device read happens only when the object is supported and the module is connected;
            // otherwise the current or default text is returned without a read.
            if (_module.DataLink.IsObjectSupported(_value) && _module.State.IsConnected)
            {
                _module.DataLink.ReadObjectValue(_value, context);
            }

            return InternalGetValue();
        }

        private string InternalGetValue()
        {
            string stringValue;
            // Support is checked again here, so an unsupported object yields the descriptor
            // default even right after ReadValue.
            if (_module?.DataLink?.IsObjectSupported(_value) == true)
            {
                stringValue = _value.Value.DisplayValue;
            }
            else
            {
                stringValue = _defaultValue;
            }
            if (_converter != null)
            {
                // The converter receives the current formatter as its parameter and the UI
                // culture; a null result becomes an empty string.
                object o = _converter.Convert(stringValue, typeof(string), Formatter, System.Threading.Thread.CurrentThread.CurrentUICulture);
                if (o == null)
                {
                    return string.Empty;
                }

                return o.ToString();
            }

            return stringValue;
        }

        public uint Id => _id;
        public string Value => InternalGetValue();
        public IParameterValueFormatter Formatter => _value.Value.Formatter;

        /// <summary>
        /// Adds the wrapped DriveValue to the caller's list without checking for duplicates, so
        /// calling twice adds it twice.
        /// </summary>
        public void AddToMonitorList(IList<DriveValue> list)
        {
            list.Add(_value);
        }


        public int AdvancedMask
        {
            get
            {
                // Non-advanced parameters report 0 whatever the override; for advanced ones the
                // override, when given, replaces the descriptor mask.
                if (_value.Info.isAdvancedParameter == false)
                {
                    return 0;
                }
                if (_advancedMaskOverride.HasValue == false)
                {
                    return _value.Info.advancedAccessMask;
                }
                return _advancedMaskOverride.Value;
            }
        }

        public DriveValue FieldValue => _value;
        public string DisplayName => _value.DisplayName;
    }
}
