/*
 * Models a drive's capture scope. It holds one shared ScopeConfig (channels, trigger and timing
 * settings), a sorted list of ScopeTargets built from the module's scope descriptors, and the most
 * recent ScopeCapture. Derived classes start and save captures. This base class persists settings
 * to and from XML through LoadConfiguration and StoreConfiguration. It also reads and writes
 * captured samples as binary, with an optional .mpds prefix holding the drive's vendor and product
 * IDs, or as CSV. Binary files begin with a header written by DoSaveHeader and read by
 * DoLoadScopeData, followed by per-sample values interleaved across channels, each padded to
 * channelSize bytes. Loading a file rewires Configuration's channels to matching targets and
 * returns a read-only snapshot of the settings with the samples.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.MathLib;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// Base for scope components. The constructor throws unless the module describes at least one
    /// usable target. Subclasses supply StartCapture, OfflineCapture and SaveCapture, and pass
    /// their own channel-slot count, per-step resolution and channel byte size to the protected
    /// file helpers.
    /// </summary>
    public abstract class Component_Scope : DriveComponent
    {
        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Scope"; }
        }

        /// <summary>
        /// Public constant of 1000 microseconds, kept separate from ScopeConfig's own field default
        /// of 125.
        /// </summary>
        public const Int32 DEFAULT_RESOLUTION_MICROSECONDS = 1000;

        #region Type definitions

        /// <summary>
        /// StoreConfiguration writes this through XAttribute, which renders the enum's name rather
        /// than its number.
        /// </summary>
        public enum TriggerMode
        {
            NoTrigger = 0,
            RisingEdge = 1,
            FallingEdge = 2,
            Change = 3,
            Error = 4,
            GreaterThanThreshold = 5,
            LesserThanThreshold = 6
        }

        /// <summary>
        /// Every test in this file uses the form (Capabilities &amp; X) == X. All sets the low
        /// eight bits, which covers every defined flag from 0x01 to 0x40.
        /// </summary>
        [Flags]
        public enum ScopeCapability
        {
            None = 0,
            CanSetNumSamples = 1,
            CanSetPreTrigger = 2,
            HasTriggerChannel = 4,
            CanChangeTriggerChannel = 8,
            EnableButton = 0x10,
            TransferCapturedData = 0x20,
            LimitedBufferSize = 0x40,
            All = 0xFF
        }

        /// <summary>
        /// Only Manual switches the channel's PlotSettings.IsAuto off; both Auto and Group leave it
        /// on.
        /// </summary>
        public enum ScalingMode
        {
            Auto,
            Group,
            Manual,
        }

        public enum CursorMode
        {
            Horizontal,
            Vertical
        }

        /// <summary>
        /// ScopeConfig stores this and passes it on to its read-only copies; this file makes no
        /// calls on it.
        /// </summary>
        public interface IScopeLoadCalculator
        {
            uint CalculateLoad(ScopeConfig config);
            uint GetMaxLoad(ScopeConfig config);
        }

        /// <summary>
        /// An addressable value a channel can record. Address is what saved configurations and
        /// capture files refer to when channels are restored. DisplayOrder defaults to
        /// uint.MaxValue, so targets without an explicit order sort after ordered ones.
        /// </summary>
        public class ScopeTarget : IAddressItem
        {
            #region IAddressItem Members

            public ScopeTarget(string displayName, uint address, paramDataType_t type,
                bool isHighAuthorityObject = false, string units = null, uint displayOrder = uint.MaxValue)
            {
                DisplayName = displayName;
                Address = address;
                DataType = type;
                IsHighAuthorityObject = isHighAuthorityObject;
                Units = units;
                DisplayOrder = displayOrder;
            }

            /// <summary>
            /// Created on the first AddChild, so a plain target keeps null here.
            /// </summary>
            private List<ScopeTarget> _children;

            public void AddChild(ScopeTarget target)
            {
                if (_children == null)
                {
                    _children = new List<ScopeTarget>();
                }
                _children.Add(target);
            }

            public string Units { get; private set; }
            public bool IsHighAuthorityObject { get; private set; }
            /// <summary>
            /// True only once at least one child has been added.
            /// </summary>
            public bool IsComplexTarget
            {
                get { return _children != null && _children.Any(); }
            }
            /// <summary>
            /// Returns null for a plain target, so check IsComplexTarget before enumerating.
            /// </summary>
            public IEnumerable<ScopeTarget> Children
            {
                get { return _children; }
            }

            #endregion

            public string DisplayName { get; private set; }
            public uint Address { get; private set; }
            public paramDataType_t DataType { get; private set; }
            public uint DisplayOrder { get; private set; }
        }

        /// <summary>
        /// One channel slot of the scope. Each setter raises change notifications only when the
        /// value actually changes, so rebinding the same value is silent.
        /// </summary>
        public class ScopeChannel : NotifyPropertyChangedBase
        {
            public ScopeChannel(string displayName, UInt32 index)
            {
                DisplayName = displayName;
                // Offsets the position by FirstChannelID, so index 2 gives ID 1002; the same ID is
                // handed to the channel's PlotScaleSetting.
                ID = FirstChannelID + index;
                // Created once per channel and never replaced; LoadConfiguration and
                // StoreConfiguration only change or read its contents.
                _plotSettings = new PlotScaleSetting(DisplayName, ID, "Auto", "Min", "Max");
            }

            public const UInt32 FirstChannelID = 1000;

            public string DisplayName { get; private set; }
            public readonly UInt32 ID;

            private ScopeTarget _scopeTarget;
            public ScopeTarget ScopeTarget
            {
                get { return _scopeTarget; }
                set
                {
                    // Compared by reference, so assigning the same target instance raises nothing.
                    // IsConfigured is derived from this field, so it is notified as well.
                    if (!ReferenceEquals(_scopeTarget, value))
                    {
                        _scopeTarget = value;
                        NotifyPropertyChanged("ScopeTarget");
                        NotifyPropertyChanged("IsConfigured");
                    }
                }
            }
            /// <summary>
            /// A channel counts as configured exactly when it has a target. The header and binary
            /// writers skip unconfigured channels, and the CSV writer leaves their cells empty.
            /// </summary>
            public Boolean IsConfigured
            {
                get { return _scopeTarget != null; }
            }

            /// <summary>
            /// New channels start visible; DoLoadScopeData forces loaded channels visible again.
            /// </summary>
            private bool _isVisible = true;
            public Boolean IsVisible
            {
                get { return _isVisible; }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        NotifyPropertyChanged("IsVisible");
                    }
                }
            }

            private ScalingMode _scalingMode = ScalingMode.Auto;
            public ScalingMode ScalingMode
            {
                get { return _scalingMode; }
                set
                {
                    if (_scalingMode != value)
                    {
                        _scalingMode = value;
                        NotifyPropertyChanged("ScalingMode");
                        // Keeps PlotSettings.IsAuto in step with the mode: Manual gives false, and
                        // Auto or Group give true. This runs only when the mode changes, which is
                        // why LoadConfiguration sets IsAuto again explicitly.
                        _plotSettings.IsAuto = value != ScalingMode.Manual;
                    }
                }
            }

            /// <summary>
            /// May stay null; StoreConfiguration writes an empty string in that case.
            /// </summary>
            private String _scalingGroup;
            public String ScalingGroup
            {
                get { return _scalingGroup; }
                set
                {
                    if (_scalingGroup != value)
                    {
                        _scalingGroup = value;
                        NotifyPropertyChanged("ScalingGroup");
                    }
                }
            }

            /// <summary>
            /// The reference is fixed at construction. Only its contents change, through FromXml in
            /// LoadConfiguration.
            /// </summary>
            private PlotScaleSetting _plotSettings;
            public PlotScaleSetting PlotSettings
            {
                get { return _plotSettings; }
            }

            /// <summary>
            /// Cursor state is kept only for display and round-trips through the channel's XML
            /// attributes.
            /// </summary>
            private Boolean _enableCursor;
            public Boolean EnableCursor
            {
                get { return _enableCursor; }
                set
                {
                    if (_enableCursor != value)
                    {
                        _enableCursor = value;
                        NotifyPropertyChanged("EnableCursor");
                    }
                }
            }

            private CursorMode _cursorMode;
            public CursorMode CursorMode
            {
                get { return _cursorMode; }
                set
                {
                    if (_cursorMode != value)
                    {
                        _cursorMode = value;
                        NotifyPropertyChanged("CursorMode");
                    }
                }
            }
            /// <summary>
            /// The two cursor positions are compared with exact double inequality, so any different
            /// value raises a notification.
            /// </summary>
            private double _cursorT1;
            public double Cursor1
            {
                get { return _cursorT1; }
                set
                {
                    if (_cursorT1 != value)
                    {
                        _cursorT1 = value;
                        NotifyPropertyChanged("Cursor1");
                    }
                }
            }

            private double _cursorT2;
            public double Cursor2
            {
                get { return _cursorT2; }
                set
                {
                    if (_cursorT2 != value)
                    {
                        _cursorT2 = value;
                        NotifyPropertyChanged("Cursor2");
                    }
                }
            }

            /// <summary>
            /// New channels start with automatic label placement; LabelPosX and LabelPosY are
            /// stored regardless.
            /// </summary>
            private bool _autoLabelPosition = true;
            public Boolean AutoLabelPosition
            {
                get { return _autoLabelPosition; }
                set
                {
                    if (_autoLabelPosition != value)
                    {
                        _autoLabelPosition = value;
                        NotifyPropertyChanged("AutoLabelPosition");
                    }
                }
            }

            private double _labelPosX;
            public double LabelPosX
            {
                get { return _labelPosX; }
                set
                {
                    if (_labelPosX != value)
                    {
                        _labelPosX = value;
                        NotifyPropertyChanged("LabelPosX");
                    }
                }
            }

            private double _labelPosY;
            public double LabelPosY
            {
                get { return _labelPosY; }
                set
                {
                    if (_labelPosY != value)
                    {
                        _labelPosY = value;
                        NotifyPropertyChanged("LabelPosY");
                    }
                }
            }

        }

        /// <summary>
        /// Settings shared by all channels. Every trigger and timing setter throws
        /// InvalidOperationException when the instance is read-only. Capability bits additionally
        /// gate TriggerChannel, which throws, and NumSamples, which silently ignores the change.
        /// </summary>
        public class ScopeConfig : NotifyPropertyChangedBase
        {
            /// <summary>
            /// Leaves the trigger and timing fields at their initial values: TriggerChannel 0,
            /// PreTriggerCount 0, resolution 125 µs, threshold "0", TriggerMode NoTrigger,
            /// NumSamples 0, and writable.
            /// </summary>
            public ScopeConfig(IEnumerable<ScopeChannel> channels, IEnumerable<TriggerMode> supportedTriggerModes,
                IEnumerable<int> supportedTriggerChannels, ScopeCapability capabilities, IScopeLoadCalculator scopeLoadCalculator)
            {
                Channels = channels;
                SupportedTriggerModes = supportedTriggerModes;
                SupportedTriggerChannels = supportedTriggerChannels;
                Capabilities = capabilities;
                _loadCalculator = scopeLoadCalculator;
            }
            /// <summary>
            /// Assigns the backing fields directly, bypassing the setters. Read-only, capability
            /// and supported-channel checks therefore do not apply to these arguments. The
            /// resolutionMs argument is stored as microseconds.
            /// </summary>
            public ScopeConfig(IEnumerable<ScopeChannel> channels, IEnumerable<TriggerMode> supportedTriggerModes,
                IEnumerable<int> supportedTriggerChannels, int triggerChannel, uint preTriggerCount, uint resolutionMs,
                string triggerThreshold, TriggerMode triggerMode, uint numSamples, ScopeCapability capabilities, bool isReadOnly, IScopeLoadCalculator scopeLoadCalculator)

                : this(channels, supportedTriggerModes, supportedTriggerChannels, capabilities, scopeLoadCalculator)
            {
                _isReadOnly = isReadOnly;
                _triggerChannel = triggerChannel;
                _preTriggerCount = preTriggerCount;
                _resolutionMicroSeconds = resolutionMs;
                _triggerThreshold = triggerThreshold;
                _triggerMode = triggerMode;
                _numSamples = numSamples;
            }

            /// <summary>
            /// Freezes the scalar settings but passes the same Channels sequence, so the copy still
            /// sees later target changes on those channel objects. DoLoadScopeData uses this to
            /// pair loaded samples with their settings, substituting the file's sample count.
            /// </summary>
            public ScopeConfig ReadOnlyCopy(uint numSamples)
            {
                return new ScopeConfig(Channels, SupportedTriggerModes,
                    SupportedTriggerChannels, TriggerChannel,
                    PreTriggerCount, ResolutionMicroSeconds, TriggerThreshold, TriggerMode,
                    numSamples, Capabilities, true /*ReadOnly*/, LoadCalculator);
            }

            public ScopeCapability Capabilities { get; private set; }
            public IScopeLoadCalculator LoadCalculator { get { return _loadCalculator; } }

            private bool _isReadOnly;
            public bool IsReadOnly { get { return _isReadOnly; } }

            #region Channels

            #region Management
            /// <summary>
            /// Stored as given and re-walked by ElementAt, Count and ToList throughout the file, so
            /// those calls observe whatever the sequence yields at that moment.
            /// </summary>
            public IEnumerable<ScopeChannel> Channels { get; private set; }
            #endregion

            #region Trigger

            public IEnumerable<int> SupportedTriggerChannels { get; private set; }

            private int _triggerChannel;
            /// <summary>
            /// Zero-based index into Channels, where a negative value means no trigger channel. The
            /// checks run in a fixed order: read-only first, then membership in
            /// SupportedTriggerChannels for non-negative values, then the capability. For example,
            /// 5 not in the supported list throws ArgumentException even when the capability is
            /// missing.
            /// </summary>
            public int TriggerChannel
            {
                get { return _triggerChannel; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrChannelIsRead_only);
                    }
                    // Negative values skip the membership test, so -1 is accepted as "none"
                    // whatever the supported list holds.
                    if ((value >= 0) && (!SupportedTriggerChannels.Contains(value)))
                    {
                        throw new ArgumentException(string.Format(Localizable.StrTriggerChannel_0_IsNotSupported, value));
                    }
                    // Applies even when the value is unchanged or negative, so without
                    // CanChangeTriggerChannel every set throws. This is why callers test the
                    // capability first.
                    if ((Capabilities & ScopeCapability.CanChangeTriggerChannel) != ScopeCapability.CanChangeTriggerChannel)
                    {
                        throw new InvalidOperationException(Localizable.StrChaningTriggerChannelNotSupported);

                    }
                    if (_triggerChannel != value)
                    {
                        _triggerChannel = value;
                        NotifyPropertyChanged("TriggerChannel");
                    }
                }
            }

            /// <summary>
            /// No range check here. DoSaveHeader casts it to ushort, so only the low 16 bits reach
            /// a binary file.
            /// </summary>
            private uint _preTriggerCount;
            public uint PreTriggerCount
            {
                get { return _preTriggerCount; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrConfigurationIsRead_only);
                    }
                    if (_preTriggerCount != value)
                    {
                        _preTriggerCount = value;
                        NotifyPropertyChanged("PreTriggerCount");
                    }
                }
            }

            /// <summary>
            /// No range check. DoSaveHeader divides it by the per-step resolution, so a value that
            /// is not a multiple is truncated to whole steps.
            /// </summary>
            private uint _resolutionMicroSeconds = 125;
            public uint ResolutionMicroSeconds
            {
                get { return _resolutionMicroSeconds; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrConfigurationIsRead_only);
                    }
                    if (_resolutionMicroSeconds != value)
                    {
                        _resolutionMicroSeconds = value;
                        NotifyPropertyChanged("ResolutionMicroSeconds");
                    }
                }
            }

            /// <summary>
            /// Held as text; DoSaveHeader parses it with float.Parse, so it must be numeric in the
            /// current culture for binary saving to work.
            /// </summary>
            private string _triggerThreshold = "0";
            public string TriggerThreshold
            {
                get { return _triggerThreshold; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrConfigurationIsRead_only);
                    }
                    if (_triggerThreshold != value)
                    {
                        _triggerThreshold = value;
                        NotifyPropertyChanged("TriggerThreshold");
                    }
                }
            }

            private TriggerMode _triggerMode;
            public TriggerMode TriggerMode
            {
                get { return _triggerMode; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrConfigurationIsRead_only);
                    }
                    if (_triggerMode != value)
                    {
                        _triggerMode = value;
                        NotifyPropertyChanged("TriggerMode");
                    }
                }
            }

            public IEnumerable<TriggerMode> SupportedTriggerModes { get; private set; }

            #endregion

            #region Timing

            /// <summary>
            /// Unlike the other settings, a missing CanSetNumSamples capability drops the change
            /// silently with no exception. Read-only still throws first.
            /// </summary>
            private uint _numSamples;
            public uint NumSamples
            {
                get { return _numSamples; }
                set
                {
                    if (this.IsReadOnly)
                    {
                        throw new InvalidOperationException(Localizable.StrConfigurationIsRead_only);
                    }
                    if ((_numSamples != value) &&
                        ((Capabilities & ScopeCapability.CanSetNumSamples) == ScopeCapability.CanSetNumSamples))
                    {
                        _numSamples = value;
                        NotifyPropertyChanged("NumSamples");
                    }
                }
            }

            private IScopeLoadCalculator _loadCalculator;
            #endregion
            #endregion
        }

        /// <summary>
        /// Pairs a settings snapshot with a flat sample array. In the array, the value for channel
        /// slot w at sample k sits at k * maxChannelsNum + w, following the stride DoLoadScopeData
        /// uses.
        /// </summary>
        public class ScopeCapture
        {
            public ScopeCapture(ScopeConfig config, Double[] data)
            {
                Config = config; Data = data;
            }

            public ScopeConfig Config { get; private set; }
            public Double[] Data { get; private set; }
        }

        /// <summary>
        /// Type codes stored in binary scope files, numbered from 1. Unused channel slots are
        /// written as 0, which has no member, so a configured channel with code 0 falls to the
        /// default branches and throws.
        /// </summary>
        private enum RawDataType
        {
            unsigned_char = 1,
            @char,
            unsigned_int16,
            int16,
            unsigned_int32,
            int32,
            @float,
            @double,
            int64,
            uint64,
        }

        #endregion

        /// <summary>
        /// The single settings instance for this component. Loading from XML or from a file
        /// overwrites its values in place rather than replacing it.
        /// </summary>
        public readonly ScopeConfig Configuration;

        /// <summary>
        /// The four panel flags are pure UI state; they are only persisted through the
        /// PanelsSettings element of the XML configuration.
        /// </summary>
        private bool _isMovePanelExapnded = true;
        public bool IsMovePanelExapnded
        {
            get { return _isMovePanelExapnded; }
            set
            {
                if (_isMovePanelExapnded != value)
                {
                    _isMovePanelExapnded = value;
                    NotifyPropertyChanged("IsMovePanelExapnded");
                }
            }
        }

        private bool _isMovePanelAutoHidden = false;
        public bool IsMovePanelAutoHidden
        {
            get { return _isMovePanelAutoHidden; }
            set
            {
                if (_isMovePanelAutoHidden != value)
                {
                    _isMovePanelAutoHidden = value;
                    NotifyPropertyChanged("IsMovePanelAutoHidden");
                }
            }
        }

        private bool _isConfigurationPanelExapnded = true;
        public bool IsConfigurationPanelExapnded
        {
            get { return _isConfigurationPanelExapnded; }
            set
            {
                if (_isConfigurationPanelExapnded != value)
                {
                    _isConfigurationPanelExapnded = value;
                    NotifyPropertyChanged("IsConfigurationPanelExapnded");
                }
            }
        }

        private bool _isConfigurationPanelAutoHidden = false;
        public bool IsConfigurationPanelAutoHidden
        {
            get { return _isConfigurationPanelAutoHidden; }
            set
            {
                if (_isConfigurationPanelAutoHidden != value)
                {
                    _isConfigurationPanelAutoHidden = value;
                    NotifyPropertyChanged("IsConfigurationPanelAutoHidden");
                }
            }
        }

        /// <summary>
        /// Set by derived classes after a capture. Every save routine throws
        /// InvalidOperationException while it is null. Notifies only when a different instance is
        /// assigned.
        /// </summary>
        private ScopeCapture _lastCapture;
        public ScopeCapture LastCapture
        {
            get { return _lastCapture; }
            protected set
            {
                if (!ReferenceEquals(_lastCapture, value))
                {
                    _lastCapture = value;
                    NotifyPropertyChanged("LastCapture");
                }
            }
        }

        public abstract IFunction StartCapture(bool downloadLastCaptureOnly);
        public abstract void OfflineCapture(String fileName);
        public abstract void SaveCapture(String fileName);

        #region Targets
        /// <summary>
        /// Sorted once at the end of the constructor. Targets that AddTarget appends later, from
        /// DoLoadScopeData, land at the end without re-sorting.
        /// </summary>
        private ObservableCollectionEx<ScopeTarget> _scopeTargets = new ObservableCollectionEx<ScopeTarget>();
        public IEnumerable<ScopeTarget> ScopeTargets
        {
            get { return _scopeTargets; }
        }

        /// <summary>
        /// Builds targets in two passes. The first adds plain descriptors that carry their own
        /// address. The second builds composite targets from descriptors without an address,
        /// gathering sub-parameters that share the same number. The constructor throws
        /// ArgumentException if neither pass produced a target, and otherwise sorts the list.
        /// </summary>
        public Component_Scope(Module module, ScopeConfig configuration)
            : base(Localizable.StrScope, module, 0, null)
        {
            this.Configuration = configuration;
            foreach (var st in module.ModuleData.ScopeDescriptors)
            {
                if (!st.isSubParameter && st.canOpenAddressInfo != null)
                {
                    // A descriptor order of 0 is mapped to uint.MaxValue, so unordered targets
                    // sort after every ordered one.
                    AddTarget(new ScopeTarget(st.name, st.canOpenAddressInfo.index, st.dataType, st.isAdvancedParameter, st.units, st.order == 0 ? UInt32.MaxValue : st.order));
                }
            }

            foreach (var scopeTarget in module.ModuleData.ScopeDescriptors)
            {
                if (!scopeTarget.isSubParameter && scopeTarget.canOpenAddressInfo == null)
                {
                    // Sub-parameters share the parent's number. Ordering by index decides which
                    // one supplies the composite's address and the order of its children.
                    var parameters = module.ModuleData.ScopeDescriptors.Where(cd => cd.number == scopeTarget.number && cd.isSubParameter).OrderBy(p => { return p.index; });
                    // The composite is skipped entirely unless its lowest-index sub-parameter has
                    // an address, even if later ones do. The composite's own address is that first
                    // sub-parameter's address.
                    if (parameters.Any() && parameters.First().canOpenAddressInfo != null)
                    {
                        var complex = new ScopeTarget(scopeTarget.name, parameters.First().canOpenAddressInfo.index, scopeTarget.dataType, scopeTarget.isAdvancedParameter, scopeTarget.units, scopeTarget.order == 0 ? UInt32.MaxValue : scopeTarget.order);
                        foreach (var p in parameters)
                        {
                            if (p.canOpenAddressInfo != null)
                            {
                                // Children always get uint.MaxValue as their order and inherit the
                                // parent's advanced flag, not their own.
                                complex.AddChild(new ScopeTarget(p.name, p.canOpenAddressInfo.index, p.dataType, scopeTarget.isAdvancedParameter, p.units, UInt32.MaxValue));
                            }
                        }
                        if (complex.IsComplexTarget)
                        {
                            AddTarget(complex);
                        }
                    }
                }
            }

            // Throws only after both passes, so a module with only composite descriptors is still
            // accepted when one of them qualifies.
            if (!_scopeTargets.Any())
            {
                throw new ArgumentException(Localizable.StrMissingScopeConfiguration);
            }

            _scopeTargets.Sort(DoSortScopeTargets);
        }

        /// <summary>
        /// Sorts by DisplayOrder and then by Address. For example, (3, 0x2000) and (3, 0x1000) put
        /// the second first, and anything with order 3 precedes an unordered target at
        /// uint.MaxValue.
        /// </summary>
        private static int DoSortScopeTargets(ScopeTarget a, ScopeTarget b)
        {
            if (a.DisplayOrder != b.DisplayOrder)
                return a.DisplayOrder.CompareTo(b.DisplayOrder);
            return a.Address.CompareTo(b.Address);
        }

        /// <summary>
        /// Returns its argument so callers can add and use a target in one expression, as in the ??
        /// fallback in DoLoadScopeData.
        /// </summary>
        protected ScopeTarget AddTarget(ScopeTarget target)
        {
            _scopeTargets.Add(target);
            return target;
        }
        #endregion
        #region IModuleVisitorAcceptor Members
        /// <summary>
        /// Double dispatch: the compiler picks the visitor's Visit overload for Component_Scope
        /// here.
        /// </summary>
        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            return visitor.Visit(this);
        }
        #endregion
        #region Loading / Storing
        /// <summary>
        /// Does nothing without a Scope element. Panel flags change only when PanelsSettings
        /// exists; a missing MovePanel or ConfigurationPanel element resets that panel to expanded
        /// and not auto-hidden. Missing attributes fall back to the current values. Every
        /// Configuration setter here throws if Configuration is read-only.
        /// </summary>
        public void LoadConfiguration(System.Xml.Linq.XElement content)
        {
            var scopeElement = content.Element("Scope");
            if (scopeElement != null)
            {
                var panelsSettingsElement = scopeElement.Element("PanelsSettings");
                if (panelsSettingsElement != null)
                {
                    var movePanelElement = panelsSettingsElement.Element("MovePanel");
                    IsMovePanelExapnded = movePanelElement != null ? movePanelElement.GetAttributeValueOrDefault<bool>("IsExpanded", true) : true;
                    IsMovePanelAutoHidden = movePanelElement != null ? movePanelElement.GetAttributeValueOrDefault<bool>("AutoHide", false) : false;

                    var configurationPanelElement = panelsSettingsElement.Element("ConfigurationPanel");
                    IsConfigurationPanelExapnded = configurationPanelElement != null ? configurationPanelElement.GetAttributeValueOrDefault<bool>("IsExpanded", true) : true;
                    IsConfigurationPanelAutoHidden = configurationPanelElement != null ? configurationPanelElement.GetAttributeValueOrDefault<bool>("AutoHide", false) : false;
                }

                // Clears every channel's target first, so channels with no usable Address
                // attribute, or beyond the stored Channel elements, end up unconfigured.
                foreach (var ch in Configuration.Channels)
                {
                    ch.ScopeTarget = null;
                }
                // Goes through the setter, so the stored sample count is ignored when
                // CanSetNumSamples is not set.
                Configuration.NumSamples = scopeElement.GetAttributeValueOrDefault<UInt32>("NumSamples", Configuration.NumSamples);
                Configuration.ResolutionMicroSeconds = scopeElement.GetAttributeValueOrDefault<UInt32>("Resolution", Configuration.ResolutionMicroSeconds);
                Configuration.TriggerThreshold = scopeElement.GetAttributeValueOrDefault<String>("TriggerValue", Configuration.TriggerThreshold);
                Configuration.TriggerMode = scopeElement.GetAttributeValueOrDefault<TriggerMode>("TriggerMode", Configuration.TriggerMode);
                Configuration.PreTriggerCount = scopeElement.GetAttributeValueOrDefault<UInt32>("PreTrigger", Configuration.PreTriggerCount);
                // Resets to "no trigger channel" before reading channels, so if no Channel element
                // is flagged the trigger channel stays -1. Guarded because the setter throws
                // without the capability.
                if ((Configuration.Capabilities & ScopeCapability.CanChangeTriggerChannel) == ScopeCapability.CanChangeTriggerChannel)
                {
                    Configuration.TriggerChannel = -1;
                }
                var channels = scopeElement.Element("Channels");
                if (channels != null)
                {
                    int i = 0;
                    foreach (var ch in channels.Elements("Channel"))
                    {
                        // XML Channel elements map to Configuration channels by position, not by
                        // ID.
                        var scopeChannel = Configuration.Channels.ElementAt(i);

                        var addressString = ch.GetAttributeValueOrDefault<String>("Address", string.Empty);
                        UInt32 addressValue = 0;
                        // StoreConfiguration writes the address as decimal text. An empty or
                        // unparsable value leaves the channel unconfigured. A known address reuses
                        // its target. An unknown one, such as 4660, gets a fresh target named
                        // "0x1234" with signed_int type that is not added to ScopeTargets.
                        if (!string.IsNullOrEmpty(addressString) && UInt32.TryParse(addressString, out addressValue))
                        {
                            scopeChannel.ScopeTarget = ScopeTargets.FirstOrDefault(t => t.Address == addressValue) ??
                                new ScopeTarget(
                                    String.Format("0x{0:X4}", addressValue),
                                    addressValue, paramDataType_t.signed_int);
                        }

                        scopeChannel.IsVisible = ch.GetAttributeValueOrDefault<bool>("IsVisible", scopeChannel.IsVisible);
                        if ((Configuration.Capabilities & ScopeCapability.CanChangeTriggerChannel) == ScopeCapability.CanChangeTriggerChannel)
                        {
                            // If several Channel elements are flagged, the last one wins. The
                            // setter may still throw if that index is not in
                            // SupportedTriggerChannels.
                            if (ch.GetAttributeValueOrDefault<bool>("TriggerChannel", false))
                            {
                                Configuration.TriggerChannel = i;
                            }
                        }

                        // FromXml runs before ScalingMode is applied. The explicit IsAuto
                        // assignment after it keeps IsAuto matching ScalingMode even when the mode
                        // did not change and its setter therefore did nothing.
                        scopeChannel.PlotSettings.FromXml(ch);
                        scopeChannel.ScalingMode = ch.GetAttributeValueOrDefault<ScalingMode>("ScalingMode", scopeChannel.ScalingMode);
                        scopeChannel.ScalingGroup = ch.GetAttributeValueOrDefault<String>("ScalingGroup", scopeChannel.ScalingGroup);
                        scopeChannel.PlotSettings.IsAuto = scopeChannel.ScalingMode != ScalingMode.Manual;
                        scopeChannel.EnableCursor = ch.GetAttributeValueOrDefault<bool>("EnableCursor", scopeChannel.EnableCursor);
                        scopeChannel.CursorMode = ch.GetAttributeValueOrDefault<CursorMode>("CursorMode", scopeChannel.CursorMode);
                        scopeChannel.Cursor1 = ch.GetAttributeValueOrDefault<double>("Cursor1", scopeChannel.Cursor1);
                        scopeChannel.Cursor2 = ch.GetAttributeValueOrDefault<double>("Cursor2", scopeChannel.Cursor2);
                        scopeChannel.AutoLabelPosition = ch.GetAttributeValueOrDefault<Boolean>("AutoPosition", scopeChannel.AutoLabelPosition);
                        scopeChannel.LabelPosX = ch.GetAttributeValueOrDefault<double>("LabelX", scopeChannel.LabelPosX);
                        scopeChannel.LabelPosY = ch.GetAttributeValueOrDefault<double>("LabelY", scopeChannel.LabelPosY);

                        // Stops once every channel has been filled, so extra Channel elements are
                        // ignored instead of making ElementAt throw.
                        ++i;
                        if (i >= Configuration.Channels.Count())
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of LoadConfiguration; attribute names must stay identical on both sides. The
        /// trigger channel is not stored as a number but as a TriggerChannel flag on each channel.
        /// Only the channel whose position equals Configuration.TriggerChannel is flagged, so -1
        /// flags none.
        /// </summary>
        public System.Xml.Linq.XElement StoreConfiguration()
        {
            return new System.Xml.Linq.XElement("Scope",
                            new System.Xml.Linq.XAttribute("NumSamples", Configuration.NumSamples),
                            new System.Xml.Linq.XAttribute("Resolution", Configuration.ResolutionMicroSeconds),
                            new System.Xml.Linq.XAttribute("TriggerValue", Configuration.TriggerThreshold),
                            new System.Xml.Linq.XAttribute("TriggerMode", Configuration.TriggerMode),
                            new System.Xml.Linq.XAttribute("PreTrigger", Configuration.PreTriggerCount),
                            new System.Xml.Linq.XElement("PanelsSettings",
                                new System.Xml.Linq.XElement("MovePanel",
                                    new System.Xml.Linq.XAttribute("IsExpanded", IsMovePanelExapnded),
                                    new System.Xml.Linq.XAttribute("AutoHide", IsMovePanelAutoHidden)),
                                new System.Xml.Linq.XElement("ConfigurationPanel",
                                    new System.Xml.Linq.XAttribute("IsExpanded", IsConfigurationPanelExapnded),
                                    new System.Xml.Linq.XAttribute("AutoHide", IsConfigurationPanelAutoHidden))
                                ),
                            new System.Xml.Linq.XElement("Channels",
                                Configuration.Channels.Select(ch =>
                                {
                                    // PlotSettings.ToXml receives the prepared Channel element
                                    // plus the name "Channel", and its return value becomes the
                                    // stored element. IndexOf compares by reference against a
                                    // fresh list built for each channel.
                                    return ch.PlotSettings.ToXml(new System.Xml.Linq.XElement("Channel",
                                                new System.Xml.Linq.XAttribute("Address", ch.ScopeTarget != null ? ch.ScopeTarget.Address.ToString() : string.Empty),
                                                new System.Xml.Linq.XAttribute("TriggerChannel", Configuration.TriggerChannel == Configuration.Channels.ToList().IndexOf(ch)),
                                                new System.Xml.Linq.XAttribute("IsVisible", ch.IsVisible),
                                                new System.Xml.Linq.XAttribute("ScalingMode", ch.ScalingMode),
                                                new System.Xml.Linq.XAttribute("ScalingGroup", ch.ScalingGroup != null ? ch.ScalingGroup : string.Empty),
                                                new System.Xml.Linq.XAttribute("EnableCursor", ch.EnableCursor),
                                                new System.Xml.Linq.XAttribute("CursorMode", ch.CursorMode),
                                                new System.Xml.Linq.XAttribute("Cursor1", ch.Cursor1),
                                                new System.Xml.Linq.XAttribute("Cursor2", ch.Cursor2),
                                                new System.Xml.Linq.XAttribute("AutoPosition", ch.AutoLabelPosition),
                                                new System.Xml.Linq.XAttribute("LabelX", ch.LabelPosX),
                                                new System.Xml.Linq.XAttribute("LabelY", ch.LabelPosY)), "Channel");
                                })));
        }

        /// <summary>
        /// Opens the file for reading. For .mpds (any letter case), it first reads a prefix: vendor
        /// ID (uint32), product ID (uint32), firmware version (double) and channel-slot count
        /// (uint32). The IDs must match the drive's data or an ApplicationException is thrown. Any
        /// other extension is read as raw data, with the slot count taken as maxChannelsNum.
        /// </summary>
        protected ScopeCapture DoLoadFile(String fileName, ICommunicationsContext context,
            uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {
            using (FileStream str = File.OpenRead(fileName))
            using (BinaryReader reader = new BinaryReader(str))
            {
                uint dataMaxChannelsNum = maxChannelsNum;
                String extension = Path.GetExtension(fileName);

                if (string.Equals(extension, ".mpds", StringComparison.InvariantCultureIgnoreCase))
                {
                    UInt32 vendorID = reader.ReadUInt32();
                    UInt32 productID = reader.ReadUInt32();

                    if (vendorID != ((deviceData_t)Module.Drive.DriveData).vendorID ||
                        productID != ((deviceData_t)Module.Drive.DriveData).productID)
                    {
                        throw new ApplicationException(Localizable.StrScopeDataIsNotValidForThisDrive);
                    }

                    // Consuming these 8 bytes moves the stream to the slot count that follows.
                    Double firmVersion = reader.ReadDouble();

                    dataMaxChannelsNum = reader.ReadUInt32();
                }

                return DoLoadScopeData(reader, context, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize, dataMaxChannelsNum);
            }
        }

        /// <summary>
        /// Reads the data block. The header holds cc (uint32), sample count, pre-trigger count,
        /// resolution steps and 1-based trigger channel (four uint16), and threshold (float), 16
        /// bytes in all. Then come dataMaxChannelsNum uint16 addresses, the same number of uint16
        /// type codes, and finally ns × cc values of channelSize bytes each. The header values are
        /// then applied to Configuration.
        /// </summary>
        protected ScopeCapture DoLoadScopeData(BinaryReader reader, ICommunicationsContext context,
            uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize, uint dataMaxChannelsNum)
        {
            uint cc, ns;

            // Only the configured-channel count is limited by maxChannelsNum; a file with more is
            // rejected before anything else is read.
            cc = reader.ReadUInt32();
            if (cc > maxChannelsNum)
            {
                throw new ArgumentOutOfRangeException(string.Format(Localizable.StrNumberOfChannelsCanNotExceed_0_, maxChannelsNum));
            }

            // The sample count is 16 bits, so a file holds at most 65535 samples.
            ns = reader.ReadUInt16();

            ushort preTriggerCount = reader.ReadUInt16();
            ushort resolutionSteps = reader.ReadUInt16();
            ushort triggerChannel = reader.ReadUInt16();
            float triggerThreshold = reader.ReadSingle();

            // Both tables are sized by the file's slot count, which for .mpds comes from the
            // prefix and may differ from maxChannelsNum.
            var ChannelPar = new ushort[dataMaxChannelsNum];
            for (int i = 0; i < dataMaxChannelsNum; i++)
            {
                ChannelPar[i] = reader.ReadUInt16();
            }
            var ChannelType = new ushort[dataMaxChannelsNum];
            for (int i = 0; i < dataMaxChannelsNum; i++)
            {
                ChannelType[i] = reader.ReadUInt16();
            }

            // The buffer is sized by maxChannelsNum, not cc, so slots from cc upward stay 0. For
            // example, 8 slots, cc 3 and 100 samples give 800 doubles, with channel 2 of sample 10
            // at 10 * 8 + 2 = 82.
            double[] data = new double[maxChannelsNum * ns];
            int index = 0;

            for (uint k = 0; k < ns; k++)
            {
                for (uint w = 0; w < cc; w++)
                {
                    // Each value takes channelSize bytes, with padding first and the value in its
                    // low-order bytes last. For example, channelSize 4 with an int16 skips 2 bytes
                    // and then reads 2. BinaryReader reads little-endian.
                    switch ((RawDataType)ChannelType[w])
                    {
                        case RawDataType.unsigned_char:
                            reader.ReadBytes(channelSize - 1);
                            data[index + w] = reader.ReadByte();
                            break;
                        case RawDataType.@char:
                            reader.ReadBytes(channelSize - 1);
                            data[index + w] = reader.ReadSByte();
                            break;
                        case RawDataType.unsigned_int16:
                            reader.ReadBytes(channelSize - 2);
                            data[index + w] = reader.ReadUInt16();
                            break;
                        case RawDataType.int16:
                            reader.ReadBytes(channelSize - 2);
                            data[index + w] = reader.ReadInt16();
                            break;
                        case RawDataType.unsigned_int32:
                            // For 4-byte types, nothing is skipped when channelSize is exactly 4.
                            if (channelSize > 4)
                                reader.ReadBytes(channelSize - 4);
                            data[index + w] = reader.ReadUInt32();
                            break;
                        case RawDataType.int32:
                            if (channelSize > 4)
                                reader.ReadBytes(channelSize - 4);
                            data[index + w] = reader.ReadInt32();
                            break;
                        case RawDataType.@float:
                            if (channelSize > 4)
                                reader.ReadBytes(channelSize - 4);
                            data[index + w] = reader.ReadSingle();
                            break;
                        case RawDataType.@double:
                            // The 8-byte types require channelSize of at least 8 and are read
                            // without skipping any padding.
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            data[index + w] = (double)reader.ReadDouble();
                            break;
                        case RawDataType.int64:
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            data[index + w] = reader.ReadInt64();
                            break;
                        case RawDataType.uint64:
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            data[index + w] = reader.ReadUInt64();
                            break;
                        default:
                            throw new ApplicationException(Localizable.StrUnknownDataType);
                    }
                }
                // Moves to the next sample row using the full slot stride, keeping the k *
                // maxChannelsNum + w layout.
                index = index + (int)maxChannelsNum;
            }

            // Maps each configured channel's file type code to a parameter type for any target
            // that has to be created. With zero samples the loop above never runs, so an unknown
            // code is first rejected here.
            for (var i = 0; i < cc; ++i)
            {
                paramDataType_t channelType = unchecked((paramDataType_t)(-1));
                switch ((RawDataType)ChannelType[i])
                {
                    case RawDataType.unsigned_char:
                        channelType = paramDataType_t.unsigned_char;
                        break;
                    case RawDataType.@char:
                        channelType = paramDataType_t.signed_char;
                        break;
                    case RawDataType.unsigned_int16:
                        channelType = paramDataType_t.unsigned_short;
                        break;
                    case RawDataType.int16:
                        channelType = paramDataType_t.signed_short;
                        break;
                    case RawDataType.unsigned_int32:
                        channelType = paramDataType_t.unsigned_int;
                        break;
                    case RawDataType.int32:
                        channelType = paramDataType_t.signed_int;
                        break;
                    case RawDataType.@float:
                        channelType = paramDataType_t.real;
                        break;
                    case RawDataType.@double:
                        channelType = paramDataType_t.lreal;
                        break;
                    case RawDataType.int64:
                        channelType = paramDataType_t.signed_long_long;
                        break;
                    case RawDataType.uint64:
                        channelType = paramDataType_t.unsigned_long_long;
                        break;
                    default:
                        throw new ApplicationException(Localizable.StrUnknownDataType);
                }

                ScopeChannel ce = Configuration.Channels.ElementAt(i);
                // Matches by address. An unknown address gets a new target named in hex, for
                // example 0x1234, which is appended to ScopeTargets, so a later load of the same
                // file reuses it.
                var newTarget = ScopeTargets.FirstOrDefault(t => t.Address == ChannelPar[i]);
                ce.ScopeTarget =
                    newTarget ?? AddTarget(new ScopeTarget(String.Format("0x{0:X4}", ChannelPar[i]), ChannelPar[i], channelType));
                // Loaded channels are always made visible, whatever their earlier setting.
                ce.IsVisible = true;
            }
            // Clears the remaining slots so channels from an earlier setup are not left attached.
            // Configuration must expose at least maxChannelsNum channels for ElementAt here.
            for (int i = (int)cc; i < maxChannelsNum; ++i)
            {
                ScopeChannel ce = Configuration.Channels.ElementAt(i);
                ce.ScopeTarget = null;
            }

            if ((Configuration.Capabilities & ScopeCapability.CanChangeTriggerChannel) == ScopeCapability.CanChangeTriggerChannel)
            {
                // Converts the file's 1-based channel to the zero-based property. A stored 2
                // becomes 1, and 0 or a value past the channel count becomes -1. The setter still
                // throws for indices missing from SupportedTriggerChannels.
                Configuration.TriggerChannel = triggerChannel > 0 && triggerChannel <= Configuration.Channels.Count() ? triggerChannel - 1 : -1;
            }

            if ((Configuration.Capabilities & ScopeCapability.CanSetPreTrigger) == ScopeCapability.CanSetPreTrigger)
            {
                Configuration.PreTriggerCount = preTriggerCount;
            }

            // Resolution is stored in whole steps. For example, 8 steps at 125 µs per step give
            // 1000 µs.
            Configuration.ResolutionMicroSeconds = resolutionSteps * resolutionPerStepMicroSeconds;
            // When IsWholeValue treats the float as whole, its long value is written without
            // decimals, so 5.0 becomes "5". Otherwise the float's own ToString is used, for
            // example "2.5".
            Configuration.TriggerThreshold = ((double)triggerThreshold).IsWholeValue(double.Epsilon) ? ((long)((double)triggerThreshold).NearestWholeValue(double.Epsilon)).ToString() : triggerThreshold.ToString();
            // Configuration.NumSamples is updated only with the capability, but the returned
            // snapshot always carries the file's sample count.
            if ((Configuration.Capabilities & ScopeCapability.CanSetNumSamples) == ScopeCapability.CanSetNumSamples)
            {
                Configuration.NumSamples = ns;
            }

            return new ScopeCapture(Configuration.ReadOnlyCopy(ns), data);
        }

        /// <summary>
        /// Chooses the format from the extension, ignoring case: .CSV gives text and .mpds gives
        /// the prefixed binary. Any other extension, including none, gives the raw binary that
        /// DoLoadFile reads without a prefix. A null or empty name throws ArgumentException.
        /// </summary>
        protected void DoSaveFile(String fileName, uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {
            if (string.IsNullOrEmpty(fileName))
                throw new ArgumentException(Localizable.StrInvalidFileNameSpecified);

            string extension = Path.GetExtension(fileName);

            if (string.Compare(extension, ".CSV", StringComparison.InvariantCultureIgnoreCase) == 0)
                DoSaveTextFile(fileName, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize);
            else if (string.Compare(extension, ".mpds", StringComparison.InvariantCultureIgnoreCase) == 0)
                DoSaveMPBinaryFile(fileName, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize);
            else
                DoSaveBinaryFile(fileName, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize);
        }

        /// <summary>
        /// Writes the prefix that DoLoadFile expects, in the same order: vendor ID, product ID,
        /// firmware version as a double (0 when the drive data has none) and slot count. The shared
        /// data block follows.
        /// </summary>
        private void DoSaveMPBinaryFile(String fileName, uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {
            if (LastCapture == null)
            {
                throw new InvalidOperationException(Localizable.StrNoDataToStore);
            }

            using (FileStream str = File.OpenWrite(fileName))
            using (BinaryWriter writer = new BinaryWriter(str))
            {
                writer.Write(((deviceData_t)Module.Drive.DriveData).vendorID);
                writer.Write(((deviceData_t)Module.Drive.DriveData).productID);

                double fversion = 0;

                if (((deviceData_t)Module.Drive.DriveData).firmware_versionSpecified)
                    fversion = ((deviceData_t)Module.Drive.DriveData).firmware_version;

                writer.Write(fversion);

                // The slot count written equals maxChannelsNum, which DoSaveHeader also uses for
                // the address and type tables, so the loader's dataMaxChannelsNum matches them.
                writer.Write(maxChannelsNum);

                DoSaveBinaryData(writer, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize);
                writer.Flush();
                str.Flush();
            }
        }

        /// <summary>
        /// Writes only the data block. Loading it back requires the reader to assume maxChannelsNum
        /// slots.
        /// </summary>
        private void DoSaveBinaryFile(String fileName, uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {
            if (LastCapture == null)
            {
                throw new InvalidOperationException(Localizable.StrNoDataToStore);
            }

            using (FileStream str = File.OpenWrite(fileName))
            using (BinaryWriter writer = new BinaryWriter(str))
            {
                DoSaveBinaryData(writer, maxChannelsNum, resolutionPerStepMicroSeconds, channelSize);
                writer.Flush();
                str.Flush();
            }
        }

        /// <summary>
        /// Writes the header through DoSaveHeader, which fills ChannelType with the codes of the
        /// configured channels in order, followed by zeros. It then writes each sample's configured
        /// channels in order. index counts configured channels only, so ChannelType[index] lines up
        /// with channel w. Values are read at the loader's stride of i * maxChannelsNum + w and
        /// cast to the channel's type.
        /// </summary>
        private void DoSaveBinaryData(BinaryWriter writer, uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {

            var ChannelType = new ushort[maxChannelsNum];
            DoSaveHeader(this.LastCapture.Config, writer,
                    maxChannelsNum, resolutionPerStepMicroSeconds, channelSize, ChannelType);
            // Cast to 16 bits to match the sample count in the header.
            ushort ns = (ushort)this.LastCapture.Config.NumSamples;
            var channels = LastCapture.Config.Channels.ToList();
            // Source of the zero padding bytes. Write(buffer, 0, count) needs count of 8 or less,
            // so 1-byte types allow channelSize up to 9 before the write throws.
            byte[] dummyBytesArray = new byte[8];
            uint index = 0;
            for (int i = 0; i < ns; i++)
            {
                // Restarts per sample because ChannelType holds one code per configured channel,
                // not per sample.
                index = 0;
                for (int w = 0; w < maxChannelsNum; w++)
                {
                    if (!channels[w].IsConfigured)
                        continue;

                    switch ((RawDataType)ChannelType[index])
                    {
                        case RawDataType.unsigned_char:
                            writer.Write(dummyBytesArray, 0, channelSize - 1);
                            writer.Write((byte)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.@char:
                            writer.Write(dummyBytesArray, 0, channelSize - 1);
                            writer.Write((sbyte)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.unsigned_int16:
                            writer.Write(dummyBytesArray, 0, channelSize - 2);
                            writer.Write((ushort)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.int16:
                            writer.Write(dummyBytesArray, 0, channelSize - 2);
                            writer.Write((short)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.unsigned_int32:
                            if (channelSize > 4)
                                writer.Write(dummyBytesArray, 0, channelSize - 4);
                            writer.Write((uint)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.int32:
                            if (channelSize > 4)
                                writer.Write(dummyBytesArray, 0, channelSize - 4);
                            writer.Write((int)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.@float:
                            if (channelSize > 4)
                                writer.Write(dummyBytesArray, 0, channelSize - 4);
                            writer.Write((float)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.@double:
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            writer.Write((double)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.int64:
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            writer.Write((Int64)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        case RawDataType.uint64:
                            if (channelSize < 8)
                            {
                                throw new ArgumentException(Localizable.StrChannelSizeIsLessThan64Bits);
                            }
                            writer.Write((UInt64)LastCapture.Data[i * maxChannelsNum + w]);
                            break;
                        default:
                            throw new ApplicationException(Localizable.StrUnknownDataType);
                    }
                    ++index;
                }
            }
        }

        /// <summary>
        /// Writes CSV with a header row of the localized time label and channel names, left empty
        /// for unconfigured channels. Each following row holds the time in microseconds and then
        /// the values. Columns stop at the last configured channel, and unconfigured channels
        /// before it leave empty cells. File.CreateText replaces any existing file.
        /// </summary>
        private void DoSaveTextFile(String fileName, uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize)
        {
            if (LastCapture == null)
            {
                throw new InvalidOperationException(Localizable.StrNoDataToStore);
            }

            using (StreamWriter writer = File.CreateText(fileName))
            {
                var channels = LastCapture.Config.Channels.ToList();
                UInt32 cc = (UInt32)channels.Count;
                UInt32 ns = LastCapture.Config.NumSamples;
                uint res = LastCapture.Config.ResolutionMicroSeconds;
                double[] data = LastCapture.Data;

                // Row count is the smaller of ns × cc and data length / cc. For example, 4
                // channels, ns 100 and 400 doubles give min(400, 100) = 100 rows.
                ns = Math.Min(ns * cc, (uint)(data.Length / (float)cc));

                // Ends as the highest index of a configured channel. It stays 0 when none are
                // configured, so column 0 is still emitted, empty.
                int cc_count = 0;
                for (int w = 0; w < cc; w++)
                {
                    if (channels[w].IsConfigured)
                        cc_count = w;
                }
                writer.Write(Localizable.StrTime); writer.Write(",");
                // Unconfigured channels contribute an empty name, so the header keeps one column
                // per channel.
                writer.WriteLine(channels.Format(",", ch => ch.IsConfigured ? ch.ScopeTarget.DisplayName : string.Empty));
                StringBuilder b = new StringBuilder(256);
                for (uint k = 0; k < ns; k++)
                {
                    // Time grows by the resolution per row. At 125 µs the rows read 0, 125, 250
                    // and so on. StringBuilder.Append formats doubles with the current culture.
                    double time = k * res;
                    b.Append(time);
                    for (int w = 0; w <= cc_count; w++)
                    {
                        // Row k reads its values with a stride of cc, the channel count of the
                        // capture's configuration.
                        double val = data[(k * cc) + w];
                        b.Append(",");
                        if (channels[w].IsConfigured)
                        {
                            b.Append(val);
                        }
                    }
                    writer.WriteLine(b.ToString());
                    b.Clear();
                }
                writer.Flush();
            }
        }

        /// <summary>
        /// Writes the fixed 16-byte header and then maxChannelsNum addresses and maxChannelsNum
        /// type codes. The caller-allocated ChannelType array is filled in place and must hold
        /// maxChannelsNum entries. It throws when there are more configured channels than slots, on
        /// an unsupported data type, or when the threshold text does not parse.
        /// </summary>
        public static void DoSaveHeader(ScopeConfig config, BinaryWriter writer,
            uint maxChannelsNum, uint resolutionPerStepMicroSeconds, int channelSize, [System.Runtime.InteropServices.Out] ushort[] ChannelType)
        {
            uint cc;

            // cc counts configured channels across the whole sequence. The loops below only visit
            // the first maxChannelsNum entries, and channels must have at least that many or
            // indexing throws.
            cc = (UInt32)config.Channels.Count(c => c.IsConfigured);

            if (cc > maxChannelsNum)
            {
                throw new ArgumentOutOfRangeException(string.Format(Localizable.StrNumberOfChannelsCanNotExceed_0_, maxChannelsNum));
            }

            writer.Write(cc);

            ushort numSamples = (ushort)config.NumSamples;
            writer.Write(numSamples);

            ushort preTriggerCount = (ushort)config.PreTriggerCount;
            writer.Write(preTriggerCount);

            // Integer division truncates: 1000 / 125 gives 8 steps, and 1100 / 125 also gives 8.
            ushort resolutionSteps = (ushort)(config.ResolutionMicroSeconds / resolutionPerStepMicroSeconds);
            writer.Write(resolutionSteps);

            var channels = config.Channels.ToList();

            // Inverse of the loader's conversion: -1 is written as 0, channel 0 as 1, channel 1 as
            // 2.
            ushort triggerChannel = (ushort)(config.TriggerChannel >= 0 ? config.TriggerChannel + 1 : 0);
            writer.Write(triggerChannel);

            // Parsed with the current culture.
            float triggerThreshold = float.Parse(config.TriggerThreshold);
            writer.Write(triggerThreshold);

            int index = 0;
            for (int i = 0; i < maxChannelsNum; ++i)
            {
                if (!channels[i].IsConfigured)
                    continue;

                // Only the low 16 bits are stored, matching the loader's uint16 read. For example,
                // 0x12345 is written as 0x2345.
                UInt16 address = (UInt16)channels[i].ScopeTarget.Address;
                writer.Write(address);
            }
            // Pads the address table with zeros so it always has maxChannelsNum entries, as the
            // loader reads a full table.
            for (uint i = cc; i < maxChannelsNum; ++i)
            {
                writer.Write((ushort)0);
            }

            index = 0;
            for (int i = 0; i < maxChannelsNum; ++i)
            {
                if (!channels[i].IsConfigured)
                    continue;

                ushort channelType = 0;
                // Inverse of the loader's code-to-type table. Any type outside these ten throws,
                // which aborts the save after part of the header has been written.
                switch (channels[i].ScopeTarget.DataType)
                {
                    case paramDataType_t.unsigned_char:
                        channelType = (ushort)RawDataType.unsigned_char;
                        break;
                    case paramDataType_t.signed_char:
                        channelType = (ushort)RawDataType.@char;
                        break;
                    case paramDataType_t.unsigned_short:
                        channelType = (ushort)RawDataType.unsigned_int16;
                        break;
                    case paramDataType_t.signed_short:
                        channelType = (ushort)RawDataType.int16;
                        break;
                    case paramDataType_t.unsigned_int:
                        channelType = (ushort)RawDataType.unsigned_int32;
                        break;
                    case paramDataType_t.signed_int:
                        channelType = (ushort)RawDataType.int32;
                        break;
                    case paramDataType_t.real:
                        channelType = (ushort)RawDataType.@float;
                        break;
                    case paramDataType_t.lreal:
                        channelType = (ushort)RawDataType.@double;
                        break;
                    case paramDataType_t.signed_long_long:
                        channelType = (ushort)RawDataType.int64;
                        break;
                    case paramDataType_t.unsigned_long_long:
                        channelType = (ushort)RawDataType.uint64;
                        break;
                    default:
                        throw new ApplicationException(Localizable.StrUnknownDataType);
                }
                writer.Write(channelType);
                ChannelType[index] = channelType;

                ++index;
            }
            // Fills the unused slots with code 0, both in the file and in ChannelType, so the
            // table keeps maxChannelsNum entries.
            for (uint i = cc; i < maxChannelsNum; ++i)
            {
                writer.Write((ushort)0);
                ChannelType[index] = 0;
                ++index;
            }
        }
        #endregion
    }
}
