using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using DataType = Jalvador.CommunicationsLibrary.CO.DataType;
using Access = Jalvador.CommunicationsLibrary.ETHERCAT.CoE.Access;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// What the ESI import wizards work on: the devices of the EtherCAT slave information (ESI)
    /// files known (those the program ships and those the user imported), the device picked, and
    /// what is made of it — an EtherCAT profile (EC_EXTEND mode), stored in the project's EC_EXTEND
    /// item or a file, or the device's CoE object dictionary, stored as its CoE object details.
    /// </summary>
    public class ESIImportContext : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// The file filter of ESI files.
        /// </summary>
        public static readonly string FileNameFilter = "EtherCAT slave information (*.xml)|*.xml|All files (*.*)|*.*";

        /// <summary>
        /// The file filter of the profile files the wizard writes.
        /// </summary>
        public static readonly string ResultFileNameFilter = "EC_EXTEND files (*.txt)|*.txt|XML files (*.xml)|*.xml|All files (*.*)|*.*";

        private const string _keyCoEInfoTemplate = "CoEInfo_{0}_{1}";

        private static readonly object _repositoriesLock = new object();
        private static EtherCATSlaveInformationRepository _systemRepository;
        private static EtherCATSlaveInformationRepository _userRepository;

        private readonly ObservableCollection<Device> _devices = new ObservableCollection<Device>();
        private Device _device;
        private bool _isSimpleMode;
        private bool _generateBootConfig;
        private string _result;
        private string _lastError;
        private Action _openTargetAction;

        /// <param name="project">The project the profile or dictionary goes to; null to write files.</param>
        /// <param name="isEC_EXTENDMode">Whether an EtherCAT profile (true) or the object dictionary (false) is made.</param>
        /// <param name="relative">Whether the wizard runs from an open EC_EXTEND or ENI item, whose project item takes the result.</param>
        /// <param name="productName">The name of the device the import is for, if any.</param>
        /// <param name="vendorId">The vendor of the device the import is for; only its devices are offered.</param>
        /// <param name="productId">The product of the device the import is for; only its devices are offered.</param>
        /// <param name="revision">The revision of the device the import is for.</param>
        /// <param name="infoService">The CoE object information of the device the dictionary goes to.</param>
        /// <param name="simpleModeSupported">Whether the wizard offers its simple mode.</param>
        /// <param name="preferredProfileIndex">The profile index a generated profile takes.</param>
        internal ESIImportContext(IProject project, bool isEC_EXTENDMode, bool relative, string productName = null, uint? vendorId = null, uint? productId = null, uint? revision = null,
            EtherCAT_CoE_InfoService infoService = null, bool simpleModeSupported = true, int preferredProfileIndex = 0)
        {
            Project = project;
            IsEC_EXTENDMode = isEC_EXTENDMode;
            Relative = relative;
            ProductName = productName;
            VendorId = vendorId;
            ProductId = productId;
            Revision = revision;
            InfoService = infoService;
            SimpleModeSupported = simpleModeSupported;
            PreferredProfileIndex = preferredProfileIndex;

            EnsureRepositories();
            EtherCATSlaveInformationRegistry.DeviceAdded += OnRegistryChanged;
            EtherCATSlaveInformationRegistry.DeviceRemoved += OnRegistryChanged;
            FilterDevices(null);
        }

        public void Dispose()
        {
            EtherCATSlaveInformationRegistry.DeviceAdded -= OnRegistryChanged;
            EtherCATSlaveInformationRegistry.DeviceRemoved -= OnRegistryChanged;
        }

        #region Settings

        public IProject Project { get; }

        public bool IsEC_EXTENDMode { get; }

        public bool Relative { get; }

        public string ProductName { get; }

        public uint? VendorId { get; }

        public uint? ProductId { get; }

        public uint? Revision { get; }

        internal EtherCAT_CoE_InfoService InfoService { get; }

        public bool SimpleModeSupported { get; }

        public int PreferredProfileIndex { get; }

        /// <summary>
        /// Several profiles can be made one after the other when no particular device is asked for.
        /// </summary>
        public bool AllowMultipleProfiles => IsEC_EXTENDMode && !(VendorId.HasValue && ProductId.HasValue);

        /// <summary>
        /// The text of the button that makes the profile or stores the dictionary.
        /// </summary>
        public string CreateOperationTitle => IsEC_EXTENDMode ? Properties.Localizable.StrCreateEtherCATProfile_ : Properties.Localizable.StrImportObjectDictionary;

        public bool IsSimpleMode
        {
            get => _isSimpleMode;
            set
            {
                if (_isSimpleMode != value)
                {
                    _isSimpleMode = value;
                    NotifyPropertyChanged(nameof(IsSimpleMode));
                }
            }
        }

        /// <summary>
        /// Whether the profile gets the mailbox for a boot (firmware) state.
        /// </summary>
        public bool GenerateBootConfig
        {
            get => _generateBootConfig;
            set
            {
                if (_generateBootConfig != value)
                {
                    _generateBootConfig = value;
                    NotifyPropertyChanged(nameof(GenerateBootConfig));
                }
            }
        }

        #endregion

        #region Devices

        /// <summary>
        /// The devices offered.
        /// </summary>
        public IEnumerable<Device> Devices => _devices;

        /// <summary>
        /// The device picked.
        /// </summary>
        public Device Device
        {
            get => _device;
            set
            {
                if (_device != value)
                {
                    _device = value;
                    NotifyPropertyChanged(nameof(Device));
                }
            }
        }

        /// <summary>
        /// The repositories the devices come from: the program's ESI files (read only) and the
        /// files the user imported. Made once, so every context shares them.
        /// </summary>
        private static void EnsureRepositories()
        {
            lock (_repositoriesLock)
            {
                if (_systemRepository == null)
                    _systemRepository = new EtherCATSlaveInformationRepository(SystemRepositoryFolder, true);
                if (_userRepository == null)
                {
                    Directory.CreateDirectory(UserRepositoryFolder);
                    _userRepository = new EtherCATSlaveInformationRepository(UserRepositoryFolder, false);
                }
            }
        }

        /// <summary>
        /// The folder of the ESI files the program ships.
        /// </summary>
        internal static string SystemRepositoryFolder => Path.Combine(EtherCATDeviceCatalog.PathEtherCATXmlData, "ESI");

        /// <summary>
        /// The folder of the ESI files the user imported.
        /// </summary>
        internal static string UserRepositoryFolder => Path.Combine(AppFolders.s_AppDataAbsFolder, "ESI");

        private void OnRegistryChanged(object sender, IEtherCATSlaveInformation e)
        {
            FilterDevices(null);
        }

        /// <summary>
        /// Offers the devices of the known ESI files that are for the vendor and product asked for
        /// (when asked for) and that pass <see cref="PassDeviceFilter"/>.
        /// </summary>
        protected void FilterDevices(object unused)
        {
            var devices = EtherCATSlaveInformationRegistry.SlaveInformation
                .Where(esi => esi.Devices != null)
                .SelectMany(esi => esi.Devices)
                .Where(d => (!VendorId.HasValue || Device.ParseHexDecValue(d.VendorID) == VendorId.Value) &&
                            (!ProductId.HasValue || Device.ParseHexDecValue(d.ProductCode) == ProductId.Value) &&
                            PassDeviceFilter(d))
                .ToList();

            _devices.Clear();
            foreach (var device in devices)
                _devices.Add(device);
            if (_device != null && !_devices.Contains(_device))
                Device = null;
            NotifyPropertyChanged(nameof(Devices));
        }

        /// <summary>
        /// Whether a device is offered; every device by default.
        /// </summary>
        protected virtual bool PassDeviceFilter(Device dev)
        {
            return true;
        }

        /// <summary>
        /// Imports an ESI file into the user's repository; the first of its devices that is offered
        /// is picked.
        /// </summary>
        public void Import(System.Windows.Window parent, string fileName)
        {
            Import(fileName);
        }

        /// <summary>
        /// Imports an ESI file into the user's repository; the first of its devices that is offered
        /// is picked.
        /// </summary>
        public IEtherCATSlaveInformation Import(string fileName)
        {
            EnsureRepositories();
            var esi = _userRepository.ImportFile(fileName);
            FilterDevices(null);
            var device = esi?.Devices?.FirstOrDefault(d => _devices.Contains(d));
            if (device != null)
                Device = device;
            return esi;
        }

        /// <summary>
        /// Removes an ESI file the user imported.
        /// </summary>
        public void Delete(string fileName)
        {
            EnsureRepositories();
            _userRepository.DeleteFile(fileName);
            FilterDevices(null);
        }

        #endregion

        #region Result

        /// <summary>
        /// What storing made, as a message for the user.
        /// </summary>
        public string Result
        {
            get => _result;
            set
            {
                if (_result != value)
                {
                    _result = value;
                    NotifyPropertyChanged(nameof(Result));
                }
            }
        }

        /// <summary>
        /// Why storing failed.
        /// </summary>
        public string LastError
        {
            get => _lastError;
            set
            {
                if (_lastError != value)
                {
                    _lastError = value;
                    NotifyPropertyChanged(nameof(LastError));
                    NotifyPropertyChanged(nameof(HasError));
                }
            }
        }

        public bool HasError => !string.IsNullOrEmpty(_lastError);

        /// <summary>
        /// Opens what storing made (the file or the project item).
        /// </summary>
        public Action OpenTargetAction
        {
            get => _openTargetAction;
            set
            {
                if (_openTargetAction != value)
                {
                    _openTargetAction = value;
                    NotifyPropertyChanged(nameof(OpenTargetAction));
                }
            }
        }

        public void ExecuteOpenTargetAction()
        {
            _openTargetAction?.Invoke();
        }

        #endregion

        #region Profile

        /// <summary>
        /// Makes the EtherCAT profile of the picked device and stores it: in the file given, or,
        /// with none, merged into the project's EC_EXTEND item (which is made when missing).
        /// </summary>
        public void StoreProfile(string fileName)
        {
            if (_device == null)
                throw new InvalidOperationException(Properties.Localizable.StrInvalidDeviceSpecified);

            if (!string.IsNullOrEmpty(fileName))
            {
                EC_EXTENDFileLoader.Save(GenerateProfile(null), fileName);
                return;
            }

            if (Project == null)
                throw new InvalidOperationException(Properties.Localizable.StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_);

            var item = Project.FindItemByName<EC_EXTENDItem>("EC_EXTEND");
            if (item == null)
            {
                item = (EC_EXTENDItem)EC_EXTENDItemDescriptor.Instance.CreateProjectItem(Project, "EC_EXTEND", null);
                Project.AddItem(item, null);
                EC_EXTENDFileLoader.Save(GenerateProfile(null), item.FileNameAndPath);
            }
            else
            {
                EC_EXTENDFileLoader.Save(GenerateProfile(File.Exists(item.FileNameAndPath) ? EC_EXTENDFileLoader.Load(item.FileNameAndPath) : null), item.FileNameAndPath);
            }
            // The item's model (find/replace, guided editor) reads the file again.
            if (item.MainModel.IsLoaded)
                item.MainModel.Load(item.FileNameAndPath);
        }

        /// <summary>
        /// The picked device's profile, merged into <paramref name="existing"/> when given.
        /// </summary>
        internal EtherCAT_t GenerateProfile(EtherCAT_t existing)
        {
            if (_device == null)
                throw new InvalidOperationException(Properties.Localizable.StrInvalidDeviceSpecified);
            return EsiDeviceExport.GenerateProfile(_device, existing, PreferredProfileIndex);
        }

        /// <summary>
        /// The name the project's EC_EXTEND item gives the profile; null when it gives none.
        /// </summary>
        public string GetProfileTitle(ProfileInfo_t profile)
        {
            if (profile == null || Project == null)
                return null;
            var item = Project.FindItemByName<EC_EXTENDItem>("EC_EXTEND");
            if (item == null || !File.Exists(item.FileNameAndPath))
                return null;
            try
            {
                var data = EC_EXTENDFileLoader.Load(item.FileNameAndPath);
                var match = data?.Profiles?.FirstOrDefault(p =>
                    ParseNumber(p.ProfileIndex) == profile.ProfileNo &&
                    (string.IsNullOrEmpty(p.Vid) || ParseNumber(p.Vid) == profile.VendorId) &&
                    (string.IsNullOrEmpty(p.Pid) || ParseNumber(p.Pid) == profile.ProductId));
                return match?.Name;
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Warning, ex.Message, ex);
                return null;
            }
        }

        private static long ParseNumber(string value)
        {
            if (string.IsNullOrEmpty(value))
                return -1;
            value = value.Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || value.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
                return long.TryParse(value.Substring(2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out long hex) ? hex : -1;
            return long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long dec) ? dec : -1;
        }

        #endregion

        #region Dictionary

        /// <summary>
        /// The picked device's object dictionary as CoE object details: one per entry, and one
        /// category, named after the device, that holds all of them.
        /// </summary>
        internal CoEInfo_t CreateDictionary()
        {
            if (_device == null)
                throw new InvalidOperationException(Properties.Localizable.StrInvalidDeviceSpecified);
            return EsiDeviceExport.CreateDictionary(_device);
        }

        /// <summary>
        /// Stores the picked device's object dictionary as the CoE object details of its vendor and
        /// product in the project, merged into what is there.
        /// </summary>
        public void StoreDictionary()
        {
            var dictionary = CreateDictionary();
            var vid = VendorId ?? Device.ParseHexDecValue(_device.VendorID);
            var pid = ProductId ?? Device.ParseHexDecValue(_device.ProductCode);

            if (InfoService != null && InfoService.Device != null)
            {
                var info = new EtherCAT_CoE_Info(InfoService);
                info.LoadFromContent();
                foreach (var objectInfo in dictionary.ObjectInfos ?? new ObjectInfo_t[0])
                    info.SetCustomInfo(objectInfo, (DataType)objectInfo.DataType, (Access)objectInfo.Access, objectInfo.Name);
                var categories = info.Categories.Where(c => c.Name != dictionary.Categories?.First().Name).ToList();
                if (dictionary.Categories != null)
                    categories.Add(dictionary.Categories.First());
                info.SetCategories(categories);
                info.SaveToContent();
            }
            else
            {
                var registry = MPSingletons.MainWindow?.XmlRegistry;
                if (registry == null)
                    throw new InvalidOperationException(Properties.Localizable.StrSoftwareHasToBeInSyncModeInOrderToModifyMC_CONFIGFile_);
                var doc = new XDocument();
                using (var writer = doc.CreateWriter())
                    ParameterRepository.SerializeToXMLWriter(writer, dictionary, false);
                registry.SetXmlContent(string.Format(_keyCoEInfoTemplate, vid, pid), doc.Root);
            }
            Result = string.Format(Properties.Localizable.StrCoEWrittenOn_0_, ProductName ?? _device.DisplayName);
        }

        /// <summary>
        /// Puts the picked device's object dictionary on the clipboard, one entry a line.
        /// </summary>
        public void CopyDictionaryToClipboard()
        {
            var text = new StringBuilder();
            foreach (var info in CreateDictionary().ObjectInfos ?? new ObjectInfo_t[0])
                text.AppendFormat(CultureInfo.InvariantCulture, "{0}\t{1}\t{2}\t${3:X4}\t{4}\r\n", new Object_t(info.Index, info.SubIndex), info.Name, (DataType)info.DataType, info.Access, info.DataType);
            System.Windows.Clipboard.SetText(text.ToString());
        }

        #endregion
    }
}
