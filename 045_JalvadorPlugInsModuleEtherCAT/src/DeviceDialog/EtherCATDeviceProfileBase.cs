/*
 * Builds EtherCAT device profiles that turn module profile configs into controller parameter
 * assignments. The base constructor derives the device's displayed property list from the IO info
 * of the first non-null config that has a profile. The shared NodeIndecesConfig is written by
 * those properties' setters and read again when parameters are generated. Each subclass's Apply
 * collects ProfileParameter commands (node indices first, then drive or node profile settings),
 * sends the writable ones to the controller through ExecuteCommands, and can mirror them into the
 * project's startup configuration. A static table links axis types to drive mode numbers,
 * control-mode names and display text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules;
using Jalvador.SharedLibrary.Modules.Views;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// Base class for EtherCAT device profiles.
    /// </summary>
    internal abstract class EtherCATDeviceProfileBase : NotifyPropertyChangedBase, IDeviceProfile, IDisposable
    {
        /// <summary>
        /// Module configs covered by this profile; null entries are skipped by the loops in this
        /// class. Dispose sets it to null, so members that iterate it must not run after disposal.
        /// </summary>
        protected IEnumerable<EtherCATModuleProfileConfig> _configs;

        /// <summary>
        /// Subclasses build and send the command list; createStartupConfig decides whether the same
        /// commands are also written to the project configuration.
        /// </summary>
        public abstract void Apply(IIntelligentDevice device, IController controller, bool createStartupConfig);

        protected EtherCATDeviceProfileBase(string displayName, IEnumerable<EtherCATModuleProfileConfig> moduleConfigs, NodeIndecesConfig nodeIndecesConfig)
            : base()
        {
            DisplayName = displayName;
            // True only when every entry is non-null with a user-defined profile; an empty
            // sequence also gives true, because All is vacuously true.
            IsUserDefined = moduleConfigs.All(p => p != null && p.Profile != null && p.Profile.IsUserDefined);
            _configs = moduleConfigs;
            NodeIndecesConfig = nodeIndecesConfig;

            // Properties come from the first non-null config with a profile; with none, the list
            // is empty and Dispose has nothing to release.
            if (_configs != null && _configs.Any(p => p != null && p.Profile != null))
                DeviceProperties = DevicePropertiesFromProfile(this, _configs.First(p => p != null && p.Profile != null).Profile.IOInfo);
            else
                DeviceProperties = Enumerable.Empty<IIntelligentDeviceProperty>();
        }

        public void Dispose()
        {
            if (DeviceProperties != null)
            {
                // Every property is cast to IDisposable, so each element must implement it.
                foreach (var dp in DeviceProperties)
                    ((IDisposable)dp).Dispose();
            }
            // Cleared so a second Dispose call skips the loop.
            DeviceProperties = null;

            if (_configs != null)
            {
                foreach (var c in _configs)
                    if (c != null)
                        c.Dispose();
                _configs = null;
            }
        }

        /// <summary>
        /// Each row holds an axis type, a drive mode number, a control-mode name and localized
        /// text. Lookups return the first matching row. Drive mode 5 has two axis types (0x45 and
        /// 0x46), and "POSITION" appears twice, with drive modes 1 and 6.
        /// </summary>
        private static List<Tuple<int, int, string, string>> _atypeToDRIVE_MODE =
            new List<Tuple<int, int, string, string>>()
            {
                new Tuple<int, int, string, string>(0x00, 0, "AUTO", Localizable.StrAuto),
                new Tuple<int, int, string, string>(0x41, 0x01, "POSITION", Localizable.StrPosition),
                new Tuple<int, int, string, string>(0x42, 0x02, "SPEED", Localizable.StrSpeed),
                new Tuple<int, int, string, string>(0x43, 0x03, "TORQUE", Localizable.StrTorque),
                new Tuple<int, int, string, string>(0x44, 0x04, "OPEN_SPEED", Localizable.StrOpenSpeed),
                new Tuple<int, int, string, string>(0x45, 0x05, "ENCODER_INPUT", Localizable.StrEncoderIn),
                new Tuple<int, int, string, string>(0x46, 0x05, "ENCODER_INPUT", Localizable.StrEncoderIn),
                #region Generic additions
                new Tuple<int, int, string, string>(0x47, 0x06, "POSITION", Localizable.StrOpenPositionStepper),
                #endregion
            };

        public static IEnumerable<int> SupportedDriveModes
        {
            // Yields 0, 1, 2, 3, 4, 5, 6 in table order, with the duplicate 5 removed.
            get { return _atypeToDRIVE_MODE.Select(p => p.Item2).Distinct(); }
        }

        public static int AtypeToDRIVE_MODE(int atype)
        {
            // An unknown axis type returns 0, the same as AUTO. For example, 0x46 gives 5 and 0x50
            // gives 0. Apply skips DRIVE_MODE whenever the result is 0.
            var item = _atypeToDRIVE_MODE.FirstOrDefault(kv => kv.Item1 == atype);
            return item != null ? item.Item2 : 0;
        }

        public static IEnumerable<int> DRIVE_MODE_to_ATYPEs(int drive_mode)
        {
            // Reverse lookup that can yield several axis types: drive mode 5 gives 0x45 and 0x46,
            // and an unknown mode gives an empty sequence.
            return _atypeToDRIVE_MODE.Where(kv => kv.Item2 == drive_mode).Select(kv => kv.Item1);
        }

        public static IEnumerable<int> CTRL_MODE_to_ATYPEs(string ctrl_mode)
        {
            // Matching uses string ==, so it is case-sensitive; "POSITION" gives 0x41 and 0x47.
            return _atypeToDRIVE_MODE.Where(kv => kv.Item3 == ctrl_mode).Select(kv => kv.Item1);
        }

        public static string ATYPE_to_CTRL_MODE(int atype)
        {
            var item = _atypeToDRIVE_MODE.FirstOrDefault(kv => kv.Item1 == atype);
            // An unknown axis type gives an empty string rather than null.
            return item != null ? item.Item3 : string.Empty;
        }

        public static string ATYPE_to_CTRL_MODE_Text(int atype)
        {
            var item = _atypeToDRIVE_MODE.FirstOrDefault(kv => kv.Item1 == atype);
            return item != null ? item.Item4 : string.Empty;
        }

        public static string CTRL_MODE_Text(int ctrl_mode)
        {
            // Keyed by drive mode, and the first row wins, so 5 returns the text of the 0x45 row.
            var item = _atypeToDRIVE_MODE.FirstOrDefault(kv => kv.Item2 == ctrl_mode);
            return item != null ? item.Item4 : string.Empty;
        }

        /// <summary>
        /// Shared by the in-place property setters built below and by AddNodeParameters, so edits
        /// made through DeviceProperties change the parameter values later generated.
        /// </summary>
        public NodeIndecesConfig NodeIndecesConfig { get; }

        public virtual string DisplayName { get; }
        public bool IsUserDefined { get; }
        public virtual IEnumerable<IDeviceModuleProfileConfig> ModuleConfigs { get { return _configs; } }

        /// <summary>
        /// The private setter exists so Dispose can clear the list.
        /// </summary>
        public IEnumerable<IIntelligentDeviceProperty> DeviceProperties { get; private set; }

        /// <summary>
        /// Adds five read-only count properties, then editable index properties only where the IO
        /// info or PDO entries call for them.
        /// </summary>
        protected static IEnumerable<IIntelligentDeviceProperty> DevicePropertiesFromProfile(EtherCATDeviceProfileBase instance, IOInfo_t config)
        {
            List<IIntelligentDeviceProperty> result = new List<IIntelligentDeviceProperty>();
            // Each getter is a lambda that reads config when the property is queried, not when the
            // list is built.
            result.Add(new IntelligentDeviceProperty("NumAxes", Localizable.StrNumberOfAxes_, "DeviceInfo", "NumAxes", () => config.NumAxes));
            result.Add(new IntelligentDeviceProperty("NumDigitalInputs", Localizable.StrDigitalInputs_, "DeviceInfo", "NumDigIn", () => config.NumDigIn));
            result.Add(new IntelligentDeviceProperty("NumDigitalOutputs", Localizable.StrDigitalOutputs_, "DeviceInfo", "NumDigOut", () => config.NumDigOut));
            result.Add(new IntelligentDeviceProperty("NumAnalogueInputs", Localizable.StrAnalogueInputs_, "DeviceInfo", "NumAnaIn", () => config.NumAnaIn));
            result.Add(new IntelligentDeviceProperty("NumAnalogueOutputs", Localizable.StrAnalogueOutputs_, "DeviceInfo", "NumAnaOut", () => config.NumAnaOut));

            // NODE_IO is offered only for devices with digital IO. Edits go through SetValue, and
            // the third delegate reports whether the index is at least 8, the same threshold
            // AddNodeParameters uses.
            if (config.NumDigIn > 0 || config.NumDigOut > 0)
                result.Add(new IntelligentDeviceInPlaceProperty("NODE_IO", Localizable.StrDigital_OIndex_, "DeviceInfo", "NODE_IO", () => instance.NodeIndecesConfig.NODE_IO, v => SetValue(v, i => instance.NodeIndecesConfig.NODE_IO = i), () => instance.NodeIndecesConfig.NODE_IO >= 8, instance.NodeIndecesConfig));
            // The same pattern applies to analogue IO with NODE_AIO.
            if (config.NumAnaIn > 0 || config.NumAnaOut > 0)
                result.Add(new IntelligentDeviceInPlaceProperty("NODE_AIO", Localizable.StrAnalogue_OIndex_, "DeviceInfo", "NODE_AIO", () => instance.NodeIndecesConfig.NODE_AIO, v => SetValue(v, i => instance.NodeIndecesConfig.NODE_AIO = i), () => instance.NodeIndecesConfig.NODE_AIO >= 8, instance.NodeIndecesConfig));

            // NODE_INDEX is added at most once: for the first module whose Rx or Tx PDO list has a
            // VR-mapped entry, after which the loop breaks. Its third delegate tests for an index
            // of 0 or more instead of 8.
            foreach (var moduleConfig in instance._configs)
            {
                if (moduleConfig != null && moduleConfig.Profile != null)
                {
                    if (moduleConfig.Profile.RxPDOEntries.FirstOrDefault(e => IsVRMappedEntry(e.Type)) != null ||
                        moduleConfig.Profile.TxPDOEntries.FirstOrDefault(e => IsVRMappedEntry(e.Type)) != null)
                    {
                        result.Add(new IntelligentDeviceInPlaceProperty("NODE_INDEX", Localizable.StrVRIndex_, "DeviceInfo", "NODE_INDEX", () => instance.NodeIndecesConfig.NODE_INDEX, v => SetValue(v, i => instance.NodeIndecesConfig.NODE_INDEX = i), () => instance.NodeIndecesConfig.NODE_INDEX >= 0, instance.NodeIndecesConfig));
                        break;
                    }
                }
            }

            return result;
        }

        private static void SetValue(object value, Action<int> setProperty)
        {
            // The value is converted with ToString and parsed as an integer; null, empty or
            // non-integer text stores -1. For example, "12" stores 12, while "abc" or 3.5 stores
            // -1.
            var s = value != null ? value.ToString() : string.Empty;
            var n = -1;
            if (!string.IsNullOrEmpty(s) && int.TryParse(s, out n))
                setProperty(n);
            else
                setProperty(-1);
        }

        /// <summary>
        /// Signed and unsigned 16- and 32-bit types, plain and MAPPING_, count as VR-mapped; any
        /// other PDO type does not trigger NODE_INDEX.
        /// </summary>
        private static bool IsVRMappedEntry(PDOType_e e)
        {
            return e == PDOType_e.UINT16 ||
              e == PDOType_e.MAPPING_INT32 ||
              e == PDOType_e.MAPPING_UINT16 ||
              e == PDOType_e.INT32 ||
              e == PDOType_e.INT16 ||
              e == PDOType_e.UINT32 ||

              e == PDOType_e.MAPPING_INT16;
        }

        /// <summary>
        /// Appends node-index parameters indexed by the device's slot and position. All of them are
        /// created with IsReadOnly true, so ExecuteCommands and StoreStartupConfig skip them.
        /// </summary>
        protected void AddNodeParameters(EtherCATDevice dev, IList<ProfileParameter> target, IOInfo_t config)
        {
            if (config.NumDigIn > 0 || config.NumDigOut > 0)
                target.Add(new ProfileParameter("NODE_IO", new int[] { dev.Slot, (int)dev.Position }, null, null, NodeIndecesConfig.NODE_IO >= 8 ? NodeIndecesConfig.NODE_IO.ToString() : "0", string.Format(Localizable.Str_0_DigitalI_OIndex, dev.ProductName), true));
            if (config.NumAnaIn > 0 || config.NumAnaOut > 0)
                target.Add(new ProfileParameter("NODE_AIO", new int[] { dev.Slot, (int)dev.Position }, null, null, NodeIndecesConfig.NODE_AIO >= 8 ? NodeIndecesConfig.NODE_AIO.ToString() : "0", string.Format(Localizable.Str_0_AnalogueI_OIndex, dev.ProductName), true));

            // Uses the same test as DevicePropertiesFromProfile, so NODE_INDEX appears here
            // exactly when the editable property exists. Its value is written unchanged, so -1
            // from SetValue appears as "-1".
            foreach (var moduleConfig in _configs)
            {
                if (moduleConfig == null || moduleConfig.Profile == null)
                    continue;
                if (moduleConfig.Profile.RxPDOEntries.FirstOrDefault(e => IsVRMappedEntry(e.Type)) != null ||
                    moduleConfig.Profile.TxPDOEntries.FirstOrDefault(e => IsVRMappedEntry(e.Type)) != null)
                {
                    target.Add(new ProfileParameter("NODE_INDEX", new int[] { dev.Slot, (int)dev.Position }, null, null, NodeIndecesConfig.NODE_INDEX.ToString(), string.Format(Localizable.Str_0_VRMappingIndex, dev.ProductName), true));
                    break;
                }
            }
        }

        /// <summary>
        /// An immutable description of one parameter assignment. Name with Indeces names the
        /// parameter, and Modifier with ModifierIndeces is an optional qualifier after it.
        /// </summary>
        protected class ProfileParameter
        {
            public readonly string Name;
            public readonly int[] Indeces;
            public readonly string Modifier;
            public readonly int[] ModifierIndeces;
            public readonly string Value;
            public readonly string Comment;
            public readonly bool IsReadOnly;

            public ProfileParameter(string name, int[] indeces, string modifier, int[] modifierIndeces, string value, string comment, bool isReadOnly)
            {
                Name = name;
                Indeces = indeces;
                Modifier = modifier;
                ModifierIndeces = modifierIndeces;
                Value = value;
                Comment = comment;
                IsReadOnly = isReadOnly;
            }

            private static string FormatParameter(string name, int[] indeces)
            {
                // With no indices the bare name is returned, so a null Modifier with null
                // ModifierIndeces makes FullModifier null.
                if (indeces == null || indeces.Length == 0)
                    return name;

                // Indices are joined with ", " inside parentheses, so "AXIS" with {3} becomes
                // "AXIS(3)".
                return string.Format("{0}({1})", name, EnumerableToStringFormatter.Format(indeces, ", "));
            }

            public string LeftSideExpression
            {
                get
                {
                    // For example, DRIVE_MODE with Modifier "AXIS" and ModifierIndeces {3} gives
                    // "DRIVE_MODE AXIS(3)". An empty Modifier, as used by NODE_PROFILE, gives the
                    // full name alone.
                    if (string.IsNullOrEmpty(Modifier))
                        return FullName;
                    else
                        return string.Format("{0} {1}", FullName, FullModifier);
                }
            }

            public string FullName { get { return FormatParameter(Name, Indeces); } }
            public string FullModifier { get { return FormatParameter(Modifier, ModifierIndeces); } }
        }

        /// <summary>
        /// Runs on a worker thread through CancelableOperation and sends commands in list order.
        /// Cancellation is checked before each one, and read-only commands are skipped. The first
        /// failed set stops the rest with an ApplicationException; nothing here undoes the sets
        /// already made.
        /// </summary>
        protected void ExecuteCommands(IEnumerable<ProfileParameter> commands, IController controller)
        {
            SharedLibrary.CancelableOperation.ExecuteInThread(oc =>
                {
                    foreach (var c in commands)
                    {
                        oc.CheckForCancelAndThrow();
                        if (!c.IsReadOnly)
                            if (!SystemVariable.ExecuteSet(controller.CommandQueue, c.LeftSideExpression, c.Value, oc))
                                throw new ApplicationException(oc.ErrorStringOrCancelReason());
                    }
                }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Requires a project in project mode. Writable parameters that already exist are updated
        /// only where value or comment differ; missing ones are requested and filled in. The file
        /// is saved only if something changed.
        /// </summary>
        protected void StoreStartupConfig(IEnumerable<ProfileParameter> commands, IProject project)
        {
            if (project == null || !project.IsProject)
                throw new InvalidOperationException(Localizable.StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_);

            var editor = project.CreateConfigurationContext();
            var somethingChanged = false;

            foreach (var c in commands)
            {
                if (!c.IsReadOnly)
                {
                    var p = editor.FindParameter(c.FullName, c.FullModifier);
                    if (p != null)
                    {
                        // The comparison ignores case, so "Abc" against "ABC" is not treated as a
                        // change.
                        if (string.Compare(p.Value, c.Value, true) != 0)
                        {
                            somethingChanged = true;
                            p.Value = c.Value;
                        }
                        if (string.Compare(p.Comment, c.Comment, true) != 0)
                        {
                            somethingChanged = true;
                            p.Comment = c.Comment;
                        }
                    }
                    else
                    {
                        p = editor.RequestParameter(c.FullName, c.FullModifier);
                        if (p != null)
                        {
                            p.Value = c.Value;
                            p.Comment = c.Comment;
                        }
                        // This counts as a change even when RequestParameter returned null, so
                        // Save still runs.
                        somethingChanged = true;
                    }
                }
            }

            if (somethingChanged)
                editor.Save();
        }
    }

    /// <summary>
    /// A profile covering a single module config.
    /// </summary>
    internal class EtherCATDeviceProfile : EtherCATDeviceProfileBase
    {
        public EtherCATDeviceProfile(string displayName, EtherCATModuleProfileConfig config, NodeIndecesConfig nodeIndecesConfig)
            : base(displayName, new EtherCATModuleProfileConfig[] { config }, nodeIndecesConfig)
        { }

        /// <summary>
        /// All validation throws before ExecuteCommands, so an invalid configuration sends nothing
        /// to the controller.
        /// </summary>
        public override void Apply(IIntelligentDevice dev, IController controller, bool createStartupConfig)
        {
            var ecat = dev as EtherCATDevice;
            if (ecat == null)
                throw new ArgumentNullException(Localizable.StrInvalidDeviceSpecified);
            // This is null when the constructor received a null config, since the array then holds
            // a single null.
            var profile = _configs.FirstOrDefault();
            if (profile == null)
                throw new InvalidOperationException();

            var commands = new List<ProfileParameter>();

            AddNodeParameters(ecat, commands, profile.Profile.IOInfo);

            // Drive profiles set DRIVE_MODE and DRIVE_PROFILE on the configured axis index; other
            // profiles set NODE_PROFILE on the device's slot and position.
            if (profile.IsDriveProfile)
            {
                var axisConfig = profile.AxisIndexConfig;
                if (axisConfig == null)
                    throw new ArgumentException(Localizable.StrInvalidAxisConfiguration);
                if (!axisConfig.IsConfigured)
                    throw new ArgumentException(Localizable.StrAxisIndexNotSpecified);

                var drive_mode = AtypeToDRIVE_MODE(profile.AxisType);
                // A drive mode of 0, from AUTO or an unmapped axis type, sends only DRIVE_PROFILE.
                if (drive_mode > 0)
                    commands.Add(new ProfileParameter("DRIVE_MODE", null, "AXIS", new int[] { axisConfig.Index }, drive_mode.ToString(), string.Format(Localizable.Str_0_Mode_1_, ecat.ProductName, profile.AxisTypeText), false));
                commands.Add(new ProfileParameter("DRIVE_PROFILE", null, "AXIS", new int[] { axisConfig.Index }, profile.ProfileNo.ToString(), string.Format(Localizable.Str_0_Profile_1_, ecat.ProductName, profile.ProfileNo), false));
            }
            else
            {
                // The empty Modifier makes LeftSideExpression just the NODE_PROFILE name with its
                // slot and position indices.
                commands.Add(new ProfileParameter("NODE_PROFILE", new int[] { ecat.Slot, (int)ecat.Position }, string.Empty, null, profile.ProfileNo.ToString(), string.Format(Localizable.Str_0_Profile_1_, ecat.ProductName, profile.ProfileNo), false));
            }

            // Executing comes first, so if any set throws, the startup configuration is not
            // written.
            ExecuteCommands(commands, controller);

            if (createStartupConfig)
                StoreStartupConfig(commands, controller.MainWindow.Project);
        }
    }

    /// <summary>
    /// A profile spanning several module configs, each needing its own configured axis.
    /// </summary>
    internal class EtherCATModularDeviceProfile : EtherCATDeviceProfileBase
    {
        public EtherCATModularDeviceProfile(string displayName, IEnumerable<EtherCATModuleProfileConfig> config, NodeIndecesConfig nodeIndecesConfig)
            : base(displayName, config, nodeIndecesConfig)
        { }

        public override void Apply(IIntelligentDevice dev, IController controller, bool createStartupConfig)
        {
            var ecat = dev as EtherCATDevice;
            if (ecat == null)
                throw new ArgumentNullException(Localizable.StrInvalidDeviceSpecified);

            var commands = new List<ProfileParameter>();

            var config = _configs.FirstOrDefault();
            // Node parameters are derived from the first config's IO info only.
            AddNodeParameters(ecat, commands, config.Profile.IOInfo);

            // NODE_AXIS is added once, from the first non-null module's axis index, and is
            // read-only, so it is neither sent nor stored.
            bool first = true;
            foreach (var profile in _configs)
            {
                if (profile != null)
                {
                    var axisConfig = profile.AxisIndexConfig;
                    if (axisConfig == null)
                        throw new ArgumentException(Localizable.StrInvalidAxisConfiguration);
                    // Any non-null module without a configured axis aborts the whole Apply before
                    // anything is sent.
                    if (!axisConfig.IsConfigured)
                        throw new ArgumentException(Localizable.StrAxisIndexNotSpecified);

                    if (first)
                    {
                        commands.Add(new ProfileParameter("NODE_AXIS", new int[] { ecat.Slot, (int)ecat.Position }, null, null, axisConfig.Index.ToString(), Localizable.StrSetupAxisAddressing, true));
                        first = false;
                    }

                    var atype = profile.AxisType;
                    // A module without a positive axis type borrows the first config's type. For
                    // example, types 0x41 then 0 give drive mode 1 for both, while the comment
                    // text still uses each module's own AxisTypeText.
                    if (atype <= 0)
                        atype = _configs.First().AxisType;
                    var drive_mode = AtypeToDRIVE_MODE(atype);
                    if (drive_mode > 0)
                        commands.Add(new ProfileParameter("DRIVE_MODE", null, "AXIS", new int[] { axisConfig.Index }, drive_mode.ToString(), string.Format(Localizable.Str_0_Mode_1_, ecat.ProductName, profile.AxisTypeText), false));
                    commands.Add(new ProfileParameter("DRIVE_PROFILE", null, "AXIS", new int[] { axisConfig.Index }, profile.ProfileNo.ToString(), string.Format(Localizable.Str_0_Profile_1_, ecat.ProductName, profile.ProfileNo), false));
                }
            }

            // As in the single-module case, a failed set stops Apply before the startup
            // configuration is stored.
            ExecuteCommands(commands, controller);

            if (createStartupConfig)
                StoreStartupConfig(commands, controller.MainWindow.Project);
        }
    }
}
