using System.Linq;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// One module of a device profile: the profile it runs, the axis it is set up for and the part
    /// of the profile's PDO entries that belong to its axis (those at its axis offset).
    /// </summary>
    internal class EtherCATModuleProfileConfig : IDeviceModuleProfileConfig
    {
        private ProfileInfo _profileInfo;

        public EtherCATModuleProfileConfig(ProfileInfo profileInfo, int axisOffset, int index)
        {
            _profileInfo = profileInfo;
            AxisOffset = axisOffset;
            Index = index;
            var info = profileInfo.Info;
            PDOConfig = new PDOConfig(
                info.RxPDOEntries?.Where(e => e.AxisOffset == axisOffset).ToArray(),
                info.TxPDOEntries?.Where(e => e.AxisOffset == axisOffset).ToArray());
        }

        /// <summary>
        /// The profile with its display texts.
        /// </summary>
        public ProfileInfo ProfileInfo => _profileInfo;

        /// <summary>
        /// The profile as the controller gave it.
        /// </summary>
        public ProfileInfo_t Profile => _profileInfo?.Info;

        /// <summary>
        /// The position of the module among the device's modules.
        /// </summary>
        public int Index { get; }

        public int AxisOffset { get; }

        public AxisIndexConfig AxisIndexConfig => _profileInfo?.AxisConfig;

        public string DisplayName => _profileInfo?.DisplayName;

        /// <summary>
        /// The module's axis type: the profile's type at the module's position, or its first.
        /// </summary>
        public int AxisType
        {
            get
            {
                var types = Profile?.AxisType;
                if (types == null || types.Length == 0)
                    return 0;
                return (int)(Index < types.Length ? types[Index] : types[0]);
            }
        }

        public string AxisTypeText => _profileInfo?.AxisTypeAsText;

        public bool IsDriveProfile => Profile != null && Profile.IsDriveProfile;

        public int ProfileNo => Profile != null ? Profile.ProfileNo : -1;

        public PDOConfig PDOConfig { get; }

        public SDOConfig SDOConfig => _profileInfo?.SDOConfig;

        public string[] IOInfoAsText => _profileInfo?.IOInfoAsText;

        public void Dispose()
        {
            _profileInfo = null;
        }
    }
}
