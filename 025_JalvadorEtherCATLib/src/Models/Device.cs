using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.EtherCATLib.EC_EXTEND;
using Jalvador.EtherCATLib.ESI;
using Jalvador.EtherCATLib.Interfaces;
using Jalvador.EtherCATLib.Models.EniWrapper;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// One device of a device description (ESI) file: identity, sync managers, FMMUs, PDO
    /// assignments, slots, init commands, DC settings and the EC_EXTEND profile values. Catalogue
    /// devices are cloned for each slave of a network configuration.
    /// </summary>
    public class Device : NotifyPropertyChangedBase, IDisposable
    {
        #region Fields

        /// <summary>
        /// Characters a profile name may not hold (the profile name becomes a controller symbol).
        /// </summary>
        public static readonly char[] InvalidChars = new char[] { ' ', ',', '(', ')', '-', '.', ':', ';', '/', '\\', '"', '\'', '[', ']', '{', '}', '<', '>', '=', '+', '*', '&', '|', '!', '?', '#', '%', '@', '$', '^', '~', '`' };

        // Init command transition coding
        private static readonly Dictionary<string, int> _transitionCodes = new Dictionary<string, int>()
        {
            { "IP", 0x0001 }, { "PS", 0x0002 }, { "PI", 0x0004 }, { "SP", 0x0008 },
            { "SO", 0x0010 }, { "SI", 0x0020 }, { "OS", 0x0040 }, { "OP", 0x0080 },
            { "OI", 0x0100 }, { "IB", 0x0200 }, { "BI", 0x0400 }, { "II", 0x0800 },
            { "PP", 0x1000 }, { "SS", 0x2000 }
        };

        private const string RXPDO_ASSIGN_ADDRESS = "0x1C12";
        private const string TXPDO_ASSIGN_ADDRESS = "0x1C13";
        private const string SLOT_MODULE_LIST_ADDRESS = "0xF030";

        private readonly IEtherCATSlaveInformation _esiFile;
        private readonly string _fileName;
        private readonly string _vendorId;
        private readonly string _productCode;
        private readonly string _revisionNo;
        private readonly string _vendorName;
        private readonly Group _group;
        private string _name;
        private readonly string _physics;
        private readonly object _productImage;
        private readonly List<SyncManager> _syncManagers;
        private readonly IEnumerable<FieldMemoryManagerUnit> _fmmus;
        private readonly bool _isDataLinkLayer;
        private readonly bool _supportsCoEInfo;
        private readonly IEnumerable<PDOMappingTemplate> _txTemplates;
        private readonly IEnumerable<PDOMappingTemplate> _rxTemplates;
        private readonly IEnumerable<PDOMappingTemplate> _knownTxPDO;
        private readonly IEnumerable<PDOMappingTemplate> _knownRxPDO;
        private readonly IEnumerable<SlotTemplate> _slotTemplates;
        private readonly Dictionary<string, IEnumerable<ObjectInfo>> _objectDictionary;
        private readonly IEnumerable<InitCmd> _importedInitCmds;
        private readonly IEnumerable<DCMode> _dcModes;
        private readonly uint _slotPdoIncrement;
        private readonly uint _slotIndexIncrement;
        private readonly int? _deviceProfileNo;
        private readonly IEnumerable<ObjectInfo> _knownRxPdoObjects;
        private readonly IEnumerable<ObjectInfo> _knownTxPdoObjects;
        private readonly Dictionary<string, IReadOnlyList<ObjectEntry>> _dictionaryBoxes;
        private readonly Dictionary<string, IReadOnlyList<ObjectEntry>> _dictionarySlots;
        private readonly IEnumerable<JalvadorEtherCATProfileInfo> _etherCATProfiles;
        private readonly DCSettings _dcSettings;
        private readonly PortConfiguration _ports;

        private readonly ObservableCollection<PDOMapping> _rxChannels = new ObservableCollection<PDOMapping>();
        private readonly ObservableCollection<PDOMapping> _txChannels = new ObservableCollection<PDOMapping>();
        private readonly PDOAssignment _rxPDO;
        private readonly PDOAssignment _txPDO;
        private readonly ObservableCollection<Slot> _slots = new ObservableCollection<Slot>();
        private readonly ObservableCollection<InitCmd> _initCmds = new ObservableCollection<InitCmd>();

        private string _profileName = string.Empty;
        private string _atype = "NONE";
        private string _slaveType = "UNKNOWN";
        private string _ctrlMode = string.Empty;
        private string _acount = "0";
        private string _din = "0";
        private string _dout = "0";
        private string _ain = "0";
        private string _aout = "0";
        private string _vrInAddress = string.Empty;
        private string _vrOutAddress = string.Empty;
        private bool _useLrdLwr;
        private string _cmd = string.Empty;
        private string _state = "DEVICE_STATE_SAFEOP, DEVICE_STATE_OP";
        private string _controlWord = string.Empty;
        private string _identificationReg134 = string.Empty;
        private string _mboxStartupProtocol = string.Empty;
        private string _mboxProtocols = string.Empty;
        private string _mboxRate = "100";
        private string _initCmdName = string.Empty;
        private bool _isModified;
        private bool _updatingSDO;
        private IProcessVariableMappingFactory _mappingFactory;
        private ControllerResourceManager _resourceManager;

        #endregion Fields

        /// <summary>
        /// The product image is an ImageSource; it is passed untyped so that the model also loads
        /// where no WPF imaging is available.
        /// </summary>
        public Device(
            IEtherCATSlaveInformation esiFile, string fileName, string vendorId, string productCode, string revisionNo,
            string vendorName, Group group, string name, string physics, object productImage,
            IEnumerable<SyncManager> syncManagers, IEnumerable<FieldMemoryManagerUnit> FMMUs, string mboxProtocols,
            bool isDataLinkLayer, bool supportsCoEInfo,
            IEnumerable<PDOMappingTemplate> txPDO, IEnumerable<PDOMappingTemplate> rxPDO,
            IEnumerable<PDOMappingTemplate> knownTxPDO, IEnumerable<PDOMappingTemplate> knownRxPDO,
            IEnumerable<SlotTemplate> slots, Dictionary<string, IEnumerable<ObjectInfo>> objectDictionary,
            IEnumerable<InitCmd> initializationCommands, IEnumerable<DCMode> dcMode, bool useLRD_LWR,
            uint slotPdoEntryOffset, uint slotPdoEntryIndexOffset, int? deviceProfileNo,
            IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects,
            Dictionary<string, IReadOnlyList<ObjectEntry>> dictionaryBoxes, Dictionary<string, IReadOnlyList<ObjectEntry>> dictionarySlots,
            IEnumerable<JalvadorEtherCATProfileInfo> etherCATProfiles, DCSettings dcSettings)
        {
            _esiFile = esiFile;
            _fileName = fileName;
            _vendorId = vendorId;
            _productCode = productCode;
            _revisionNo = revisionNo;
            _vendorName = vendorName;
            _group = group;
            _name = name ?? string.Empty;
            _physics = physics ?? string.Empty;
            _productImage = productImage;
            _syncManagers = (syncManagers ?? Enumerable.Empty<SyncManager>()).ToList();
            _fmmus = (FMMUs ?? Enumerable.Empty<FieldMemoryManagerUnit>()).ToList();
            _mboxProtocols = mboxProtocols ?? string.Empty;
            _isDataLinkLayer = isDataLinkLayer;
            _supportsCoEInfo = supportsCoEInfo;
            _txTemplates = txPDO ?? Enumerable.Empty<PDOMappingTemplate>();
            _rxTemplates = rxPDO ?? Enumerable.Empty<PDOMappingTemplate>();
            _knownTxPDO = knownTxPDO;
            _knownRxPDO = knownRxPDO;
            _slotTemplates = slots ?? Enumerable.Empty<SlotTemplate>();
            _objectDictionary = objectDictionary ?? new Dictionary<string, IEnumerable<ObjectInfo>>();
            _importedInitCmds = (initializationCommands ?? Enumerable.Empty<InitCmd>()).ToList();
            _dcModes = (dcMode ?? Enumerable.Empty<DCMode>()).ToList();
            _useLrdLwr = useLRD_LWR;
            _slotPdoIncrement = slotPdoEntryOffset;
            _slotIndexIncrement = slotPdoEntryIndexOffset;
            _deviceProfileNo = deviceProfileNo;
            _knownRxPdoObjects = knownRxPdoObjects;
            _knownTxPdoObjects = knownTxPdoObjects;
            _dictionaryBoxes = dictionaryBoxes ?? new Dictionary<string, IReadOnlyList<ObjectEntry>>();
            _dictionarySlots = dictionarySlots ?? new Dictionary<string, IReadOnlyList<ObjectEntry>>();
            _etherCATProfiles = (etherCATProfiles ?? Enumerable.Empty<JalvadorEtherCATProfileInfo>()).ToList();
            _dcSettings = dcSettings;
            _ports = new PortConfiguration(_physics);

            // Logical read/write is used for cyclic data when LRD/LWR is enabled
            if (_useLrdLwr)
            {
                _cmd = "LRW";
            }

            // The first listed protocol becomes the startup protocol
            _mboxStartupProtocol = _mboxProtocols.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? string.Empty;

            // Profile name may only contain uppercase letters, digits and underscores
            _profileName = ToProfileName(_name);
            _initCmdName = string.Format("SDO_{0}", _profileName);

            // Slots of a modular device start with the minimum number of each slot, holding the
            // default module
            foreach (SlotTemplate template in _slotTemplates)
            {
                for (uint i = 0; i < template.MinOccurrences; i++)
                {
                    AddSlot(new Slot(template, this));
                }
            }

            _slots.CollectionChanged += OnSlotsCollectionChanged;

            LoadChannels(_rxChannels, true);
            LoadChannels(_txChannels, false);

            // An assignment exists only when the device or one of its modules describes PDOs
            _rxPDO = _rxChannels.Any() || _rxTemplates.Any() || _slotTemplates.Any(s => s.Modules.Any(m => m.RxPDO != null)) ?
                new PDOAssignment(this, RXPDO_ASSIGN_ADDRESS, "RXPDO_PROFILE", string.Format("RxPDO Assignment ({0})", RXPDO_ASSIGN_ADDRESS), _rxChannels, _knownRxPDO, _dictionaryBoxes, true, _knownRxPdoObjects) :
                null;
            _txPDO = _txChannels.Any() || _txTemplates.Any() || _slotTemplates.Any(s => s.Modules.Any(m => m.TxPDO != null)) ?
                new PDOAssignment(this, TXPDO_ASSIGN_ADDRESS, "TXPDO_PROFILE", string.Format("TxPDO Assignment ({0})", TXPDO_ASSIGN_ADDRESS), _txChannels, _knownTxPDO, _dictionarySlots, false, _knownTxPdoObjects) :
                null;

            UpdateSDO();
            _isModified = false;
        }

        #region Static helpers

        /// <summary>
        /// Turns description file hex ("#x1A00") into the "0x1A00" form; other text is kept, and
        /// with oneLine decimal text is shown as hex too (e.g. "6656" becomes "0x1A00").
        /// </summary>
        public static string EsiHexToEcHex(string value, bool oneLine = false)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            value = value.Trim();
            if (value.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                return "0x" + value.Substring(2).ToUpperInvariant();
            }

            if (oneLine && !value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return string.Format("0x{0:X}", UInt32.Parse(value));
            }

            return value;
        }

        /// <summary>
        /// The reverse of <see cref="EsiHexToEcHex"/>: "0x1A00" becomes "#x1A00".
        /// </summary>
        public static string EcHexToEsiHex(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            value = value.Trim();
            if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                return "#x" + value.Substring(2);
            }

            return value;
        }

        /// <summary>
        /// Null or empty yields 0; "0x" or "#x" prefixed text is hexadecimal, other text decimal.
        /// </summary>
        public static uint ParseHexDecValue(string stringValue)
        {
            if (string.IsNullOrWhiteSpace(stringValue))
            {
                return 0;
            }

            stringValue = stringValue.Trim();
            if (stringValue.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ||
                stringValue.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                return UInt32.Parse(stringValue.Substring(2), NumberStyles.HexNumber);
            }

            return UInt32.Parse(stringValue);
        }

        public static bool IsNonZero(string value)
        {
            uint result;
            try
            {
                result = ParseHexDecValue(value);
            }
            catch (FormatException)
            {
                return false;
            }
            catch (OverflowException)
            {
                return true;
            }

            return result != 0;
        }

        /// <summary>
        /// "1" or "true" (any case) gives true; anything else false.
        /// </summary>
        public static bool BoolIntParse(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            bool result;
            if (bool.TryParse(value.Trim(), out result))
            {
                return result;
            }

            return IsNonZero(value);
        }

        /// <summary>
        /// Hex text of the bytes, optionally in reverse order (a little-endian number shown as a
        /// value) and optionally with a "0x" prefix; null gives an empty string.
        /// </summary>
        public static string ByteArrToString(byte[] data, bool reverse, bool hexPrefix)
        {
            if (data == null)
            {
                return string.Empty;
            }

            IEnumerable<byte> bytes = reverse ? Enumerable.Reverse(data) : data;
            string text = bytes.Format(string.Empty, (byte b) => b.ToString("X2"));
            return hexPrefix ? "0x" + text : text;
        }

        /// <summary>
        /// Reads hex text (an optional "0x" prefix, separators ' ', '-', ':' and '.' are skipped)
        /// into bytes; an odd digit count gets a leading zero. With reverse the byte order is
        /// turned, so a value such as "0x1234" becomes the little-endian bytes 34 12.
        /// </summary>
        public static byte[] StringToByteArr(string value, bool reverse)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return new byte[0];
            }

            string text = value.Trim();
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) || text.StartsWith("#x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }

            text = new string(text.Where(c => c != ' ' && c != '-' && c != ':' && c != '.').ToArray());
            if (text.Length % 2 != 0)
            {
                text = "0" + text;
            }

            byte[] result = new byte[text.Length / 2];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = byte.Parse(text.Substring(i * 2, 2), NumberStyles.HexNumber);
            }

            if (reverse)
            {
                Array.Reverse(result);
            }

            return result;
        }

        /// <summary>
        /// Adds an offset to an index, giving "0x" and at least four hex digits; an empty index
        /// stays empty.
        /// </summary>
        public static string FormatIndex(string index, int offset)
        {
            if (string.IsNullOrWhiteSpace(index))
            {
                return index;
            }

            long value = ParseHexDecValue(index) + (long)offset;
            return string.Format("0x{0:X4}", value);
        }

        /// <summary>
        /// Comma separated transition codes, e.g. PS and SO give "2,16".
        /// </summary>
        public static string EsiTransitionToEcTransition(DeviceTypeMailboxCoEInitCmdTransition[] transition)
        {
            if (transition == null)
            {
                return string.Empty;
            }

            return transition.Format(",", t =>
            {
                int code;
                return _transitionCodes.TryGetValue(t.ToString(), out code) ? code.ToString() : string.Empty;
            });
        }

        /// <summary>
        /// The transition name of one code, e.g. 2 gives "PS".
        /// </summary>
        public static string EcTransitionToEsiTransition(int transition)
        {
            foreach (var code in _transitionCodes)
            {
                if (code.Value == transition)
                {
                    return code.Key;
                }
            }

            throw new ArgumentException(string.Format("Unknown init command transition {0}", transition));
        }

        public static SmFunction_t TranslateSMFunction(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("Sync manager type not specified");
            }

            // Boot mailboxes have the function of the normal mailboxes
            string function = value.StartsWith("Boot", StringComparison.OrdinalIgnoreCase) ? value.Substring(4) : value;
            try
            {
                return (SmFunction_t)Enum.Parse(typeof(SmFunction_t), function, true);
            }
            catch (Exception x)
            {
                throw new ArgumentException(string.Format("Unsupported sync manager type {0}", value), x);
            }
        }

        public static string TranslateRxAddressToName(string index, int bitLen, bool useSlotOffset, uint slotPdoEntryOffset, IEnumerable<ObjectInfo> knownRxPdoObjects)
        {
            return TranslateAddressToName(index, bitLen, useSlotOffset, slotPdoEntryOffset, knownRxPdoObjects, true);
        }

        public static string TranslateTxAddressToName(string index, int bitLen, bool useSlotOffset, uint slotPdoEntryOffset, IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            return TranslateAddressToName(index, bitLen, useSlotOffset, slotPdoEntryOffset, knownTxPdoObjects, false);
        }

        /// <summary>
        /// Index 0 is padding. Other indices are folded onto their base block (profile objects
        /// 0x6000-0xDFFF repeat every 0x800 per axis, or every slot offset in a module) and looked
        /// up among the known objects; an unknown object gets the default mapping for its length.
        /// </summary>
        private static string TranslateAddressToName(string index, int bitLen, bool useSlotOffset, uint slotPdoEntryOffset, IEnumerable<ObjectInfo> knownObjects, bool isRxPDO)
        {
            uint addr = ParseHexDecValue(index);
            if (addr == 0)
            {
                return "PADDING";
            }

            uint step = useSlotOffset && slotPdoEntryOffset != 0 ? slotPdoEntryOffset : 0x800;
            if ((addr >= 0x6000) && (addr <= 0xDFFF))
            {
                addr = 0x6000 + ((addr - 0x6000) % step);
            }

            ObjectInfo known = knownObjects?.FirstOrDefault(o => !string.IsNullOrEmpty(o.Address) && Pdo.ParseAddressIndex(o.Address) == addr);
            return known != null ? known.Name : Pdo.DefaultMapping(bitLen, isRxPDO);
        }

        /// <summary>
        /// Axis of a profile object: objects 0x6000-0xDFFF repeat every 0x800 for each axis, so
        /// 0x6840 is on axis 1; other objects are on axis 0.
        /// </summary>
        public static int CalculateAxisOffset(Pdo pdo)
        {
            if (pdo == null || string.IsNullOrWhiteSpace(pdo.Index))
            {
                return 0;
            }

            uint index = Pdo.ParseAddressIndex(pdo.IndexEffective);
            if (index >= 0x6000 && index <= 0xDFFF)
            {
                return (int)((index - 0x6000) / 0x800);
            }

            return 0;
        }

        /// <summary>
        /// True when the channel is one of the channels and no entry of them has an axis offset
        /// set by hand, so every entry keeps the offset its index gives.
        /// </summary>
        public static bool ChannelsHaveDefaultOffsets(PDOMapping pdo, IEnumerable<PDOMapping> channels)
        {
            if (!channels.Contains(pdo))
            {
                return false;
            }

            return channels.All(ch => ch.Entries.All(e => e.IsLastNULL || e.AxisOffset == CalculateAxisOffset(e).ToString()));
        }

        /// <summary>
        /// The English (1033) name, else the one of the current culture, else the first; null when
        /// there is none.
        /// </summary>
        public static string SelectTranslatedName(NameType[] names)
        {
            if (names == null || names.Length == 0)
            {
                return null;
            }

            NameType name = names.FirstOrDefault(n => n.LcId == "1033") ??
                names.FirstOrDefault(n => n.LcId == CultureInfo.CurrentUICulture.LCID.ToString()) ??
                names[0];
            return name.Value;
        }

        /// <summary>
        /// The same choice for the names of a saved network configuration.
        /// </summary>
        public static string SelectTranslatedName(ENI.NameType[] names)
        {
            return SelectTranslatedName(names?.Select(n => new NameType() { LcId = n.LcId, Value = n.Value }).ToArray());
        }

        public static int? ProfileNumber(ProfileType profile)
        {
            if (profile == null || !profile.ProfileNoSpecified)
            {
                return null;
            }

            return profile.ProfileNo;
        }

        public static uint GetSlotPdoIncrement(DeviceTypeSlots slots)
        {
            SlotType slot = slots?.Slot?.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s.SlotPdoIncrement));
            return slot != null ? ParseHexDecValue(EsiHexToEcHex(slot.SlotPdoIncrement)) : 0;
        }

        public static uint GetSlotPdoIndexIncrement(DeviceTypeSlots slots)
        {
            SlotType slot = slots?.Slot?.FirstOrDefault(s => !string.IsNullOrWhiteSpace(s.SlotIndexIncrement));
            return slot != null ? ParseHexDecValue(EsiHexToEcHex(slot.SlotIndexIncrement)) : 0;
        }

        public static IEnumerable<JalvadorEtherCATProfileInfo> LoadEtherCATProfileInfo(XmlElement[] vendorSpecific)
        {
            // A device without vendor specific data has no profile descriptions
            return JalvadorEtherCATProfileInfo.DescriptionsFromXml(vendorSpecific)?.ToList() ?? new List<JalvadorEtherCATProfileInfo>();
        }

        #endregion Static helpers

        #region Import

        public static ImageSource LoadImageData16x14(byte[] data)
        {
            if (data == null || data.Length == 0)
            {
                return null;
            }

            BitmapImage image = new BitmapImage();
            using (MemoryStream stream = new MemoryStream(data))
            {
                image.BeginInit();
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
            }
            image.Freeze();
            return image;
        }

        /// <summary>
        /// The file name is relative to the description file's folder.
        /// </summary>
        public static ImageSource LoadImageFile16x14(string fileName, string esiPath)
        {
            if (string.IsNullOrWhiteSpace(fileName))
            {
                return null;
            }

            string file = Path.Combine(Path.GetDirectoryName(esiPath) ?? string.Empty, fileName);
            return LoadImageData16x14(File.ReadAllBytes(file));
        }

        /// <summary>
        /// The image of the device's group; an unreadable image gives none.
        /// </summary>
        public static ImageSource ImportImage(EtherCATInfo esiFile, string groupType, string path)
        {
            GroupType group = esiFile?.Descriptions?.Groups?.FirstOrDefault(g => string.Equals(g.Type, groupType, StringComparison.OrdinalIgnoreCase));
            if (group == null || group.Item == null)
            {
                return null;
            }

            try
            {
                if (group.ItemElementName == ItemChoiceType1.ImageData16x14)
                {
                    return LoadImageData16x14(group.Item as byte[]);
                }
                if (group.ItemElementName == ItemChoiceType1.ImageFile16x14)
                {
                    return LoadImageFile16x14(group.Item.ToString(), path);
                }
            }
            catch (Exception ex)
            {
                Jalvador.SharedLibrary.Logger.LogMessage(Jalvador.SharedLibrary.LogMessageType.Error, ex.Message, ex);
            }

            return null;
        }

        public static IEnumerable<SyncManager> ImportSyncManagers(DeviceType dev)
        {
            List<SyncManager> list = new List<SyncManager>();
            if (dev.Sm != null)
            {
                for (int i = 0; i < dev.Sm.Length; i++)
                {
                    list.Add(new SyncManager(i, dev.Sm[i]));
                }
            }
            return list;
        }

        public static IEnumerable<FieldMemoryManagerUnit> ImportFMMUs(DeviceType dev)
        {
            List<FieldMemoryManagerUnit> list = new List<FieldMemoryManagerUnit>();
            if (dev.Fmmu != null)
            {
                foreach (DeviceTypeFmmu fmmu in dev.Fmmu)
                {
                    list.Add(new FieldMemoryManagerUnit()
                    {
                        Function = fmmu.Value,
                        Sm = fmmu.SmSpecified ? fmmu.Sm : -1,
                        Su = fmmu.SuSpecified ? fmmu.Su : -1,
                    });
                }
            }
            return list;
        }

        /// <summary>
        /// The mailbox protocols the device names, comma separated, e.g. "CoE,FoE".
        /// </summary>
        public static string ImportMboxProtocols(DeviceType dev)
        {
            List<string> protocols = new List<string>();
            if (dev.Mailbox != null)
            {
                if (dev.Mailbox.AoE != null) protocols.Add("AoE");
                if (dev.Mailbox.EoE != null) protocols.Add("EoE");
                if (dev.Mailbox.CoE != null) protocols.Add("CoE");
                if (dev.Mailbox.FoE != null) protocols.Add("FoE");
                if (dev.Mailbox.SoE != null) protocols.Add("SoE");
                if (dev.Mailbox.VoE != null) protocols.Add("VoE");
            }
            return string.Join(",", protocols);
        }

        public static bool SupportsCoEInfo(DeviceType dev)
        {
            return dev.Mailbox?.CoE != null && dev.Mailbox.CoE.SdoInfo;
        }

        public static IEnumerable<PDOMappingTemplate> ImportTxPDO(DeviceType dev, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            return dev.TxPdo == null ? new List<PDOMappingTemplate>() :
                dev.TxPdo.Select(pdo => new PDOMappingTemplate(pdo, false, null, knownRxPdoObjects, knownTxPdoObjects)).ToList();
        }

        public static IEnumerable<PDOMappingTemplate> ImportRxPDO(DeviceType dev, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            return dev.RxPdo == null ? new List<PDOMappingTemplate>() :
                dev.RxPdo.Select(pdo => new PDOMappingTemplate(pdo, true, null, knownRxPdoObjects, knownTxPdoObjects)).ToList();
        }

        public static IEnumerable<SlotTemplate> ImportSlots(DeviceType dev, IEnumerable<ModuleType> modules, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            if (dev.Slots?.Slot == null)
            {
                return new List<SlotTemplate>();
            }

            List<Module> moduleList = (modules ?? Enumerable.Empty<ModuleType>())
                .Select(m => new Module(m, knownRxPdoObjects, knownTxPdoObjects)).ToList();
            return dev.Slots.Slot.Select(slot => new SlotTemplate(slot, moduleList)).ToList();
        }

        public static IEnumerable<InitCmd> ImportInitCmds(DeviceType dev)
        {
            List<InitCmd> list = new List<InitCmd>();
            if (dev.Mailbox?.CoE?.InitCmd != null)
            {
                foreach (DeviceTypeMailboxCoEInitCmd cmd in dev.Mailbox.CoE.InitCmd)
                {
                    list.Add(new InitCmd_CoE(cmd));
                }
            }
            return list;
        }

        /// <summary>
        /// The DC operation modes the device describes.
        /// </summary>
        public static IEnumerable<DCMode> ImportDcMode(DeviceType dev)
        {
            List<DCMode> list = new List<DCMode>();
            if (dev.Dc?.OpMode != null)
            {
                foreach (DeviceTypeDCOpMode mode in dev.Dc.OpMode)
                {
                    list.Add(new DCMode(
                        mode.Name,
                        SelectTranslatedName(mode.Desc) ?? mode.Name,
                        (ushort)ParseHexDecValue(EsiHexToEcHex(mode.AssignActivate)),
                        mode.CycleTimeSync0 != null ? (uint)mode.CycleTimeSync0.Value : 0,
                        mode.CycleTimeSync0 != null && mode.CycleTimeSync0.FactorSpecified ? mode.CycleTimeSync0.Factor : 0,
                        mode.ShiftTimeSync0 != null ? (uint)mode.ShiftTimeSync0.Value : 0,
                        mode.ShiftTimeSync0 != null && mode.ShiftTimeSync0.FactorSpecified ? mode.ShiftTimeSync0.Factor : 0,
                        mode.CycleTimeSync1 != null ? (uint)mode.CycleTimeSync1.Value : 0,
                        mode.CycleTimeSync1 != null && mode.CycleTimeSync1.FactorSpecified ? mode.CycleTimeSync1.Factor : 0,
                        mode.ShiftTimeSync1 != null ? (uint)mode.ShiftTimeSync1.Value : 0));
                }
            }
            return list;
        }

        /// <summary>
        /// Null for a device without distributed clocks.
        /// </summary>
        public static DCSettings ImportDCSettings(DeviceType dev)
        {
            if (dev.Dc == null)
            {
                return null;
            }

            // Any device with distributed clocks can be the reference clock unless it says otherwise
            return new DCSettings(dev.Dc.PotentialReferenceClockSpecified ? dev.Dc.PotentialReferenceClock : true, ImportDcMode(dev));
        }

        /// <summary>
        /// The object dictionaries of the modules, keyed by module ident as a decimal number.
        /// Dictionary files are read relative to the description file. vendorName is the
        /// vendor the modules belong to.
        /// </summary>
        public static Dictionary<string, IEnumerable<ObjectInfo>> LoadModuleDictionaries(string path, string vendorName, IEnumerable<ModuleType> modules, ICommunicationsContext oc)
        {
            Dictionary<string, IEnumerable<ObjectInfo>> result = new Dictionary<string, IEnumerable<ObjectInfo>>();
            foreach (ModuleType module in modules ?? Enumerable.Empty<ModuleType>())
            {
                // A cancelled load keeps the dictionaries read so far
                if (oc != null && oc.Cancel)
                {
                    break;
                }

                if (module?.Type == null || module.Profile == null)
                {
                    continue;
                }

                string key = ParseHexDecValue(EsiHexToEcHex(module.Type.ModuleIdent)).ToString();
                if (result.ContainsKey(key))
                {
                    continue;
                }

                IEnumerable<ObjectInfo> objects = LoadDictionary(module.Profile.Item, path);
                if (objects != null)
                {
                    result[key] = objects;
                }
            }
            return result;
        }

        /// <summary>
        /// The module dictionaries plus, under the empty key, the device's own dictionary. A
        /// device without one gets the objects of its PDO entries.
        /// </summary>
        public static Dictionary<string, IEnumerable<ObjectInfo>> LoadObjectDictionary(DeviceType dev, string path, Dictionary<string, IEnumerable<ObjectInfo>> moduleDictionaries, IEnumerable<PDOMappingTemplate> rxPDO, IEnumerable<PDOMappingTemplate> txPDO)
        {
            Dictionary<string, IEnumerable<ObjectInfo>> result = new Dictionary<string, IEnumerable<ObjectInfo>>(moduleDictionaries ?? new Dictionary<string, IEnumerable<ObjectInfo>>());

            IEnumerable<ObjectInfo> own = null;
            if (dev.Profile != null)
            {
                foreach (DeviceTypeProfile profile in dev.Profile)
                {
                    own = LoadDictionary(profile.Item, path);
                    if (own != null)
                    {
                        break;
                    }
                }
            }

            if (own == null)
            {
                List<ObjectInfo> fromPdo = new List<ObjectInfo>();
                foreach (PDOMappingTemplate template in (rxPDO ?? Enumerable.Empty<PDOMappingTemplate>()).Concat(txPDO ?? Enumerable.Empty<PDOMappingTemplate>()))
                {
                    foreach (Pdo entry in template.Entries.Where(e => !string.IsNullOrEmpty(e.Index) && ParseHexDecValue(e.Index) != 0))
                    {
                        if (fromPdo.FirstOrDefault(o => Pdo.CompareAddress(o.Address, entry.Address) == 0) == null)
                        {
                            ObjectAccessMode access = template.IsRxPdo ? ObjectAccessMode.Write : ObjectAccessMode.Read;
                            fromPdo.Add(new ObjectInfo(entry.Name, entry.Address, entry.DataType, entry.BitLenRemote, Enumerable.Empty<ObjectEntry>(), access, access));
                        }
                    }
                }
                own = fromPdo;
            }

            result[string.Empty] = own;
            return result;
        }

        private static IEnumerable<ObjectInfo> LoadDictionary(object item, string path)
        {
            DictionaryType dictionary = item as DictionaryType;
            if (dictionary == null && item is string file && !string.IsNullOrWhiteSpace(file))
            {
                string fullPath = Path.Combine(Path.GetDirectoryName(path) ?? string.Empty, file);
                if (File.Exists(fullPath))
                {
                    using (XmlReader reader = XmlReader.Create(fullPath))
                    {
                        EtherCATDict dict = (EtherCATDict)new System.Xml.Serialization.XmlSerializer(typeof(EtherCATDict)).Deserialize(reader);
                        dictionary = dict?.Dictionary;
                    }
                }
            }

            if (dictionary?.Objects == null)
            {
                return null;
            }

            List<ObjectInfo> objects = new List<ObjectInfo>();
            foreach (ObjectType obj in dictionary.Objects)
            {
                if (obj?.Index?.Value == null)
                {
                    continue;
                }

                string address = EsiHexToEcHex(obj.Index.Value, true);
                DataTypeType dataType = dictionary.DataTypes?.FirstOrDefault(t => t.Name == obj.Type);
                List<ObjectEntry> entries = new List<ObjectEntry>();
                if (dataType?.Items != null)
                {
                    foreach (SubItemType sub in dataType.Items.OfType<SubItemType>())
                    {
                        entries.Add(new ObjectEntry(sub.Name, string.Format("{0}:{1}", address, ParseHexDecValue(EsiHexToEcHex(sub.SubIdx))), sub.Type, sub.BitSize.ToString(), ObjectAccessMode.All, ObjectAccessMode.All, null));
                    }
                }

                objects.Add(new ObjectInfo(SelectTranslatedName(obj.Name), address, obj.Type, obj.BitSize.ToString(), entries));
            }
            return objects;
        }

        /// <summary>
        /// Flattens objects to their mappable entries (an object without sub entries is its own
        /// entry), sorted by address. The first list (slots) holds what TxPDOs may map, the
        /// second (outputs) what RxPDOs may map.
        /// </summary>
        public static IReadOnlyList<ObjectEntry> FilterDictionary(IEnumerable<ObjectInfo> objects, bool outputs = false)
        {
            ObjectAccessMode needed = outputs ? ObjectAccessMode.Write : ObjectAccessMode.Read;
            List<ObjectEntry> entries = new List<ObjectEntry>();
            foreach (ObjectInfo obj in objects ?? Enumerable.Empty<ObjectInfo>())
            {
                IEnumerable<ObjectEntry> candidates = obj.Entries != null && obj.Entries.Any() ? obj.Entries : new ObjectEntry[] { obj };
                entries.AddRange(candidates.Where(e => !string.IsNullOrEmpty(e.Address) && (e.PdoAccess & needed) != 0));
            }
            entries.Sort((a, b) => Pdo.CompareAddress(a.Address, b.Address));
            return entries;
        }

        public static Dictionary<string, IReadOnlyList<ObjectEntry>> FilterDictionary(Dictionary<string, IEnumerable<ObjectInfo>> dictionaries, bool outputs = false)
        {
            Dictionary<string, IReadOnlyList<ObjectEntry>> result = new Dictionary<string, IReadOnlyList<ObjectEntry>>();
            foreach (var item in dictionaries ?? new Dictionary<string, IEnumerable<ObjectInfo>>())
            {
                result[item.Key] = FilterDictionary(item.Value, outputs);
            }
            return result;
        }

        /// <summary>
        /// A copy of the module dictionaries where each module also holds the device's own
        /// entries, and the empty key holds the device's entries alone.
        /// </summary>
        public static Dictionary<string, IReadOnlyList<ObjectEntry>> CopyModuleDictionaries(Dictionary<string, IReadOnlyList<ObjectEntry>> dictionaries, IReadOnlyList<ObjectEntry> deviceEntries)
        {
            Dictionary<string, IReadOnlyList<ObjectEntry>> result = new Dictionary<string, IReadOnlyList<ObjectEntry>>();
            foreach (var item in dictionaries)
            {
                List<ObjectEntry> merged = new List<ObjectEntry>(item.Value);
                merged.AddRange(deviceEntries.Where(e => merged.FirstOrDefault(m => Pdo.CompareAddress(m.Address, e.Address) == 0) == null));
                merged.Sort((a, b) => Pdo.CompareAddress(a.Address, b.Address));
                result[item.Key] = merged;
            }
            result[string.Empty] = deviceEntries;
            return result;
        }

        private static string ToProfileName(string productName)
        {
            string profileName = (productName ?? string.Empty).ToUpperInvariant();
            foreach (char c in InvalidChars)
            {
                profileName = profileName.Replace(c, '_');
            }
            while (profileName.Contains("__"))
            {
                profileName = profileName.Replace("__", "_");
            }
            return profileName.Trim('_');
        }

        #endregion Import

        #region Identity

        public IEtherCATSlaveInformation Esi => _esiFile;

        public string FileName => _fileName;

        public string VendorID => _vendorId;

        public string ProductCode => _productCode;

        public string Revision => _revisionNo;

        public string VendorName => _vendorName;

        public string ProductName => _name;

        public Group Group => _group;

        public string Physics => _physics;

        public PortConfiguration Ports => _ports;

        public ImageSource ProductImage => _productImage as ImageSource;

        public string DisplayName => string.Format("{0}, rev. {1}", ProductName, Revision);

        /// <summary>
        /// The product name in upper case, with every character a file name cannot hold (and
        /// blanks) replaced by '_': the ESI import wizard names the profile file after it
        /// (EC_EXTEND_&lt;name&gt;.txt).
        /// </summary>
        public string ProductNameUpperCaseEscaped
        {
            get
            {
                var invalid = System.IO.Path.GetInvalidFileNameChars();
                return new string((ProductName ?? string.Empty).ToUpperInvariant()
                    .Select(c => char.IsWhiteSpace(c) || Array.IndexOf(invalid, c) >= 0 ? '_' : c).ToArray());
            }
        }

        public int? DeviceProfileNo => _deviceProfileNo;

        public IEnumerable<JalvadorEtherCATProfileInfo> EtherCATProfiles => _etherCATProfiles;

        public bool IsDataLinkLayer => _isDataLinkLayer;

        #endregion Identity

        #region ESC

        public IEnumerable<SyncManager> SyncManagers => _syncManagers;

        /// <summary>
        /// Adds the boot mailboxes (used for firmware download in the BOOT state): copies of the
        /// mailbox sync managers with the BOOTMBOXOUT and BOOTMBOXIN functions, once.
        /// </summary>
        public void AddBootMBox()
        {
            if (_syncManagers.Any(sm => IsBootMailbox(sm)))
            {
                return;
            }

            List<SyncManager> boot = _syncManagers
                .Where(sm => string.Equals(sm.Function, "MBOXOUT", StringComparison.OrdinalIgnoreCase) || string.Equals(sm.Function, "MBOXIN", StringComparison.OrdinalIgnoreCase))
                .Select(sm => sm.Clone("BOOT" + sm.Function.ToUpperInvariant())).ToList();
            if (boot.Any())
            {
                _syncManagers.AddRange(boot);
                NotifyPropertyChanged("SyncManagers");
                RaiseModified();
            }
        }

        public void RemoveBootMBox()
        {
            if (_syncManagers.RemoveAll(sm => IsBootMailbox(sm)) > 0)
            {
                NotifyPropertyChanged("SyncManagers");
                RaiseModified();
            }
        }

        private static bool IsBootMailbox(SyncManager sm)
        {
            return sm.Function != null && sm.Function.StartsWith("BOOT", StringComparison.OrdinalIgnoreCase);
        }

        public IEnumerable<FieldMemoryManagerUnit> FMMUs => _fmmus;

        /// <summary>
        /// Whether an FMMU reads the mailbox state.
        /// </summary>
        public bool HasMailboxFmmu => _fmmus.Any(f => f.IsMboxState);

        public DCSettings DCSettings => _dcSettings;

        /// <summary>
        /// The modes of the DC settings, so a mode chosen from here can be selected there.
        /// </summary>
        public IEnumerable<DCMode> SupportedDCModes => _dcSettings != null ? _dcSettings.Modes : _dcModes;

        /// <summary>
        /// AssignActivate of the selected DC mode as hex, empty when DC is not used.
        /// </summary>
        public string DcModeActivateValue
        {
            get
            {
                DCMode mode = _dcSettings?.SelectedMode;
                return mode != null && mode.IsDCUsed ? string.Format("0x{0:X4}", mode.AssignActivate) : string.Empty;
            }
        }

        #endregion ESC

        #region Object dictionary

        public Dictionary<string, IEnumerable<ObjectInfo>> ObjectDictionary => _objectDictionary;

        /// <summary>
        /// The device's own objects together with those of the modules in its slots.
        /// </summary>
        public IEnumerable<ObjectEntry> ActiveDictionary
        {
            get
            {
                List<ObjectEntry> entries = new List<ObjectEntry>();
                IEnumerable<ObjectInfo> own;
                if (_objectDictionary.TryGetValue(string.Empty, out own) && own != null)
                {
                    entries.AddRange(FilterDictionary(own).Concat(FilterDictionary(own, true)));
                }
                foreach (Slot slot in _slots.Where(s => s.Module != null))
                {
                    IEnumerable<ObjectInfo> objects;
                    if (_objectDictionary.TryGetValue(ParseHexDecValue(slot.ModuleId).ToString(), out objects) && objects != null)
                    {
                        entries.AddRange(FilterDictionary(objects).Concat(FilterDictionary(objects, true)));
                    }
                }
                return entries.Distinct().ToList();
            }
        }

        #endregion Object dictionary

        #region Slots

        public bool IsModular => _slotTemplates.Any();

        public IEnumerable<SlotTemplate> SlotTemplates => _slotTemplates;

        public ObservableCollection<Slot> Slots => _slots;

        public uint SlotPdoIncrement => _slotPdoIncrement;

        public uint SlotIndexIncrement => _slotIndexIncrement;

        private void AddSlot(Slot slot)
        {
            _slots.Add(slot);
        }

        private void OnSlotsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Slot slot in e.OldItems)
                {
                    slot.PropertyChanged -= OnSlotPropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (Slot slot in e.NewItems)
                {
                    slot.PropertyChanged += OnSlotPropertyChanged;
                }
            }
            RefreshSlotChannels();
        }

        private void OnSlotPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Module")
            {
                RefreshSlotChannels();
            }
        }

        /// <summary>
        /// The channels of the slots' modules follow the slots: they are dropped and made anew in
        /// slot order after the device's own channels.
        /// </summary>
        private void RefreshSlotChannels()
        {
            LoadChannels(_rxChannels, true);
            LoadChannels(_txChannels, false);
            RaiseModified();
            UpdateSDO();
        }

        #endregion Slots

        #region Process data

        public PDOAssignment RxPDO => _rxPDO;

        public PDOAssignment TxPDO => _txPDO;

        public IProcessVariableMappingFactory MappingFactory
        {
            get { return _mappingFactory; }
            set
            {
                if (_mappingFactory != value)
                {
                    _mappingFactory = value;
                    if (_rxPDO != null)
                    {
                        _rxPDO.MappingFactory = value;
                    }
                    if (_txPDO != null)
                    {
                        _txPDO.MappingFactory = value;
                    }
                    NotifyPropertyChanged("MappingFactory");
                }
            }
        }

        public ControllerResourceManager ResourceManager
        {
            get { return _resourceManager; }
            set
            {
                if (_resourceManager != value)
                {
                    _resourceManager = value;
                    NotifyPropertyChanged("ResourceManager");
                    NotifyPropertyChanged("Axes");
                }
            }
        }

        /// <summary>
        /// The controller axes given to this device; none without a resource manager.
        /// </summary>
        public IEnumerable<Axis> Axes => _resourceManager != null ? _resourceManager.GetAxesFor(this) : Enumerable.Empty<Axis>();

        /// <summary>
        /// Channels are made from the device's PDO descriptions, then from the slots' modules. A
        /// PDO described with a sync manager is used by default; exclusions are linked within
        /// the same slot.
        /// </summary>
        private void LoadChannels(ObservableCollection<PDOMapping> channels, bool rx)
        {
            // Channels of slots are kept while the slot keeps its module, so their entries stay
            List<PDOMapping> old = channels.ToList();
            List<Tuple<PDOMapping, PDOMappingTemplate>> created = new List<Tuple<PDOMapping, PDOMappingTemplate>>();
            List<PDOMapping> result = new List<PDOMapping>();

            foreach (PDOMappingTemplate template in rx ? _rxTemplates : _txTemplates)
            {
                PDOMapping existing = old.FirstOrDefault(c => c.Slot == null && c.Address == template.Index);
                result.Add(existing ?? CreateChannel(template, null, created));
            }

            foreach (Slot slot in _slots)
            {
                IEnumerable<PDOMappingTemplate> templates = rx ? slot.RxPDOMappings : slot.TxPDOMappings;
                foreach (PDOMappingTemplate template in templates ?? Enumerable.Empty<PDOMappingTemplate>())
                {
                    PDOMapping existing = old.FirstOrDefault(c => c.Slot == slot && c.Address == template.Index);
                    result.Add(existing ?? CreateChannel(template, slot, created));
                }
            }

            foreach (var pair in created)
            {
                foreach (string excluded in pair.Item2.Excluded ?? Enumerable.Empty<string>())
                {
                    PDOMapping other = result.FirstOrDefault(c => c != pair.Item1 && c.Slot == pair.Item1.Slot &&
                        ParseHexDecValue(c.Address) == ParseHexDecValue(EsiHexToEcHex(excluded)));
                    if (other != null)
                    {
                        pair.Item1.AddMutuallyExclusiveChannel(other);
                    }
                }
            }

            foreach (PDOMapping channel in old.Where(c => !result.Contains(c)))
            {
                channels.Remove(channel);
                channel.Dispose();
            }
            for (int i = 0; i < result.Count; i++)
            {
                if (i < channels.Count && channels[i] == result[i])
                {
                    continue;
                }
                if (channels.Contains(result[i]))
                {
                    channels.Move(channels.IndexOf(result[i]), i);
                }
                else
                {
                    channels.Insert(i, result[i]);
                }
            }

            // Used by default only once all channels and their exclusions are known
            foreach (var pair in created)
            {
                if (pair.Item2.SyncManager >= 0)
                {
                    pair.Item1.IsUsed = true;
                }
            }
        }

        private PDOMapping CreateChannel(PDOMappingTemplate template, Slot slot, List<Tuple<PDOMapping, PDOMappingTemplate>> created)
        {
            PDOMapping channel = new PDOMapping(template.Name, template.Index, template.IsReadOnly, template.IsMandatory,
                template.Entries.Where(e => !e.IsLastNULL || !string.IsNullOrEmpty(e.Index)), slot, this, template.SyncManager);
            created.Add(Tuple.Create(channel, template));
            return channel;
        }

        #endregion Process data

        #region Init commands

        public ObservableCollection<InitCmd> InitCmds => _initCmds;

        public string InitCmdName
        {
            get { return _initCmdName; }
            set
            {
                if (_initCmdName != value)
                {
                    _initCmdName = value;
                    NotifyPropertyChanged("InitCmdName");
                }
            }
        }

        /// <summary>
        /// Rebuilds the generated start-up commands: imported and user commands stay, then for a
        /// CoE device the module list of the slots, the modules' own commands, and for each PDO
        /// assignment the mapping of every used changeable channel followed by the assignment
        /// itself (count cleared first, set last).
        /// </summary>
        public void UpdateSDO()
        {
            if (_updatingSDO)
            {
                return;
            }

            _updatingSDO = true;
            try
            {
                List<InitCmd> kept = _initCmds.Where(c => c.Origin == InitCmdOrigin.User ||
                    (c.Origin == InitCmdOrigin.Imported && !(c is InitCmd_CoE_SlotMboxInit))).ToList();
                if (!_initCmds.Any())
                {
                    kept.AddRange(_importedInitCmds);
                }

                List<InitCmd> generated = new List<InitCmd>();
                if (_mboxProtocols.IndexOf("CoE", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    if (IsModular)
                    {
                        List<Slot> used = _slots.Where(s => s.Module != null).ToList();
                        generated.Add(new InitCmd_CoE_SlotInitialize(SLOT_MODULE_LIST_ADDRESS, "0x00", "0x00", "1", "clear module list"));
                        for (int i = 0; i < used.Count; i++)
                        {
                            generated.Add(new InitCmd_CoE_SlotInitialize(SLOT_MODULE_LIST_ADDRESS, string.Format("0x{0:X2}", i + 1), string.Format("0x{0:X8}", ParseHexDecValue(used[i].ModuleId)), "4", string.Format("module {0}", i + 1)));
                        }
                        generated.Add(new InitCmd_CoE_SlotInitialize(SLOT_MODULE_LIST_ADDRESS, "0x00", string.Format("0x{0:X2}", used.Count), "1", "module count"));
                        foreach (Slot slot in used)
                        {
                            generated.AddRange(slot.Module.CreateMailBoxInitCmds(slot));
                        }
                    }

                    AddPdoCommands(generated, _rxPDO, true);
                    AddPdoCommands(generated, _txPDO, false);
                }

                _initCmds.Clear();
                foreach (InitCmd cmd in kept.Concat(generated))
                {
                    _initCmds.Add(cmd);
                }
            }
            finally
            {
                _updatingSDO = false;
            }
        }

        private static void AddPdoCommands(List<InitCmd> commands, PDOAssignment assignment, bool isRx)
        {
            if (assignment == null)
            {
                return;
            }

            List<PDOMapping> used = assignment.Channels.Where(c => c.IsUsed).ToList();
            foreach (PDOMapping channel in used.Where(c => !c.IsFixed))
            {
                List<Pdo> entries = channel.Entries.Where(e => !e.IsLastNULL).ToList();
                commands.Add(new InitCmd_CoE_PDO(channel.AddressEffective, "0x00", "0x00", "1", isRx, null, "clear PDO mapping"));
                for (int i = 0; i < entries.Count; i++)
                {
                    commands.Add(new InitCmd_CoE_PDO(channel.AddressEffective, string.Format("0x{0:X2}", i + 1), null, "4", isRx, entries[i], string.Format("map entry {0}", i + 1)));
                }
                commands.Add(new InitCmd_CoE_PDO(channel.AddressEffective, "0x00", string.Format("0x{0:X2}", entries.Count), "1", isRx, null, "PDO mapping count"));
            }

            commands.Add(new InitCmd_CoE_PDO(assignment.Address, "0x00", "0x00", "1", isRx, null, "clear PDO assignment"));
            for (int i = 0; i < used.Count; i++)
            {
                commands.Add(new InitCmd_CoE_PDO(assignment.Address, string.Format("0x{0:X2}", i + 1), used[i].AddressEffective, "2", isRx, null, string.Format("assign PDO {0}", i + 1)));
            }
            commands.Add(new InitCmd_CoE_PDO(assignment.Address, "0x00", string.Format("0x{0:X2}", used.Count), "1", isRx, null, "PDO assignment count"));
        }

        #endregion Init commands

        #region EC_EXTEND profile values

        public string ProfileName
        {
            get { return _profileName; }
            set
            {
                if (_profileName != value)
                {
                    _profileName = value;
                    NotifyPropertyChanged("ProfileName");
                }
            }
        }

        public string AType
        {
            get { return _atype; }
            set
            {
                if (_atype != value)
                {
                    _atype = value;
                    NotifyPropertyChanged("AType");
                }
            }
        }

        public string SlaveType
        {
            get { return _slaveType; }
            set
            {
                if (_slaveType != value)
                {
                    _slaveType = value;
                    NotifyPropertyChanged("SlaveType");
                }
            }
        }

        public string ControlMode
        {
            get { return _ctrlMode; }
            set
            {
                if (_ctrlMode != value)
                {
                    _ctrlMode = value;
                    NotifyPropertyChanged("ControlMode");
                }
            }
        }

        public string AxesCount
        {
            get { return _acount; }
            set
            {
                if (_acount != value)
                {
                    _acount = value;
                    NotifyPropertyChanged("AxesCount");
                    NotifyPropertyChanged("IsMultiAxes");
                }
            }
        }

        /// <summary>
        /// More than one axis; non-numeric text counts as one.
        /// </summary>
        public bool IsMultiAxes
        {
            get
            {
                int count;
                return !string.IsNullOrWhiteSpace(AxesCount) && Int32.TryParse(AxesCount, out count) && count > 1;
            }
        }

        /// <summary>
        /// A device with digital or analogue channels and no axes.
        /// </summary>
        public bool IsIODevice => !IsNonZero(AxesCount) &&
            (IsNonZero(DigitalInputs) || IsNonZero(DigitalOutputs) || IsNonZero(AnalogInputs) || IsNonZero(AnalogOutputs));

        public string DigitalInputs
        {
            get { return _din; }
            set
            {
                if (_din != value)
                {
                    _din = value;
                    NotifyPropertyChanged("DigitalInputs");
                }
            }
        }

        public string DigitalOutputs
        {
            get { return _dout; }
            set
            {
                if (_dout != value)
                {
                    _dout = value;
                    NotifyPropertyChanged("DigitalOutputs");
                }
            }
        }

        public string AnalogInputs
        {
            get { return _ain; }
            set
            {
                if (_ain != value)
                {
                    _ain = value;
                    NotifyPropertyChanged("AnalogInputs");
                }
            }
        }

        public string AnalogOutputs
        {
            get { return _aout; }
            set
            {
                if (_aout != value)
                {
                    _aout = value;
                    NotifyPropertyChanged("AnalogOutputs");
                }
            }
        }

        public string VRInAddress
        {
            get { return _vrInAddress; }
            set
            {
                if (_vrInAddress != value)
                {
                    _vrInAddress = value;
                    NotifyPropertyChanged("VRInAddress");
                }
            }
        }

        public string VROutAddress
        {
            get { return _vrOutAddress; }
            set
            {
                if (_vrOutAddress != value)
                {
                    _vrOutAddress = value;
                    NotifyPropertyChanged("VROutAddress");
                }
            }
        }

        public bool UseLrdLwr
        {
            get { return _useLrdLwr; }
            set
            {
                if (_useLrdLwr != value)
                {
                    _useLrdLwr = value;
                    NotifyPropertyChanged("UseLrdLwr");
                }
            }
        }

        public string Cmd
        {
            get { return _cmd; }
            set
            {
                if (_cmd != value)
                {
                    _cmd = value;
                    NotifyPropertyChanged("Cmd");
                }
            }
        }

        public string CyclicDataState
        {
            get { return _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;
                    NotifyPropertyChanged("CyclicDataState");
                }
            }
        }

        public string ControlWord
        {
            get { return _controlWord; }
            set
            {
                if (_controlWord != value)
                {
                    _controlWord = value;
                    NotifyPropertyChanged("ControlWord");
                }
            }
        }

        public string IdentificationRegister134
        {
            get { return _identificationReg134; }
            set
            {
                if (_identificationReg134 != value)
                {
                    _identificationReg134 = value;
                    NotifyPropertyChanged("IdentificationRegister134");
                }
            }
        }

        public string MboxStartupProtocol
        {
            get { return _mboxStartupProtocol; }
            set
            {
                if (_mboxStartupProtocol != value)
                {
                    _mboxStartupProtocol = value;
                    NotifyPropertyChanged("MboxStartupProtocol");
                }
            }
        }

        public string MboxProtocols
        {
            get { return _mboxProtocols; }
            set
            {
                if (_mboxProtocols != value)
                {
                    _mboxProtocols = value;
                    NotifyPropertyChanged("MboxProtocols");
                }
            }
        }

        public string MboxRate
        {
            get { return _mboxRate; }
            set
            {
                if (_mboxRate != value)
                {
                    _mboxRate = value;
                    NotifyPropertyChanged("MboxRate");
                }
            }
        }

        /// <summary>
        /// Counts the process data mapped to digital and analogue I/O targets and sets the cyclic
        /// command from the data directions: LRW when LRD/LWR is used, otherwise LWR, LRD or LRW.
        /// </summary>
        public void AutoCalculateIOAndCmd()
        {
            IEnumerable<Pdo> outputs = _rxPDO != null ? _rxPDO.ProcessData.Where(p => !p.IsLastNULL) : Enumerable.Empty<Pdo>();
            IEnumerable<Pdo> inputs = _txPDO != null ? _txPDO.ProcessData.Where(p => !p.IsLastNULL) : Enumerable.Empty<Pdo>();

            DigitalInputs = BitsMappedTo(inputs, "DIGITAL").ToString();
            DigitalOutputs = BitsMappedTo(outputs, "DIGITAL").ToString();
            AnalogInputs = inputs.Count(p => IsMappedTo(p, "ANALOG")).ToString();
            AnalogOutputs = outputs.Count(p => IsMappedTo(p, "ANALOG")).ToString();

            if (UseLrdLwr || (inputs.Any() && outputs.Any()))
            {
                Cmd = "LRW";
            }
            else if (outputs.Any())
            {
                Cmd = "LWR";
            }
            else if (inputs.Any())
            {
                Cmd = "LRD";
            }
            else
            {
                Cmd = string.Empty;
            }
        }

        private static bool IsMappedTo(Pdo pdo, string kind)
        {
            return !string.IsNullOrEmpty(pdo.MapTo) && pdo.MapTo.IndexOf(kind, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static int BitsMappedTo(IEnumerable<Pdo> pdos, string kind)
        {
            int bits = 0;
            foreach (Pdo pdo in pdos.Where(p => IsMappedTo(p, kind)))
            {
                int length;
                bits += int.TryParse(pdo.BitLenRemote, out length) ? length : 0;
            }
            return bits;
        }

        #endregion EC_EXTEND profile values

        #region Modification

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                }
            }
        }

        public void RaiseModified()
        {
            IsModified = true;
        }

        #endregion Modification

        /// <summary>
        /// A new device from the same description. copyProcessData takes over the used channels
        /// and their entries, copySlots the slots and their modules; the profile values are
        /// always copied.
        /// </summary>
        public Device Clone(bool copyProcessData, bool copySlots)
        {
            Device clone = new Device(_esiFile, _fileName, _vendorId, _productCode, _revisionNo, _vendorName, _group, _name, _physics, _productImage,
                _syncManagers.Select(sm => sm.Clone()).ToList(), _fmmus.Select(f => f.Clone()).ToList(), _mboxProtocols, _isDataLinkLayer, _supportsCoEInfo,
                _txTemplates, _rxTemplates, _knownTxPDO, _knownRxPDO, _slotTemplates, _objectDictionary, _importedInitCmds, _dcModes, _useLrdLwr,
                _slotPdoIncrement, _slotIndexIncrement, _deviceProfileNo, _knownRxPdoObjects, _knownTxPdoObjects, _dictionaryBoxes, _dictionarySlots,
                _etherCATProfiles, _dcSettings?.Clone());

            clone.ProfileName = ProfileName;
            clone.AType = AType;
            clone.SlaveType = SlaveType;
            clone.ControlMode = ControlMode;
            clone.AxesCount = AxesCount;
            clone.DigitalInputs = DigitalInputs;
            clone.DigitalOutputs = DigitalOutputs;
            clone.AnalogInputs = AnalogInputs;
            clone.AnalogOutputs = AnalogOutputs;
            clone.VRInAddress = VRInAddress;
            clone.VROutAddress = VROutAddress;
            clone.UseLrdLwr = UseLrdLwr;
            clone.Cmd = Cmd;
            clone.CyclicDataState = CyclicDataState;
            clone.ControlWord = ControlWord;
            clone.IdentificationRegister134 = IdentificationRegister134;
            clone.MboxStartupProtocol = MboxStartupProtocol;
            clone.MboxProtocols = MboxProtocols;
            clone.MboxRate = MboxRate;
            clone.InitCmdName = InitCmdName;

            if (copySlots)
            {
                while (clone.Slots.Count > 0)
                {
                    clone.Slots.RemoveAt(clone.Slots.Count - 1);
                }
                foreach (Slot slot in _slots)
                {
                    Slot copy = new Slot(slot.Template, clone);
                    clone.Slots.Add(copy);
                    copy.Module = slot.Module != null ? slot.Template.Modules.FirstOrDefault(m => m.Id == slot.Module.Id) : null;
                }
            }

            if (copyProcessData)
            {
                if (_rxPDO != null && clone._rxPDO != null)
                {
                    _rxPDO.CopyTo(clone._rxPDO);
                }
                if (_txPDO != null && clone._txPDO != null)
                {
                    _txPDO.CopyTo(clone._txPDO);
                }
            }

            // User commands are copied, so editing them on one device leaves the other alone
            foreach (InitCmd_CoE cmd in _initCmds.Where(c => c.Origin == InitCmdOrigin.User).OfType<InitCmd_CoE>())
            {
                clone._initCmds.Add(new InitCmd_CoE()
                {
                    Index = cmd.Index,
                    SubIndex = cmd.SubIndex,
                    Data = cmd.Data,
                    Length = cmd.Length,
                    Flags = cmd.Flags,
                    Transition = cmd.Transition
                });
            }
            clone.UpdateSDO();
            clone.IsModified = false;
            return clone;
        }

        /// <summary>
        /// A full copy (process data and slots); with includeProductNameSuffix the copy's product name
        /// ends in ProductNameSuffix, so it can be told from the device it was made from.
        /// </summary>
        public Device Clone(bool includeProductNameSuffix)
        {
            Device clone = Clone(copyProcessData: true, copySlots: true);
            if (includeProductNameSuffix)
                clone._name += ProductNameSuffix;
            return clone;
        }

        public const string ProductNameSuffix = " (copy)"; // this build's own value

        public void Dispose()
        {
            _slots.CollectionChanged -= OnSlotsCollectionChanged;
            foreach (PDOMapping channel in _rxChannels.Concat(_txChannels))
            {
                channel.Dispose();
            }
            foreach (Slot slot in _slots)
            {
                slot.PropertyChanged -= OnSlotPropertyChanged;
            }
        }
    }
}
