/*
 * Groups the startup and current configuration parameters of one EtherCAT axis or one slave device
 * so they can be bound, read, applied and cleared together through an IMCConfigParameterEditor.
 * The base class keeps the parameter list and turns each parameter's change notifications into its
 * own IsModified and HasConfiguration state. Each derived class registers its fixed set of
 * parameters in its constructor through AddParameter. Before that, the constructor looks up the
 * matching intelligent device on the controller. The enum value providers then use that device,
 * the vendor and product ids and the controller's static data to build the choices they offer.
 * Static RecognizeParameter methods tell from a parameter's name and indexers whether it belongs
 * to an axis or a device bulk, and to which one.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Runtime.Remoting.Contexts;
using System.Text;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.CO;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;
using Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public class ConfigurationBulk : NotifyPropertyChangedBase
    {
        protected readonly IController _controller;
        /// <summary>
        /// Both ids must have a value for any drive profile to be looked up; if either is null the
        /// profile lists hold at most the not-set entry.
        /// </summary>
        protected readonly uint? _vendorId;
        protected readonly uint? _productId;
        private bool _isModified = false;
        /// <summary>
        /// Null when no matching device was found on the controller; the providers then skip ESI
        /// titles and device-specific drive mode filtering.
        /// </summary>
        protected IIntelligentDevice _intelligentDevice;

        /// <summary>
        /// Builds the choice list for a drive profile parameter: the not-set entry first unless
        /// skipUnSetValue is true, then one entry per profile known for the vendor and product ids,
        /// with the profile number as its value.
        /// </summary>
        protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetDriveProfilesEnumValues(bool skipUnSetValue)
        {
            var profiles = new List<TypedMCConfigParameter<int>.ParameterValue>();
            if (!skipUnSetValue)
                profiles.Add(TypedMCConfigParameter<int>.NotSetValue);
            ESIImportContext esiContext = null;
            // The ESI import context is only created when a device is known; when it is null the
            // using block disposes nothing and profile names stay numeric.
            if (_intelligentDevice != null)
                esiContext = new ESIImportContext(null, true, false, _intelligentDevice.ProductName, _vendorId, _productId, _intelligentDevice.Revision, null, true);
            using (esiContext)
            {
                if (_vendorId.HasValue && _productId.HasValue)
                {
                    foreach (var profile in EtherCATStaticData.GetProfiles(_vendorId.Value, _productId.Value, null))
                    {
                        // The description holds the Rx PDO entry type names on one line and the Tx
                        // PDO entry type names on the next; for entries A and B the loop yields "
                        // A | B" after the label.
                        var descriptionBuilder = new StringBuilder();
                        descriptionBuilder.Append(Localizable.StrRxPDO_);

                        bool first = true;
                        foreach (var p in profile.RxPDOEntries)
                        {
                            // Every entry except the first is preceded by the " |" separator, and
                            // each one then gets a leading space.
                            if (first)
                                first = false;
                            else
                                descriptionBuilder.Append(" |");
                            descriptionBuilder.Append(" ");
                            descriptionBuilder.Append(Enum.GetName(p.Type.GetType(), p.Type));
                        }
                        descriptionBuilder.Append("\r\n");

                        descriptionBuilder.Append(Localizable.StrTxPDO_);
                        first = true;
                        foreach (var p in profile.TxPDOEntries)
                        {
                            if (first)
                                first = false;
                            else
                                descriptionBuilder.Append(" |");
                            descriptionBuilder.Append(" ");
                            descriptionBuilder.Append(Enum.GetName(p.Type.GetType(), p.Type));
                        }
                        // The profile number is the fallback name, replaced by the ESI title only
                        // when that title is neither null nor empty.
                        var profileName = profile.ProfileNo.ToString();
                        if (esiContext != null)
                        {
                            var displayText = esiContext.GetProfileTitle(profile);
                            if (!string.IsNullOrEmpty(displayText))
                                profileName = displayText;
                        }
                        profiles.Add(new TypedMCConfigParameter<int>.ParameterValue(
                            profile.ProfileNo,
                            profileName,
                            descriptionBuilder.ToString()
                            ));
                    }
                }
            }
            return profiles.ToArray();
        }
        /// <summary>
        /// Evaluated on each read; the derived constructors read it once and pass the resulting
        /// bool into the parameter.
        /// </summary>
        protected bool HasProfileValues => _vendorId.HasValue && _productId.HasValue && EtherCATStaticData.GetProfiles(_vendorId.Value, _productId.Value, null).Any();
        /// <summary>
        /// Set to true by any parameter Value change; PropertyChanged is raised only on an actual
        /// change, so setting the same value again stays silent.
        /// </summary>
        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public IEnumerable<ITypedMCConfigParameter> Parameters => _parameters;
        /// <summary>
        /// Filled only through AddParameter so that every entry is subscribed to
        /// OnParameterPropertyChanged; the order of addition is the order of all bulk operations
        /// and of the indexer search.
        /// </summary>
        private List<ITypedMCConfigParameter> _parameters = new List<ITypedMCConfigParameter>();

        protected ConfigurationBulk(IController controller, uint? vendorId, uint? productId, IIntelligentDevice intelligentDevice)
        {
            _vendorId = vendorId;
            _productId = productId;
            _controller = controller;
            _intelligentDevice = intelligentDevice;
        }
        /// <summary>
        /// Choice list for parameters with no predefined values: empty when skipUnSetValues is
        /// true, otherwise just the not-set entry.
        /// </summary>
        protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetDefaultEnumValues(bool skipUnSetValues)
        {
            if (skipUnSetValues)
                return new TypedMCConfigParameter<int>.ParameterValue[] { };
            return new TypedMCConfigParameter<int>.ParameterValue[] { TypedMCConfigParameter<int>.NotSetValue };
        }

        /// <summary>
        /// Subscribing before adding keeps IsModified and HasConfiguration in step with every
        /// registered parameter; adding the same instance twice would subscribe it twice and visit
        /// it twice.
        /// </summary>
        protected void AddParameter(ITypedMCConfigParameter parameter)
        {
            parameter.PropertyChanged += OnParameterPropertyChanged;
            _parameters.Add(parameter);
        }
        /// <summary>
        /// This and the bulk methods below pass the same editor context to every parameter in
        /// registration order, and do nothing when the list is empty.
        /// </summary>
        public void BindToContext(IMCConfigParameterEditor context)
        {
            foreach (var parameter in _parameters)
            {
                parameter.BindToContext(context);
            }
        }

        public void ReadStartupConfiguration(IMCConfigParameterEditor context)
        {
            foreach (var parameter in _parameters)
            {
                parameter.ReadStartupValue(context);
            }
        }
        public void ApplyStartupConfiguration(IMCConfigParameterEditor context)
        {
            foreach (var parameter in _parameters)
            {
                parameter.ApplyStartupValue(context);
            }
        }
        public void ReadCurrentConfiguration(IMCConfigParameterEditor context)
        {
            foreach (var parameter in _parameters)
            {
                parameter.ReadCurrentValue(context);
            }
        }
        public void ApplyCurrentConfiguration(IMCConfigParameterEditor context)
        {
            foreach (var parameter in _parameters)
            {
                parameter.ApplyCurrentValue(context);
            }
        }
        public void Clear()
        {
            foreach (var parameter in _parameters)
            {
                parameter.Clear();
            }
        }

        /// <summary>
        /// An IsSet change may flip HasConfiguration, so only that notification is raised again,
        /// while a Value change marks the bulk modified; other property names are ignored.
        /// </summary>
        private void OnParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITypedMCConfigParameter.IsSet))
                NotifyPropertyChanged(nameof(HasConfiguration));
            if (e.PropertyName == nameof(ITypedMCConfigParameter.Value))
                IsModified = true;
        }

        /// <summary>
        /// True as soon as one parameter is set; false when none is set or the list is empty.
        /// </summary>
        public bool HasConfiguration
        {
            get
            {
                foreach (var parameter in _parameters)
                {
                    if (parameter.IsSet)
                        return true;
                }

                return false;
            }
        }
        /// <summary>
        /// Returns the first parameter whose Match accepts the name, or null when none does.
        /// </summary>
        public ITypedMCConfigParameter this[string parameterName]
        {
            get
            {
                return _parameters.FirstOrDefault(p => p.Match(parameterName));
            }
        }
    }
    /// <summary>
    /// Bulk for one axis, holding DRIVE_MODE and DRIVE_PROFILE, each created with the axis number.
    /// </summary>
    public class AxisConfigurationBulk : ConfigurationBulk
    {
        private int _axis;
        /// <summary>
        /// Lazy cache of the not-set entry plus every supported drive mode with its text, built on
        /// the first EnumDriveModes call and filtered again on each call.
        /// </summary>
        private TypedMCConfigParameter<int>.ParameterValue[] _allValues;

        public int Axis => _axis;
        public AxisConfigurationBulk(int axis, IController controller, uint? vendorId, uint? productId)
           : base(controller, vendorId, productId, FindIntelligentAxis(axis, controller))
        {
            _axis = axis;

            {
                // The intelligent axis was resolved in the base constructor call, so the value
                // providers can already use it.
                AddParameter(new TypedMCConfigParameter_IntegerWithModifier("DRIVE_MODE", "AXIS", axis, -1,
                    EnumDriveModes,
                    false, true));
            }
            {
                // HasProfileValues is read here only once; profiles that become known later do not
                // change the flag passed in.
                AddParameter(new TypedMCConfigParameter_IntegerWithModifier("DRIVE_PROFILE", "AXIS", axis, -1,
                    GetDriveProfilesEnumValues,
                    false, HasProfileValues));
            }
        }

        /// <summary>
        /// Returns on the first axis with this index across all modules; if that axis is not an
        /// EtherCATAxis the result is null and the search stops there.
        /// </summary>
        private static IIntelligentDevice FindIntelligentAxis(int axisIndex, IController controller)
        {
            if (controller != null)
            {
                foreach (var module in controller.Modules)
                {
                    if (module.Control?.Axes != null)
                    {
                        foreach (var axis in module.Control.Axes)
                        {
                            if (axis.Axis != null && axis.Axis.Index == axisIndex)
                                return axis as EtherCATAxis;
                        }
                    }
                }
            }
            return null;
        }
        private IEnumerable<TypedMCConfigParameter<int>.ParameterValue> EnumDriveModes(bool skipUnSetValue)
        {
            if (_allValues == null)
            {
                var all = new List<TypedMCConfigParameter<int>.ParameterValue>();
                all.Add(TypedMCConfigParameter<int>.NotSetValue);
                foreach (var v in EtherCATDeviceProfileBase.SupportedDriveModes)
                    all.Add(new TypedMCConfigParameter<int>.ParameterValue(v, EtherCATDeviceProfileBase.CTRL_MODE_Text(v)));
                _allValues = all.ToArray();
            }
            // Value -1 is kept in the allowed set when the not-set entry is wanted, and is put in
            // the excluded set otherwise.
            int[] supportedAtypes = skipUnSetValue ? null : new int[] { -1 };
            int[] notSupportedAtypes = skipUnSetValue ? new int[] { -1 } : null;
            // Only an EtherCATAxis whose parent device has profiles narrows the list, to the drive
            // modes converted from the axis types of its drive profiles.
            if (_intelligentDevice is EtherCATAxis axis)
            {
                if (axis.Parent is EtherCATDevice device && device.Profiles != null)
                {
                    var atypes = new HashSet<int>();
                    if (supportedAtypes != null)
                    {
                        foreach (var a in supportedAtypes)
                            atypes.Add(a);
                    }
                    foreach (var profile in device.Profiles)
                    {
                        if (profile.IsDriveProfile)
                            foreach (var atype in profile.AxisType)
                                atypes.Add(EtherCATDeviceProfileBase.AtypeToDRIVE_MODE((int)atype));
                    }
                    supportedAtypes = atypes.ToArray();
                }
            }
            // Traced: without a matching device and with skipUnSetValue false, only entries with
            // value -1 pass; with skipUnSetValue true, every entry except value -1 passes.
            return _allValues.Where(p =>
                (supportedAtypes == null || supportedAtypes.Contains(p.Value))
                && (notSupportedAtypes == null || !notSupportedAtypes.Contains(p.Value)));
        }

        /// <summary>
        /// Matches the name case-insensitively against the two axis parameter names and reads the
        /// axis number from the modifier. axis stays -1 when the name does not match or the
        /// modifier is missing, and is 0 when the modifier text is not an integer.
        /// </summary>
        public static bool RecognizeParameter(IMCConfigParameterEditor context, IMCConfigParameter parameter, out int axis)
        {
            axis = -1;
            if (new string[] { "DRIVE_MODE", "DRIVE_PROFILE" }.FirstOrDefault(p => string.Compare(parameter.Name, p, true) == 0) != null)
            {
                if (parameter.Modifier == null)
                    return false;
                if (!int.TryParse(parameter.Modifier.Value, out axis))
                    return false;

                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// Bulk for the slave at a given slot and position, holding five array parameters indexed by
    /// slot and slave.
    /// </summary>
    public class DeviceConfigurationBulk : ConfigurationBulk
    {
        private int _slot;
        private int _slave;

        public int Slot => _slot;
        public int Slave => _slave;
        public DeviceConfigurationBulk(int slot, int slave, IController controller, uint? vendorId, uint? productId)
            : base(controller, vendorId, productId, FindIntelligentDevice(slot, slave, controller))
        {
            _slot = slot;
            _slave = slave;
            {
                AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_INDEX", slot, slave, -1, GetDefaultEnumValues, false, false));
                AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_AXIS", slot, slave, -1, GetAxesEnumValues, false, true));
                AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_AXIS_COUNT", slot, slave, -1, GetDefaultEnumValues, false, false));
                AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_IO", slot, slave, -1, GetDefaultEnumValues, false, false));
                AddParameter(new TypedMCConfigParameter_IntegerArray("NODE_PROFILE", slot, slave, -1, GetDriveProfilesEnumValues, false, HasProfileValues));
            }
        }


        /// <summary>
        /// Searches the modules at this slot for the first intelligent child at position slave; a
        /// match that is not an EtherCATDevice yields null.
        /// </summary>
        private static IIntelligentDevice FindIntelligentDevice(int slot, int slave, IController controller)
        {
            if (controller != null)
            {
                foreach (var module in controller.Modules)
                {
                    if (module.Slot == slot && module.Control != null)
                    {
                        foreach (var device in module.Control.Children.OfType<IIntelligentDevice>())
                        {
                            if (device.Position == slave)
                                return device as EtherCATDevice;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Lists the assignable axis numbers, from FirstAssignableAxis through FirstAssignableAxis
        /// + MaxAxisIndex inclusive; with 1 and 3 that gives 1, 2, 3, 4. It reads the controller's
        /// static data, so it needs a controller.
        /// </summary>
        protected IEnumerable<TypedMCConfigParameter<int>.ParameterValue> GetAxesEnumValues(bool skipUnSetValue)
        {
            var values = new List<TypedMCConfigParameter<int>.ParameterValue>();
            if (!skipUnSetValue)
                values.Add(TypedMCConfigParameter<int>.NotSetValue);
            for (int i = _controller.StaticData.Axes.FirstAssignableAxis; i < _controller.StaticData.Axes.FirstAssignableAxis + _controller.StaticData.Axes.MaxAxisIndex + 1; i++)
                values.Add(new TypedMCConfigParameter<int>.ParameterValue(i));
            return values;
        }

        /// <summary>
        /// Uses the editor to split the parameter into a name and its indexers, then requires one
        /// of the five device names (case-insensitive) and at least two integer indexers. The first
        /// indexer is the slot, the second is the slave, and any further ones are ignored. A
        /// non-integer indexer returns false with that out value set to 0.
        /// </summary>
        public static bool RecognizeParameter(IMCConfigParameterEditor context, IMCConfigParameter parameter, out int slot, out int slave)
        {
            slot = -1;
            slave = -1;
            string[] names = new string[] { "NODE_INDEX", "NODE_AXIS", "NODE_AXIS_COUNT", "NODE_IO", "NODE_PROFILE" };
            IEnumerable<string> modifier = null;
            string name = string.Empty;
            if (!context.ParseParameterArrayIndexers(parameter, out name, out modifier))
                return false;
            {
                if (names.FirstOrDefault(p => string.Compare(name, p, true) == 0) != null)
                {
                    if (modifier.Count() < 2)
                        return false;
                    if (!int.TryParse(modifier.ElementAt(0), out slot))
                        return false;
                    if (!int.TryParse(modifier.ElementAt(1), out slave))
                        return false;

                    return true;
                }
            }
            return false;
        }
    }
}
