/*
 * Builds and maintains the list of selectable profiles for one EtherCAT device in a device dialog,
 * and deletes profiles from the project's EC_EXTEND item. Refresh is the main path: when remote,
 * it resets and validates EC_EXTEND on the controller, then reads the device's profile
 * descriptions and turns them into single-module profiles when no axis is involved, or into
 * modular profiles built from per-axis module configs and AxisIndexConfig links. Every created
 * profile shares one NodeIndecesConfig. Duplicates are filtered, and the list is sorted, with the
 * same module-config comparison. DeleteProfile edits, saves and transfers the project item, then
 * reruns Refresh in a background operation.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Interfaces;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// Exposes the profile list and the active profile to bindings through property change
    /// notifications; the list stays empty until Refresh is called.
    /// </summary>
    public class DeviceProfileManager : NotifyPropertyChangedBase, IDisposable
    {
        #region Constructor
        /// <summary>
        /// Only stores the owning tool; no profiles exist until Refresh runs.
        /// </summary>
        internal DeviceProfileManager(EtherCATDeviceControl.MyTool deviceRef)
        {
            _deviceRef = deviceRef;
        }

        /// <summary>
        /// Disposes every profile it created and drops all references. After this, _deviceRef is
        /// null, so Device, ProductText, VendorText and the other members that read it throw.
        /// </summary>
        public void Dispose()
        {
            foreach (IDeviceProfile profile in _deviceProfiles)
            {
                profile.Dispose();
            }

            _deviceProfiles.Clear();
            _indeces.Clear();
            // Cleared through the field rather than the property, so no ActiveProfile change is
            // raised during disposal.
            _activeProfile = null;
            _deviceRef = null;
        }
        #endregion

        #region Public/Internal Properties
        internal EtherCATDevice Device
        {
            get { return _deviceRef.Device; }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Grows axes until position index exists, then returns that entry; an entry that already
        /// exists is returned unchanged. The index for each added entry comes from allocatedIndex
        /// when it has a value, otherwise from indeces at that position, otherwise -1. Only the
        /// entry added at position index can be linked to axes[baseAxis] with the given offset;
        /// filler entries added before it get no base and offset 0. Example: empty list, index 2,
        /// baseAxis -1 adds three unlinked entries and returns the third.
        /// </summary>
        private static AxisIndexConfig EnsureAxisConfig(List<AxisIndexConfig> axes, int index, int baseAxis, int offset, IList<int> indeces, int? allocatedIndex, bool forcedReadOnly)
        {
            while (axes.Count <= index)
            {
                int axisIndex = allocatedIndex.HasValue && allocatedIndex.HasValue ? allocatedIndex.Value : (indeces.Count > index ? indeces[index] : -1);
                if (index == axes.Count)
                {
                    // The base link and offset are applied only if baseAxis already points inside
                    // the list; otherwise the entry is unlinked with offset 0.
                    axes.Add(new AxisIndexConfig(axisIndex, baseAxis >= 0 && baseAxis < axes.Count ? axes[baseAxis] : null, baseAxis >= 0 && baseAxis < axes.Count ? offset : 0, indeces, index, forcedReadOnly));
                }
                else
                {
                    axes.Add(new AxisIndexConfig(axisIndex, null, 0, indeces, index, forcedReadOnly));
                }
            }

            return axes[index];
        }

        /// <summary>
        /// Removes the profile's entries from the project's EC_EXTEND item, then reloads the list.
        /// Throws for the active profile, and when there is no synchronized controller or open
        /// project.
        /// </summary>
        public void DeleteProfile(IDeviceProfile profile)
        {
            if (profile == ActiveProfile)
            {
                throw new Exception(Localizable.StrCanNotDeleteActiveProfile_);
            }

            if (_deviceRef.Controller == null || !_deviceRef.Controller.IsSynchronized || _deviceRef.Controller.MainWindow.Project == null)
            {
                throw new Exception(Localizable.StrCanNotDeleteAProfileInToolMode);
            }

            EC_EXTENDItem eclab;
            // When the project has no EC_EXTEND item, nothing is edited, but the list is still
            // refreshed below.
            eclab = _deviceRef.Controller.MainWindow.Project.FindItemByName<EC_EXTENDItem>("EC_EXTEND");
            if (eclab != null)
            {
                List<ICompileCheckEntry> errors = new List<ICompileCheckEntry>();
                EC_EXTENDContentModel eclcm = eclab.LoadModelAndValidate(errors);
                if (eclcm != null)
                {
                    foreach (IDeviceModuleProfileConfig config in profile.ModuleConfigs)
                    {
                        // Each module config is matched to a stored profile entry by its
                        // ProfileNo; configs without a match are skipped.
                        EC_EXTENDContentModel.Profile eclProfile = eclcm.Root.Profiles.Entries.FirstOrDefault(p => p.ProfileIndex.IntValue == config.ProfileNo);
                        if (eclProfile != null)
                        {
                            EC_EXTENDContentModel.EscConfig eclEscCfg = null;
                            EC_EXTENDContentModel.SdoInitCmdList eclSdoList = null;
                            EC_EXTENDContentModel.PdoConfig eclRxPdoCfg = null;
                            EC_EXTENDContentModel.PdoConfig eclTxPdoCfg = null;
                            EC_EXTENDContentModel.SlaveConfig eclSlaveCfg = eclProfile.SlaveConfig;
                            if (eclSlaveCfg != null)
                            {
                                // The slave config and its sub-configs are only candidates for
                                // removal when this profile entry is their single user. A shared
                                // slave config is set to null so that it stays.
                                if (eclSlaveCfg.Users.Count == 1 && eclSlaveCfg.Users[0] == eclProfile)
                                {
                                    eclEscCfg     = eclSlaveCfg.EscConfig;
                                    eclSdoList    = eclSlaveCfg.SdoInitCmdList;
                                    eclRxPdoCfg   = eclSlaveCfg.RxPdoConfig;
                                    eclTxPdoCfg   = eclSlaveCfg.TxPdoConfig;
                                }
                                else
                                {
                                    eclSlaveCfg   = null;
                                }
                            }

                            // The profile entry is removed before the slave config, and the slave
                            // config before its sub-configs. Each sub-config is then removed only
                            // if its Users list is empty at that point.
                            eclProfile.Remove();
                            if (eclSlaveCfg != null)
                            {
                                eclSlaveCfg.Remove();
                                if (eclEscCfg != null && eclEscCfg.Users.Count == 0)
                                {
                                    eclEscCfg.Remove();
                                }

                                if (eclSdoList != null && eclSdoList.Users.Count == 0)
                                {
                                    eclSdoList.Remove();
                                }

                                if (eclRxPdoCfg != null && eclRxPdoCfg.Users.Count == 0)
                                {
                                    eclRxPdoCfg.Remove();
                                }

                                if (eclTxPdoCfg != null && eclTxPdoCfg.Users.Count == 0)
                                {
                                    eclTxPdoCfg.Remove();
                                }
                            }
                        }
                    }

                    // The edited model is written back to the item's file before the transfer, so
                    // the transfer sends the changed content.
                    eclcm.Save(eclab.FileNameAndPath);
                    TransferToControllerContext ctx = new TransferToControllerContext(TransferToControllerFlags.IgnoreCommunicationsErrors);

                    // Communication errors are ignored during the transfer, and a failed transfer
                    // is logged rather than thrown, so the refresh below still runs.
                    if (!MPSingletons.Controller.TransferToController(eclab, ctx))
                    {
                        SharedLibrary.Logger.LogMessage(LogMessageType.Error, ctx.error?.ErrorString ?? string.Format(SharedLibrary.Properties.Localizable.StrFailedToTransfer_0_ToController, eclab.ItemName));
                    }
                }
            }

            // Rebuilds the list from the controller in a cancelable background operation, so the
            // deleted profile disappears from DeviceProfiles.
            CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(oc =>
                {
                    Refresh(_deviceRef.Controller, true, oc);
                },
                new SimpleCommunicationsContext(),
                500);
        }

        /// <summary>
        /// Builds the ESI import context used to resolve profile titles. With no device, the
        /// product name, vendor, product id and revision are all null.
        /// </summary>
        public ESIImportContext CreateImportContext()
        {
            IProject project = this._deviceRef.Controller.MainWindow.Project;
            bool autoRenameConsecutiveGroupsAndAttributes = true;
            bool autoRenameSortAndRenameStructEntries = false;
            string productName = this._deviceRef.Device != null ? this._deviceRef.Device.ProductName : null;
            uint? vendorId = this._deviceRef.Device?.VendorID;
            uint? productId = this._deviceRef.Device?.ProductID;
            uint? revision = this._deviceRef.Device?.Revision;
            return new ESIImportContext(project, autoRenameConsecutiveGroupsAndAttributes,
                autoRenameSortAndRenameStructEntries, productName,
                vendorId, productId, revision, null);
        }

        /// <summary>
        /// Rebuilds DeviceProfiles and ActiveProfile from the device's profile descriptions. When
        /// remote is true, EC_EXTEND is first reset on the controller and, if the controller
        /// reports it, validated; any failure throws with the context's error or cancel reason.
        /// </summary>
        public void Refresh(IController controller, bool remote, ICommunicationsContext context)
        {
            // Cleared first, so bindings never see an active profile that was already disposed by
            // the loop below.
            ActiveProfile = null;

            foreach (IDeviceProfile profile in _deviceProfiles)
            {
                profile.Dispose();
            }

            _deviceProfiles.Clear();

            if (remote)
            {
                if (!ETHERCAT.ResetEC_EXTEND(controller.CommandQueue, context))
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }

                if (controller.RemoteStates.FirstOrDefault(rs => rs.ItemName == "EC_EXTEND") != null &&
                    !ETHERCAT.ValidateEC_EXTEND(controller.CommandQueue, context))
                {
                    throw new ApplicationException(context.ErrorStringOrCancelReason());
                }

                // Static EtherCAT data is reset only after the controller-side state was
                // refreshed.
                EtherCATStaticData.Reset();
            }


            if (_deviceRef.Device != null)
            {
                // The cached profile is invalidated so that Profile and Profiles below are read
                // fresh.
                _deviceRef.Device.InvalidateProfile();
                using (ESIImportContext esi = CreateImportContext())
                {
                    IEnumerable<ProfileInfo_t> profiles = _deviceRef.Device.Profiles;


                    if (profiles != null)
                    {
                        // The number of axis names is the largest NumAxes among drive profiles
                        // only; non-drive profiles do not extend it.
                        int maxAxes = 0;
                        foreach (ProfileInfo_t profile in profiles)
                        {
                            if (profile.IsDriveProfile)
                            {
                                maxAxes = Math.Max(maxAxes, (int)profile.IOInfo.NumAxes);
                            }
                        }

                        string[] axes_names = new string[maxAxes];
                        for (int i = 0; i < maxAxes; i++)
                        {
                            // Each name defaults to its position and is replaced by the axis's
                            // ModularName property when present. Example: with two names where
                            // only the first axis has ModularName "X", the result is "X", "Axis
                            // 1".
                            string name = $"Axis {i}";
                            if (_deviceRef.Axes != null && _deviceRef.Axes.Count() > i)
                            {
                                AxisRef el = _deviceRef.Axes.ElementAt(i);
                                if (el.Axis != null && el.Axis.DeviceExtension != null && el.Axis.DeviceExtension.Properties != null)
                                {
                                    IIntelligentDeviceProperty prop = el.Axis.DeviceExtension.Properties.FirstOrDefault(p => p.ID == "ModularName");
                                    if (prop != null)
                                    {
                                        name = prop.Value.ToString();
                                    }
                                }
                            }

                            axes_names[i] = name;
                        }

                        // The second OrderBy sets the primary key to the first axis type. Because
                        // LINQ ordering is stable, profiles with equal axis type stay in ProfileNo
                        // order.
                        ProfileInfo[] profs = profiles.OrderBy(profile => profile.ProfileNo).OrderBy(profile => profile.AxisType[0]).Select(profile => new ProfileInfo(_deviceRef.Vendor, _deviceRef.Product, profile, null, axes_names, esi.GetProfileTitle(profile), -1)).ToArray();
                        uint axisCount = 0u;
                        foreach (ProfileInfo profileData in profs)
                        {
                            // Unlike the name count, this maximum takes NumAxes from every profile
                            // and then from the number of configured axes. Zero selects the
                            // single-module branch.
                            axisCount = Math.Max(axisCount, profileData.Info.IOInfo.NumAxes);
                        }

                        IEnumerable<AxisRef> axes = _deviceRef.Axes;
                        axisCount = Math.Max(axisCount, axes != null ? (uint)axes.Count() : 0u);
                        // Refilled on every refresh and passed to each profile created below, so
                        // all of them see the same node index data.
                        _nodeIndecesConfig.ReadFrom(controller, _deviceRef.Device, context);
                        if (axisCount == 0u)
                        {
                            ProfileInfo activeProfile = null;
                            if (_deviceRef.Device.Profile != null)
                            {
                                // The device's current profile is recognised by ProfileNo together
                                // with the user-defined flag.
                                activeProfile = profs.FirstOrDefault(p => p.Info.ProfileNo == _deviceRef.Device.Profile.ProfileNo && p.Info.IsUserDefined == _deviceRef.Device.Profile.IsUserDefined);
                                if (activeProfile != null)
                                {
                                    // Profiles are built on clones, so the shared entries in profs
                                    // are not changed.
                                    activeProfile = activeProfile.Clone(null, -1);
                                    EtherCATModuleProfileConfig mpc = new EtherCATModuleProfileConfig(activeProfile, 0, 0);
                                    EtherCATDeviceProfile profile = new EtherCATDeviceProfile(activeProfile.DisplayName, mpc, _nodeIndecesConfig);
                                    ActiveProfile = profile;
                                    AddProfileIfNotFound(profile);
                                }
                            }

                            // The remaining descriptions become single-module profiles. A
                            // candidate whose module configs compare equal to an existing entry is
                            // dropped by AddProfileIfNotFound.
                            foreach (ProfileInfo pd in profs.Where(p => p != activeProfile))
                            {
                                ProfileInfo clone = pd.Clone(null, -1);
                                EtherCATModuleProfileConfig mpc = new EtherCATModuleProfileConfig(clone, 0, 0);
                                AddProfileIfNotFound(new EtherCATDeviceProfile(clone.DisplayName, mpc, _nodeIndecesConfig));
                            }
                        }
                        else
                        {
                            int activeAxis = -1;
                            int index = 0;
                            // First builds one modular profile from the axes already configured on
                            // the device and makes it active.
                            if (axes != null && axes.Any())
                            {
                                EtherCATModuleProfileConfig[] mcs = new EtherCATModuleProfileConfig[axes.Count()];
                                string name = string.Empty;
                                activeAxis = -1;
                                var axisConfigs = new List<AxisIndexConfig>();
                                foreach (AxisRef axis in axes)
                                {
                                    if (axis.Profile != null)
                                    {
                                        // An axis counts only if a profile description matches its
                                        // vendor, product, profile number, axis type and
                                        // user-defined flag.
                                        ProfileInfo profileData = profs.FirstOrDefault(p => p.Info.Match(this._deviceRef.Vendor.Id, this._deviceRef.Product.Id, axis.Profile.ProfileNo, axis.Profile.AxisType, axis.Profile.IsUserDefined));
                                        if (profileData != null)
                                        {
                                            if (string.IsNullOrEmpty(name))
                                            {
                                                name = profileData.DisplayName;
                                            }

                                            // The first matched axis becomes the base, and later
                                            // axes store their distance from it. Example: if the
                                            // base config's Index is 4 and this axis has AxisIndex
                                            // 6, the offset is 2.
                                            int offset = activeAxis >= 0 ? axis.AxisIndex - axisConfigs[activeAxis].Index : 0;
                                            AxisIndexConfig ac = EnsureAxisConfig(axisConfigs, index, activeAxis, offset, _indeces, axis.AxisIndex, true);
                                            profileData = profileData.Clone(ac, axis.ActualAtype);
                                            // index counts every axis, matched or not, so slots
                                            // for unmatched axes stay null in mcs.
                                            mcs[index] = new EtherCATModuleProfileConfig(profileData, offset, index);
                                            if (activeAxis < 0)
                                            {
                                                activeAxis = axisConfigs.IndexOf(ac);
                                            }
                                        }
                                    }

                                    ++index;
                                }

                                // A modular profile is created and made active only if at least
                                // one axis matched.
                                if (mcs.FirstOrDefault((EtherCATModuleProfileConfig p) => p != null) != null)
                                {
                                    EtherCATModularDeviceProfile profile = new EtherCATModularDeviceProfile(name, mcs, _nodeIndecesConfig);
                                    ActiveProfile = profile;
                                    AddProfileIfNotFound(profile);
                                }
                            }

                            // Then every description is offered as a modular profile with one
                            // module per axis.
                            foreach (ProfileInfo profileInfo in profs)
                            {
                                EtherCATModuleProfileConfig[] mcs = new EtherCATModuleProfileConfig[profileInfo.Info.IOInfo.NumAxes];
                                var axisConfigs = new List<AxisIndexConfig>();
                                activeAxis = -1;
                                index = 0;
                                int offset = 0;
                                var axisOffsets = new HashSet<int>();

                                foreach (PDOEntry_t pdo in profileInfo.PDOConfig.RxPDOEntries)
                                {
                                    axisOffsets.Add(pdo.AxisOffset);
                                }

                                foreach (PDOEntry_t pdo in profileInfo.PDOConfig.TxPDOEntries)
                                {
                                    axisOffsets.Add(pdo.AxisOffset);
                                }

                                // The distinct axis offsets used by the Rx and Tx PDO entries must
                                // match NumAxes exactly. Otherwise the description is skipped,
                                // because its axes cannot be told apart.
                                if (axisOffsets.Count != profileInfo.Info.IOInfo.NumAxes)
                                {
                                    continue;
                                }

                                for (; index < profileInfo.Info.IOInfo.NumAxes; ++index)
                                {
                                    offset = axisOffsets.ElementAt(index);
                                    // The allocated index is passed as a value even when it is -1,
                                    // so _indeces is never consulted here. After the first axis,
                                    // activeAxis is 0, so each later axis is linked to the first
                                    // with its own offset.
                                    AxisIndexConfig ac = EnsureAxisConfig(axisConfigs, index, activeAxis, offset, _indeces, _deviceRef.Axes != null && index < _deviceRef.Axes.Count() ? _deviceRef.Axes.ElementAt(index).AxisIndex : -1, true);
                                    ProfileInfo clone = profileInfo.Clone(ac, -1);
                                    mcs[index] = new EtherCATModuleProfileConfig(clone, offset, index);
                                    if (activeAxis < 0)
                                    {
                                        activeAxis = axisConfigs.IndexOf(ac);
                                    }
                                }

                                if (mcs.FirstOrDefault((EtherCATModuleProfileConfig p) => p != null) != null)
                                {
                                    AddProfileIfNotFound(new EtherCATModularDeviceProfile(profileInfo.DisplayName, mcs, _nodeIndecesConfig));
                                }
                            }
                        }
                    }
                }
            }

            // Sorted with the same comparison that AddProfileIfNotFound uses for duplicates. Only
            // these three notifications are raised here; ActiveProfile notifies through its
            // setter.
            _deviceProfiles.Sort(CompareProfiles);
            NotifyPropertyChanged("HasAnyProfiles");
            NotifyPropertyChanged("ProductText");
            NotifyPropertyChanged("VendorText");
        }

        /// <summary>
        /// A profile is added unless an existing one compares equal to it by CompareModuleConfigs.
        /// </summary>
        private void AddProfileIfNotFound(IDeviceProfile profile)
        {
            if (_deviceProfiles.FirstOrDefault(p => CompareModuleConfigs(p.ModuleConfigs, profile.ModuleConfigs) == 0) == null)
            {
                _deviceProfiles.Add(profile);
            }
        }

        /// <summary>
        /// Compares two module sequences position by position, by AxisType and then by ProfileNo,
        /// and returns the first difference. A missing or null entry on b's side yields 1, even
        /// when a's is also null. A missing or null entry on a's side, against a real entry on b's
        /// side, yields -1. Example: a holding (1,2) and b holding (1,2),(1,3) gives -1, because
        /// the shorter sequence sorts first. A profile with a null module therefore never compares
        /// equal to another profile, so it is never filtered as a duplicate.
        /// </summary>
        private static int CompareModuleConfigs(IEnumerable<IDeviceModuleProfileConfig> a, IEnumerable<IDeviceModuleProfileConfig> b)
        {
            using (IEnumerator<IDeviceModuleProfileConfig> iteratorA = a.GetEnumerator())
            using (IEnumerator<IDeviceModuleProfileConfig> iteratorB = b.GetEnumerator())
            {
                bool canIterateA = iteratorA.MoveNext();
                bool canIterateB = iteratorB.MoveNext();
                while (canIterateA || canIterateB)
                {
                    if (canIterateB && iteratorB.Current != null)
                    {
                        if (canIterateA && iteratorA.Current != null)
                        {
                            if (iteratorA.Current.AxisType > iteratorB.Current.AxisType)
                            {
                                return 1;
                            }

                            if (iteratorA.Current.AxisType < iteratorB.Current.AxisType)
                            {
                                return -1;
                            }

                            if (iteratorA.Current.ProfileNo > iteratorB.Current.ProfileNo)
                            {
                                return 1;
                            }

                            if (iteratorA.Current.ProfileNo < iteratorB.Current.ProfileNo)
                            {
                                return -1;
                            }

                            canIterateA = iteratorA.MoveNext();
                            canIterateB = iteratorB.MoveNext();
                            continue;
                        }

                        return -1;
                    }

                    return 1;
                }

                return 0;
            }
        }

        /// <summary>
        /// Sort comparison for DeviceProfiles, based on module configs only; display names play no
        /// part.
        /// </summary>
        private static int CompareProfiles(IDeviceProfile a, IDeviceProfile b)
        {
            return CompareModuleConfigs(a.ModuleConfigs, b.ModuleConfigs);
        }
        #endregion

        #region Private Fields
        /// <summary>
        /// The owning tool, which supplies the controller, device, axes, vendor and product; it is
        /// null after Dispose.
        /// </summary>
        private EtherCATDeviceControl.MyTool _deviceRef;
        private IDeviceProfile _activeProfile;
        /// <summary>
        /// Owned by this manager: entries are disposed on each Refresh and in Dispose.
        /// </summary>
        private ObservableCollectionEx<IDeviceProfile> _deviceProfiles = new ObservableCollectionEx<IDeviceProfile>();
        /// <summary>
        /// Fallback axis indexes read by EnsureAxisConfig when no allocated index is given.
        /// </summary>
        private List<int> _indeces = new List<int>();        
        /// <summary>
        /// One instance shared by every profile this manager creates; Refresh fills it again each
        /// time.
        /// </summary>
        private NodeIndecesConfig _nodeIndecesConfig = new NodeIndecesConfig();
        #endregion

        #region Public Properties
        /// <summary>
        /// Falls back to the product id in hex, padded to eight digits. Example: an integer Id of
        /// 4660 gives "PID : 0x00001234"; with no product, the text ends after "0x".
        /// </summary>
        public string ProductText
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceRef.ProductText))
                {
                    return string.Format("PID : 0x{0:X8}", _deviceRef.Product?.Id);
                }

                return _deviceRef.ProductText;
            }
        }

        /// <summary>
        /// Same fallback as ProductText, using the vendor id.
        /// </summary>
        public string VendorText
        {
            get
            {
                if (string.IsNullOrEmpty(_deviceRef.VendorText))
                {
                    return string.Format("VID : 0x{0:X8}", _deviceRef.Vendor?.Id);
                }

                return _deviceRef.VendorText;
            }
        }

        public bool HasAnyProfiles
        {
            get { return _deviceProfiles.Any(); }
        }

        public bool HasActiveProfile
        {
            get { return ActiveProfile != null; }
        }

        /// <summary>
        /// Set only from Refresh. Change notifications for both properties fire only when the
        /// reference actually changes.
        /// </summary>
        public IDeviceProfile ActiveProfile
        {
            get => _activeProfile;
            private set
            {
                if (_activeProfile != value)
                {
                    _activeProfile = value;
                    NotifyPropertyChanged("ActiveProfile");
                    NotifyPropertyChanged("HasActiveProfile");
                }
            }
        }

        /// <summary>
        /// Exposes the live observable collection, so bindings see each Clear, Add and Sort that
        /// Refresh performs.
        /// </summary>
        public IEnumerable<IDeviceProfile> DeviceProfiles
        {
            get { return _deviceProfiles; }
        }
        #endregion
    }
}
