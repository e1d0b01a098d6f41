/*
 * Models one Panasonic RTEX servo drive on a module: it keeps the drive's type code, address,
 * serial number and FPGA version, and from these picks its series, icons, drive data and parameter
 * trees. The static constructor reads the drive data and parameter trees for each series from XML
 * once, and every instance shares those objects. A new drive holds only the unknown data, and
 * InitSeriesAndImages must run once child axes are attached, because dual-axis detection counts
 * Children. StatusFlags gives the bit layout of a 32-bit status word. OwnedIOLines selects the IO
 * lines whose RTEX bank matches one of the drive's axes.
 */
using System.Windows;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    using SharedLibrary.XSD;
    using static CommunicationsLibrary.IOSPACE;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class PanasonicRTEXDrive : IntelligentDeviceBase<PanasonicRTEXModuleControl, PanasonicRTEXAxis>, IIntelligentDrive
    {
        #region Drive Types

        /// <summary>
        /// These strings must match what GetSeriesFromDriveType builds, because the switch in
        /// InitSeriesAndImages and the icon key lookup both compare against them.
        /// </summary>
        public const string UnknownSeries = "Unknown";
        public const string A4NSeries = "A4N";
        public const string A5NSeries = "A5N";
        public const string A6NSeries = "A6N";
        public const string A6NDualSeries = "A6ND";

        #endregion

        #region Public DependencyProperties

        rtexDriveData_t _driveData = null;
        /// <summary>
        /// Setting DriveData also refreshes ConnectorsInfo from its geometry, and clears it when
        /// the data or its geometry is null.
        /// </summary>
        public rtexDriveData_t DriveData
        {
            get => _driveData;
            private set
            {
                if (_driveData == value)
                    return;

                _driveData = value;
                NotifyPropertyChanged("DriveData");
                ConnectorsInfo = value == null || value.geometry == null ? null : value.geometry.Connectors;
            }
        }

        deviceParamTree_t _paramTrees = null;
        public deviceParamTree_t ParamTrees
        {
            get => _paramTrees;
            private set
            {
                if (_paramTrees == value)
                    return;

                _paramTrees = value;
                NotifyPropertyChanged("ParamTrees");
            }
        }

        /// <summary>
        /// A negative value means the drive type is not known, and InitializeCore and
        /// OpenToolWindow then refuse the drive.
        /// </summary>
        public int Type
        {
            get => _type;
            private set
            {
                if (_type == value)
                    return;

                _type = value;
                NotifyPropertyChanged("Type");
                NotifyPropertyChanged("CanMonitorPVT");
                NotifyPropertyChanged("HasParamGroups");
            }
        } int _type;

        HashSet<string> _failedPropertyNames;

        #endregion

        #region Overrides

        public override bool IsDrive => true;

        /// <summary>
        /// Follows the same rule as SeriesHaveParamGroups: it is false for the unknown and A4N
        /// series and true for any other series.
        /// </summary>
        public bool CanMonitorPVT => Series != UnknownSeries && Series != A4NSeries;

        public bool HasParamGroups => SeriesHaveParamGroups(Series);

        public static bool SeriesHaveParamGroups(string series) => series != UnknownSeries && series != A4NSeries;

        public string FPGAVer
        {
            get => _fpgaVer;
            set
            {
                if (_fpgaVer != value)
                {
                    _fpgaVer = value;
                    NotifyPropertyChanged("FPGAVer");
                }
            }
        } string _fpgaVer;

        public override string HelpKeyword => "MotionPerfect/Intelligent_Drives_RTEX";

        public override object ToolTip
        {
            // The tooltip is fetched from the resource dictionary on first read and then cached in
            // the base property.
            get
            {
                if (base.ToolTip == null)
                    base.ToolTip = PanasonicRTEXResourceDictionary.Instance["DriveToolTip"];
                return base.ToolTip;
            }
            protected set => base.ToolTip = value;
        }

        public override object ContextMenu
        {
            get
            {
                if (base.ContextMenu == null)
                    base.ContextMenu = PanasonicRTEXResourceDictionary.Instance["AxisAndDriveContextMenu"];
                return base.ContextMenu;
            }
            protected set => base.ContextMenu = value;
        }

        #endregion

        #region Static Variables

        internal static rtexDriveData_t _UnknownData = null;
        internal static rtexDriveData_t _A4NData = null;

        internal static rtexDriveData_t _A5NData = null;
        internal static deviceParamTree_t _A5NParamTrees = null;

        internal static rtexDriveData_t _A6NData = null;
        internal static rtexDriveData_t _A6NDualData = null;
        internal static deviceParamTree_t _A6NParamTrees = null;

        #endregion

        #region Static Constructor

        /// <summary>
        /// The files load in order, so an exception at any step leaves that field and every later
        /// field null. The A5N and A6N parameter trees each gain an "All" entry that holds the
        /// series' full parameter list.
        /// </summary>
        static PanasonicRTEXDrive()
        {
            try
            {
                driveDataHelper.Read<rtexDriveData_t>(@"DriveData\PanasonicRTEX\PanasonicUnknown.xml", out _UnknownData);
                driveDataHelper.Read<rtexDriveData_t>(@"DriveData\PanasonicRTEX\PanasonicA4N.xml", out _A4NData);

                driveDataHelper.Read<rtexDriveData_t>(@"DriveData\PanasonicRTEX\PanasonicA5N.xml", out _A5NData);
                deviceParamTree_t.Read(@"DriveData\PanasonicRTEX\ParameterTreeA5N.xml", out _A5NParamTrees);
                _A5NParamTrees.AddNewEntry("All", _A5NData.parameters);

                driveDataHelper.Read<rtexDriveData_t>(@"DriveData\PanasonicRTEX\PanasonicA6N.xml", out _A6NData);
                driveDataHelper.Read<rtexDriveData_t>(@"DriveData\PanasonicRTEX\PanasonicA6ND.xml", out _A6NDualData);

                deviceParamTree_t.Read(@"DriveData\PanasonicRTEX\ParameterTreeA6N.xml", out _A6NParamTrees);
                _A6NParamTrees.AddNewEntry("All", _A6NData.parameters);
            }
            catch (Exception)
            {
                // we probably do not have drive data files; user cannot open devices or set 
                // geometry for modules
            }
        }

        #endregion

        #region Ctor

        public PanasonicRTEXDrive(PanasonicRTEXModuleControl moduleControl, int type, uint address, string productName, string serialNo, string fpgaVer)
            : base(moduleControl)
        {
            // Seeding -1 makes the Type setter below see a change for any type of 0 or above, so
            // its notifications fire; a type of -1 raises none.
            _type = -1;
            _failedPropertyNames = new HashSet<string>();

            AddInterconnectionInfo(DiagramWiringAdorner.iiAIN_AOUT);

            Position = Address = address;
            ProductName = productName;
            SerialNo = serialNo;

            Type = type;
            FPGAVer = fpgaVer;
            // Series is not set here, so the drive starts with the unknown data and no parameter
            // trees until InitSeriesAndImages runs.
            DriveData = _UnknownData;
            ParamTrees = null;
        }

        #endregion

        #region Status Flags

        /// <summary>
        /// Low five bits are MAC_Mask, bits 5-6 UC_Echo_Mask, bit 7 CommandResponse, bits 8-14
        /// CC_Echo_Mask and bit 15 CmdError. The upper 16 bits (BitFlags_Mask) hold the single-bit
        /// states from InPosition up to EmergencyStop.
        /// </summary>
        [Flags]
        public enum StatusFlags : uint
        {
            MAC_Mask = 0x0000001F,
            UC_Echo_Mask = 0x00000060,
            CommandResponse = 0x00000080,
            CC_Echo_Mask = 0x00007F00,
            CmdError = 0x00008000,
            BitFlags_Mask = 0xFFFF0000,
            InPosition = 0x00010000,
            HomingComplete = 0x00040000,
            TorqueLimited = 0x00080000,
            DriveWarning = 0x00100000,
            DriveAlarm = 0x00200000,
            ServoReady = 0x00400000,
            ServoActive = 0x00800000,
            CCWL_CWL = 0x01000000,
            CWL_CCWL = 0x02000000,
            HOME = 0x04000000,
            EX_IN1 = 0x08000000,
            EX_IN2 = 0x10000000,
            EX_IN3 = 0x20000000,
            EX_IN4_Servo = 0x40000000,
            EmergencyStop = 0x80000000,
        }

        #endregion

        public void InitSeriesAndImages()
        {
            // When Children is null the null-conditional comparison is false, so the drive is
            // treated as single-axis; two or more children mark it as dual.
            Series = GetSeriesFromDriveType(Type, Children?.Count() > 1);
            SmallImageKey = GetImageResourceKey(Series, false);
            BigImageKey = GetImageResourceKey(Series, true);

            // A series with no case, such as "A7N", falls to default and gets the unknown data
            // with no parameter trees.
            switch (Series)
            {
                case A6NDualSeries:
                    DriveData = _A6NDualData;
                    ParamTrees = _A6NParamTrees;
                    break;
                case A6NSeries:
                    DriveData = _A6NData;
                    ParamTrees = _A6NParamTrees;
                    break;
                case A5NSeries:
                    DriveData = _A5NData;
                    ParamTrees = _A5NParamTrees;
                    break;
                case A4NSeries:
                    DriveData = _A4NData;
                    ParamTrees = null;
                    break;
                default:
                    DriveData = _UnknownData;
                    ParamTrees = null;
                    break;
            }
        }

        /// <summary>
        /// For example, type 6 with dualAxis gives "A6ND", type 5 without it gives "A5N", and any
        /// negative type gives "Unknown" whatever dualAxis is.
        /// </summary>
        public static string GetSeriesFromDriveType(int driveType, bool dualAxis)
        {
            string d = dualAxis ? "D" : "";
            return driveType < 0
                    ? UnknownSeries
                    : $"A{driveType}N{d}";
        }

        /// <summary>
        /// Builds a key such as "RTEXDrive_A5N_big". When the icon set has no key for the series,
        /// the unknown icon of the requested size is returned instead.
        /// </summary>
        private System.Windows.ResourceKey GetImageResourceKey(string series, bool big)
        {
            string BigSmall = big ? "big" : "small";
            var res = Themes.IconSet.FindKeyById("RTEXDrive_" + series + "_" + BigSmall);
            return res != null
                    ? res
                    : big
                        ? Themes.IconSet.RTEXDrive_Unknown_big
                        : Themes.IconSet.RTEXDrive_Unknown_small;
        }

        #region Overrides

        /// <summary>
        /// Reports success only when the drive type is known; the other arguments are not used.
        /// </summary>
        protected override bool InitializeCore(bool remote, bool force, ref bool childrenNeedInit, CommunicationsLibrary.ICommunicationsContext context) => _type >= 0;

        public override IToolControl OpenToolWindow(FrameworkElement sender)
        {
            IMainWindow mainWindow = MPSingletons.MainWindow;
            if (_type < 0)
            {
                MPMessageBox.Show(MPMessageBox.Outlook.Warning, sender,
                    Properties.Localizable.StrFailedToOpenDriveStatusWindow,
                    Properties.Localizable.StrEitherDriveOrControllerAreNotProperlyConfigured);
                return null;
            }
            // The tool window is looked up by a reference name built from SerialNo, so each
            // drive's window is tied to its serial number.
            string refName = PanasonicRTEXDriveControl.Factory.CreateRefName(SerialNo);
            return mainWindow.OpenToolWindow(refName);
        }

        #endregion

        /// <summary>
        /// Keeps the lines whose bank is an RTEXBank with an axis equal to the Index of a child's
        /// axis. Lines from other bank types, or a drive with no children, give an empty result,
        /// and a null input returns null.
        /// </summary>
        public IEnumerable<IIOLine> OwnedIOLines(IEnumerable<IIOLine> lines)
        {
            if (lines == null) return null;

            return lines.Where(line =>
            {
                if (!(line.Bank is RTEXBank rtexBank))
                    return false;

                var children = Children;
                if (children == null)
                    return false;

                // ToArray runs the filter once here, so later enumeration does not read Children
                // again.
                return children.Any(a=> a.Axis.Index == rtexBank.axis);
            }).ToArray();
        }
    }
}
