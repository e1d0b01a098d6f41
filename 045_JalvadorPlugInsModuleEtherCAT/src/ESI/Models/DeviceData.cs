/*
 * Holds one EtherCAT device description imported from an ESI source and writes it out as an
 * EC_EXTEND EtherCAT_t configuration. The constructor copies the identity data and derives a
 * profile name from the product name, then the SDO init-command list name from that. It also
 * builds Rx and Tx PDO assignments from the imported PDO lists and links mutually exclusive
 * channels. Editable settings are change-notifying properties for binding, with defaults set on
 * their fields. StoreTo then fills one vendor, one profile, one slave configuration, an optional
 * sync-manager configuration, optional Rx/Tx PDO lists and one SDO init-command list, all at index
 * 0 and cross-referenced by name. Static helpers convert ESI hex strings, transitions, sync
 * manager types and PDO addresses to their EC forms.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

using Jalvador.BaseLib;
using EC = Jalvador.EtherCATLib.EC_EXTEND;
using EsiLib = Jalvador.EtherCATLib.ESI;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    /// <summary>
    /// Change notification comes from NotifyPropertyChangedBase; every setter below raises it only
    /// when the new value differs under ordinal string or bool equality, so assigning the same
    /// value again fires no event.
    /// </summary>
    public class DeviceData : NotifyPropertyChangedBase
    {
        #region Members

        // EC Source name (usually file name)
        private string _sourceName = string.Empty;

        // Vendor/product identification
        private string _vendorID = string.Empty;
        private string _productID = string.Empty;

        private string _vendorName = string.Empty;
        private string _revision = string.Empty;
        private string _productName = string.Empty;

        // Parsed and normalized product name (spaces, commas, parentheses, dashes->underscores)
        private string _profileName = string.Empty;

        // EC Profile related
        private string _atype = "NONE";

        // EC Vendor related (this is backendless, normally stored in Vendor tag of EtherCAT.xml)
        private string _din = "0";
        private string _dout = "0";
        private string _ain = "0";
        private string _aout = "0";
        /// <summary>
        /// The I/O and axis counts are kept as decimal strings for binding; StoreSlvCfg parses each
        /// non-empty one with int.Parse, so non-numeric text makes the store throw FormatException,
        /// while the "0" defaults are written as 0 unless cleared.
        /// </summary>
        private string _acount = "0";
        /// <summary>
        /// Both VR addresses start empty, so StoreSlvCfg writes no VR element unless one of them is
        /// set.
        /// </summary>
        private string _vrInAddress = string.Empty;
        private string _vrOutAddress = string.Empty;

        // EC SlvCfg related
        private string _slaveType = "UNKNOWN";
        private string _ctrlMode = "NONE";
        private string _cmd = string.Empty;
        /// <summary>
        /// This default is written verbatim as the CycData State in StoreCyclicData.
        /// </summary>
        private string _state = "DEVICE_STATE_SAFEOP, DEVICE_STATE_OP";
        /// <summary>
        /// Besides being stored as CycData UseLrdLwr, a true value at construction sets Cmd to
        /// "LRW".
        /// </summary>
        private bool _useLrdLwr;

        private string _dcMode = "0x0300";
        private string _controlWord = string.Empty;
        /// <summary>
        /// Empty means StoreSlvCfg omits Register134; a non-empty value must be decimal text for
        /// int.Parse.
        /// </summary>
        private string _identificationReg134 = string.Empty;
        /// <summary>
        /// Filled by the constructor from the first entry of the mailbox protocol list.
        /// </summary>
        private string _mboxStartupProtocol = string.Empty;
        private string _mboxProtocols = string.Empty;
        /// <summary>
        /// Written as MailboxBaudrate unless cleared to an empty string.
        /// </summary>
        private string _mboxRate = "100";

        /// <summary>
        /// May be null; StoreTo writes EscCfgs only when this is non-null and non-empty, and
        /// LoadChannels tolerates null here.
        /// </summary>
        private IEnumerable<ESCConfig> _syncManagers;

        // EC TxPDO and RxPDO related
        private PDOAssignment _txPDO;

        /// <summary>
        /// Both assignments stay null when the matching imported PDO list is null or empty; StoreTo
        /// and StoreSlvCfg then skip them.
        /// </summary>
        private PDOAssignment _rxPDO;

        // Init commands
        private string _initCmdName;

        /// <summary>
        /// The instance is created once and never replaced, so bindings to InitCmds stay valid; the
        /// store methods write only the InitCmd_CoE items from it.
        /// </summary>
        private ObservableCollection<InitCmd> _initCmds = new ObservableCollection<InitCmd>();

        // UI auxiliary
        private ImageSource _productImage;

        /// <summary>
        /// Passed to both PDO assignments and exposed unchanged through Dictionary.
        /// </summary>
        private IEnumerable<ObjectInfo> _knownObjects;

        // Init command transition coding
        private const short ECAT_INITCMD_I_P = 0x0001;

        /// <summary>
        /// These constants are distinct single-bit values; EsiTransitionToEcTransition returns
        /// their decimal text, e.g. ECAT_INITCMD_S_O (0x0010) gives "16".
        /// </summary>
        private const short ECAT_INITCMD_P_S = 0x0002;
        private const short ECAT_INITCMD_P_I = 0x0004;
        private const short ECAT_INITCMD_S_P = 0x0008;
        private const short ECAT_INITCMD_S_O = 0x0010;
        private const short ECAT_INITCMD_S_I = 0x0020;
        private const short ECAT_INITCMD_O_S = 0x0040;
        private const short ECAT_INITCMD_O_P = 0x0080;
        private const short ECAT_INITCMD_O_I = 0x0100;
        private const short ECAT_INITCMD_I_B = 0x0200;
        private const short ECAT_INITCMD_B_I = 0x0400;

        #endregion Members

        // Common utilities
        public static string EsiHexToEcHex(string value, bool forceHexDisplay = false)
        {
            // Null, empty or whitespace input is returned unchanged, so callers can get null back.
            if (string.IsNullOrWhiteSpace(value))
            {
                return value;
            }

            // ESI hex such as "#x1A00": Substring(2) drops both the '#' and the character after
            // it, giving "0x1A00", with lowercase digits uppercased.
            if (value.StartsWith("#"))
            {
                return "0x" + value.Substring(2).ToUpperInvariant();
            }

            // Anything else is taken as decimal: with forceHexDisplay "6656" becomes "0x1A00",
            // otherwise the text is returned as is; when forced, Int32.Parse throws on non-decimal
            // text.
            return forceHexDisplay ? string.Format("0x{0:X}", Int32.Parse(value)) : value;
        }

        /// <summary>
        /// Only OP, OS, PS, SO and SP are mapped; every other transition value yields an empty
        /// string.
        /// </summary>
        private static string EsiTransitionToEcTransition(EsiLib.DeviceTypeMailboxCoEInitCmdTransition value)
        {
            switch (value)
            {
                // The result is the flag's decimal text, e.g. OP gives "128" because
                // ECAT_INITCMD_O_P is 0x0080.
                case EsiLib.DeviceTypeMailboxCoEInitCmdTransition.OP: return ECAT_INITCMD_O_P.ToString();
                case EsiLib.DeviceTypeMailboxCoEInitCmdTransition.OS: return ECAT_INITCMD_O_S.ToString();
                case EsiLib.DeviceTypeMailboxCoEInitCmdTransition.PS: return ECAT_INITCMD_P_S.ToString();
                case EsiLib.DeviceTypeMailboxCoEInitCmdTransition.SO: return ECAT_INITCMD_S_O.ToString();
                case EsiLib.DeviceTypeMailboxCoEInitCmdTransition.SP: return ECAT_INITCMD_S_P.ToString();
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Each transition goes through the single-value overload and "," is passed as separator to
        /// the Format extension; PS and SO, for instance, contribute "2" and "16". A null array is
        /// not checked here.
        /// </summary>
        public static string EsiTransitionToEcTransition(EsiLib.DeviceTypeMailboxCoEInitCmdTransition[] transition)
        {
            return transition.Format(",", t => EsiTransitionToEcTransition(t));
        }

        public static string ByteArrToString(byte[] data)
        {
            // Each byte becomes two uppercase hex digits and the separator is empty, so 0x0A and
            // 0xFF come out as "0A" and "FF" side by side.
            return data.Format(string.Empty, (byte b) => { return b.ToString("X2"); });
        }

        public static EC.SmFunction_t TranslateSMFunction(string value)
        {
            // A null or empty type is rejected with ArgumentNullException before any parse is
            // tried.
            if (string.IsNullOrEmpty(value))
            {
                throw new ArgumentNullException("Sync manager type not specified");
            }

            try
            {
                // Enum.Parse compares case-sensitively by default, so the text is uppercased first
                // and input in any letter case is matched in uppercase; Enum.Parse also accepts
                // numeric text, and any failure is rethrown below as ArgumentException with the
                // original as inner exception.
                return (EC.SmFunction_t)Enum.Parse(typeof(EC.SmFunction_t), value.ToUpperInvariant());
            }
            catch (Exception x)
            {
                throw new ArgumentException(string.Format("Unsupported sync manager type {0}", value), x);
            }
        }

        public static string TranslateRxAddressToName(string index)
        {
            // Rx addresses are looked up in KnownRxPdoObjects, Tx addresses in KnownTxPdoObjects;
            // both go through the same base-address normalization.
            return TranslateAddressToName(index, EC_EXTENDContentModel.KnownRxPdoObjects);
        }

        public static string TranslateTxAddressToName(string index)
        {
            return TranslateAddressToName(index, EC_EXTENDContentModel.KnownTxPdoObjects);
        }

        private static string TranslateAddressToName(string index, IEnumerable<EC_EXTENDContentModel.KnownPdoEntry> entries)
        {
            // Normalize supplied index value to its base address in hexadecimal string format.
            index = CalculateBaseAddress(index);

            // Comparison ignores case, so "0x6040" also matches an entry written "0X6040"; with
            // duplicate indexes the first entry in the table wins.
            var entry = (from e in entries where String.Compare(e.Index, index, true) == 0 select e).FirstOrDefault();

            if (entry == null)
            {
                // Any index without a known entry is named "PADDING", including zero or empty
                // input, which CalculateBaseAddress turns into an empty string.
                return "PADDING";
            }
            else
            {
                return entry.Name;
            }
        }

        /// <summary>
        /// Accepts decimal ("6674") or 0x-prefixed hex in either letter case ("0x1A12", "0X1A12"),
        /// both giving 6674; null or empty gives 0.
        /// </summary>
        public static uint ParseHexDecValue(string stringValue)
        {
            if (string.IsNullOrEmpty(stringValue))
            {
                return 0;
            }

            // Textual representation might be hexa- or decadecimal, e.g. "0x1A12"/"6674",
            // use 0x prefix as token to detect hexadecimal value
            if (!stringValue.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                // UInt32.Parse throws FormatException for non-numeric text and OverflowException
                // above the uint range or for negative numbers.
                return UInt32.Parse(stringValue);
            }
            else
            {
                // NumberStyles.HexNumber does not accept a prefix, which is why the two prefix
                // characters are cut off first.
                return UInt32.Parse(
                    stringValue.Substring(2),
                    System.Globalization.NumberStyles.HexNumber);
            }
        }

        private static string CalculateBaseAddress(string index)
        {
            // A zero result, from "0", "0x0" or empty input, returns an empty string instead of
            // "0x0000".
            uint addr = ParseHexDecValue(index);
            if (addr == 0)
            {
                return string.Empty;
            }

            // Indexes from 0x6000 to 0xDFFF are folded onto 0x6000..0x67FF by keeping the low 11
            // bits: 0x7010 & 0x7FF = 0x010, plus 0x6000 gives 0x6010, and 0x6810 lands on 0x6010
            // too, so both look up the same known entry.
            if ((addr >= 0x6000) && (addr <= 0xDFFF))
            {
                addr = addr & 0x7FF;
                addr = addr + 0x6000;
            }

            // X4 pads to at least four uppercase digits: 0x1A00 gives "0x1A00" and 0x10 gives
            // "0x0010", matching the string form compared in TranslateAddressToName.
            return string.Format("0x{0:X4}", addr);
        }

        public DeviceData(
                string sourceName,
                string vendorID,
                string productID,
                string revision,
                string vendorName,
                string productName,
                ImageSource productImage,
                IEnumerable<ESCConfig> syncManagers,
                string mboxProtocols,
                IEnumerable<PDOConfig> importedTxPDO,
                IEnumerable<PDOConfig> importedRxPDO,
                IEnumerable<PDOConfig> knownTxPDO,
                IEnumerable<PDOConfig> knownRxPDO,
                IEnumerable<ObjectInfo> knownObjects,
                IEnumerable<InitCmd> mailBoxInitCmds,
                bool useLrdLwr)
        {
            _sourceName = sourceName;

            _vendorID = vendorID;
            _productID = productID;
            _revision = revision;
            _vendorName = vendorName;
            _productName = productName;
            _productImage = productImage;
            _knownObjects = knownObjects;

            // Profile name may only contain uppercase letters and underscore
            string profileName = _productName.ToUpperInvariant();
            var toReplaceChars = new char[] { ' ', ',', '(', ')', '-' };
            foreach (var @char in toReplaceChars)
            {
                // The "__" collapse runs once after each replaced character and only removes
                // pairs; e.g. "Servo Drive (2-Axis)" becomes "SERVO_DRIVE_(2-AXIS)", then
                // "SERVO_DRIVE_2-AXIS)", then "SERVO_DRIVE_2-AXIS_", then "SERVO_DRIVE_2_AXIS_".
                profileName = profileName.Replace(@char, '_').Replace("__", "_");
            }

            // Trimming removes underscores left at either end, so the example above ends as
            // "SERVO_DRIVE_2_AXIS" and the init list becomes "SDO_SERVO_DRIVE_2_AXIS".
            profileName = profileName.Trim(new char[] { '_' });
            _profileName = profileName;

            _syncManagers = syncManagers;
            _mboxProtocols = mboxProtocols;
            _useLrdLwr = useLrdLwr;

            // Cmd is set through the property, so a change notification fires; without LRD/LWR it
            // stays empty.
            if (_useLrdLwr)
            {
                Cmd = "LRW";
            }

            if (!string.IsNullOrEmpty(mboxProtocols))
            {
                // The first non-empty entry after splitting with CommaSplitter becomes the default
                // startup protocol, while the full text stays in MboxProtocols; if every entry is
                // empty, FirstOrDefault gives null.
                var protos = mboxProtocols.Split(EC_EXTENDContentModel.CommaSplitter, StringSplitOptions.RemoveEmptyEntries);
                MboxStartupProtocol = protos.FirstOrDefault();
            }

            // Prepare init command name
            _initCmdName = string.Format("SDO_{0}", profileName);

            // Load SDO init commands
            if (mailBoxInitCmds != null)
            {
                // Commands are appended in their given order to the existing collection; a null
                // sequence leaves it empty.
                foreach (var cmd in mailBoxInitCmds)
                {
                    _initCmds.Add(cmd);
                }
            }

            // Process data objects
            _rxPDO = (importedRxPDO != null) && (importedRxPDO.Any()) ?
                new PDOAssignment(
                    this,
                    "0x1C12",
                    "RXPDO_PROFILE",
                    "RxPDO Assignment (0x1C12)",
                    LoadChannels(importedRxPDO, _syncManagers),
                    knownRxPDO,
                    knownObjects,
                    isRxPDO: true) : null;
            // Each assignment is built only when its imported list has entries. The Rx one passes
            // isRxPDO: true and the 0x1C12 assignment index, and the Tx one passes 0x1C13 with the
            // default flag. Both receive this instance and the channels from LoadChannels.
            _txPDO = (importedTxPDO != null) && (importedTxPDO.Any()) ?
                new PDOAssignment(
                    this,
                    "0x1C13",
                    "TXPDO_PROFILE",
                    "TxPDO Assignment (0x1C13)",
                    LoadChannels(importedTxPDO, _syncManagers),
                    knownTxPDO,
                    knownObjects) : null;
        }

        /// <summary>
        /// Works in two passes: the first builds one PDOList per config in input order, the second
        /// links exclusions, which needs every channel to exist before it can be referenced.
        /// </summary>
        private static IEnumerable<PDOList> LoadChannels(IEnumerable<PDOConfig> configs, IEnumerable<ESCConfig> syncManagers)
        {
            var list = new List<PDOList>();

            // Numbering starts at 1 and only feeds the display name, e.g. "PDO list 1 (0x1600)".
            int idx = 1;
            foreach (var config in configs)
            {
                // A sync manager is looked up only when the config's index is non-negative and the
                // list is non-null; the first with a matching Index is used, else null is passed.
                var esc = config.SyncManager >= 0 ? syncManagers != null ? syncManagers.FirstOrDefault(s => s.Index == config.SyncManager) : null : null;
                // Entries flagged IsLastNULL are filtered out before the channel receives them.
                var channel = new PDOList(
                    string.Format("PDO list {0} ({1})", idx++, config.Index),
                    config.Index,
                    config.IsReadOnly,
                    config.IsMandatory,
                    config.Entries.Where(e => !e.IsLastNULL),
                    esc);
                list.Add(channel);
            }

            // Establish mutually exclusive relations.
            foreach (var ch in list)
            {
                // The config is found again by its Index equal to the channel's Address; configs
                // is enumerated once more here, and with duplicate indexes the first config wins.
                var config = configs.FirstOrDefault(c => c.Index == ch.Address);
                if ((config != null) && (config.Excluded != null) && config.Excluded.Any())
                {
                    foreach (var excluded in config.Excluded)
                    {
                        // Excluded indexes in ESI form go through EsiHexToEcHex first, so "#x1A01"
                        // matches a channel address "0x1A01"; the comparison is exact, and
                        // excluded indexes with no channel are ignored.
                        var exCh = list.FirstOrDefault(c => c.Address == EsiHexToEcHex(excluded));
                        if (exCh != null)
                        {
                            // The link is added only on the listing channel; this loop adds the
                            // reverse link only when the other config also lists this one.
                            ch.AddMutuallyExclusiveChannel(exCh);
                        }
                    }
                }
            }

            return list;
        }

        #region UI auxiliary members

        public ImageSource ProductImage
        {
            get { return _productImage; }
        }

        #endregion UI auxiliary members

        #region Raw data properties

        // Vendor/product identification
        public string VendorID
        {
            get { return _vendorID; }
        }

        public string ProductCode
        {
            get { return _productID; }
        }

        public string Revision
        {
            get { return _revision; }
        }

        public string VendorName
        {
            get { return _vendorName; }
        }

        public string ProductName
        {
            get { return _productName; }
        }

        /// <summary>
        /// Computes a user-friendly display name to be used for list controls, comboboxes, etc.
        /// </summary>
        /// <returns>User-friendly display name</returns>
        public string DisplayName
        {
            // e.g. "Servo Drive, rev. 2", with Revision shown as stored, hex or decimal.
            get { return string.Format("{0}, rev. {1}", ProductName, Revision); }
        }

        /// <summary>
        /// Object Dictionary (OD)
        /// </summary>
        public IEnumerable<ObjectInfo> Dictionary
        {
            get
            {
                return _knownObjects;
            }
        }

        public string ProfileName
        {
            get
            {
                return _profileName;
            }

            set
            {
                // Changing ProfileName later does not update InitCmdName, which was derived from
                // the constructor's value.
                if (_profileName != value)
                {
                    _profileName = value;
                    NotifyPropertyChanged("ProfileName");
                }
            }
        }

        public string AType
        {
            get
            {
                return _atype;
            }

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
            get
            {
                return _slaveType;
            }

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
            get
            {
                return _ctrlMode;
            }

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
            get
            {
                return _acount;
            }

            set
            {
                if (_acount != value)
                {
                    _acount = value;
                    NotifyPropertyChanged("AxesCount");
                    // IsMultiAxes is derived from AxesCount, so bound views are told about both.
                    NotifyPropertyChanged("IsMultiAxes");
                }
            }
        }

        public bool IsMultiAxes
        {
            get
            {
                if (string.IsNullOrWhiteSpace(AxesCount))
                {
                    return false;
                }

                int count = 0;
                // True only for an integer above 1: "2" gives true, while "1", "0" and non-numeric
                // text give false.
                if (Int32.TryParse(AxesCount, out count) && count > 1)
                {
                    return true;
                }

                return false;
            }
        }

        public int MaxAxes
        {
            get
            {
                // This and the four limits below are fixed values, independent of the loaded
                // device.
                return 64;
            }
        }

        public int MaxDin
        {
            get
            {
                return 1024;
            }
        }

        public int MaxDout
        {
            get
            {
                return 1024;
            }
        }

        public int MaxAin
        {
            get
            {
                return 1024;
            }
        }

        public int MaxAout
        {
            get
            {
                return 1024;
            }
        }

        public string DigitalInputs
        {
            get
            {
                return _din;
            }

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
            get
            {
                return _useLrdLwr;
            }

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
            get
            {
                return _cmd;
            }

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

        public string DcMode
        {
            get { return _dcMode; }
            set
            {
                if (_dcMode != value)
                {
                    _dcMode = value;
                    NotifyPropertyChanged("DcMode");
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

        #endregion Raw data properties

        #region EC Specific

        public IEnumerable<ESCConfig> SyncManagers
        {
            get
            {
                return _syncManagers;
            }
        }

        /// <summary>
        /// PDO descriptor that's an RxPDO (e.g. 0x1600) composed from known channels carrying
        /// appropriate index values (e.g. 0x1603, 0x1604, 0x1607). (EC, 0x1C12)
        /// </summary>
        public PDOAssignment RxPDO
        {
            get
            {
                return _rxPDO;
            }
        }

        /// <summary>
        /// PDO descriptor that's a TxPDO (e.g. 0x1A00), composed from
        /// TxPDO (e.g. 0x1A00, 0x1A03) and RxPDO descriptors (e.g. 0x1607, 0x1608). (EC, 0x1C13)
        /// </summary>
        /// <returns>An instance of PDO descriptor for TX PDO type</returns>
        public PDOAssignment TxPDO
        {
            get
            {
                return _txPDO;
            }
        }

        /// <summary>
        /// Only InitCmd_CoE items from this collection reach the stored SDO list.
        /// </summary>
        public ObservableCollection<InitCmd> InitCmds
        {
            get
            {
                return _initCmds;
            }
        }

        /// <summary>
        /// Must be non-empty when storing, or StoreSlvCfg throws; the same name is written as
        /// UseSdoInitCmds and as the SDO list's Name, which links the two.
        /// </summary>
        public string InitCmdName
        {
            get
            {
                return _initCmdName;
            }

            set
            {
                if (_initCmdName != value)
                {
                    _initCmdName = value;
                    NotifyPropertyChanged("InitCmdName");
                }
            }
        }

        #endregion EC Specific

        #region Store

        /// <summary>
        /// Store data to file in case of EC, the structure is as follows:
        ///
        ///   EtherCAT
        ///     |`Vendor ---------------- Vendor/Manufacturer information - not product specific
        ///     |`Profile..------------- Product profile
        ///        |`SlvCfg------------- Slave configuration
        ///        |`EscCfg------------- ESC (ESI) sync manager configuration - not nessesarily populated
        ///        |`Pdo---------------- Rx/TxPDO mappings
        ///        |`SdoInitFunc -------- Init functions aka mailbox commands
        /// </summary>
        /// <param name="data">Target EtherCAT data</param>
        public void StoreTo(EC.EtherCAT_t data)
        {
            // XML file Version, do not confuse with EtherCAT_t.Version
            data.Version = "1.0.0";
            // A single vendor entry is written from VendorID and VendorName.
            data.Vendors = new EC.Vendor_t[] { new EC.Vendor_t() { Vid = this.VendorID, Name = this.VendorName } };
            data.Profiles = new EC.Profile_t[] { new EC.Profile_t() };

            // The profile and slave configuration both sit at index 0; StoreProfile sets
            // SlvCfgIndex to 0 so the profile points at the one written next.
            this.StoreProfile(data.Profiles[0]);

            data.SlvCfgs = new EC.SlvCfg_t[] { new EC.SlvCfg_t() };

            // StoreSlvCfg can throw for a missing PDO or init-command name or for unparsable
            // numbers; by then Version, Vendors and Profiles are already assigned, so a failed
            // call leaves data partly filled.
            this.StoreSlvCfg(data.SlvCfgs[0]);

            // EscCfgs is left untouched when there are no sync managers.
            if (_syncManagers != null && _syncManagers.Any())
            {
                data.EscCfgs = new EC.EscCfg_t[] { new EC.EscCfg_t() };
                this.StoreESC(data.EscCfgs[0]);
            }

            // Each PDO list is written only when its assignment exists; its Name is what UseRxPdo
            // and UseTxPdo reference in the slave configuration.
            if (this.RxPDO != null)
            {
                data.RxPdos = new EC.Pdo_t[] { new EC.Pdo_t() };
                this.StorePDO(data.RxPdos[0], this.RxPDO);
            }

            if (this.TxPDO != null)
            {
                data.TxPdos = new EC.Pdo_t[] { new EC.Pdo_t() };
                this.StorePDO(data.TxPdos[0], this.TxPDO);
            }

            // Written last, under the InitCmdName already referenced as UseSdoInitCmds.
            this.StoreSdoInitCmds_Obsolete(data);
        }

        private void StoreProfile(EC.Profile_t profile)
        {
            profile.Index = 0;
            profile.ProfileIndex = 0;
            profile.Pid = this.ProductCode;
            profile.Name = this.ProfileName;
            // The revision may be hex or decimal, e.g. "0x00010000" gives 65536; empty gives 0,
            // and in the default unchecked context a value above 0x7FFFFFFF becomes negative after
            // the int cast.
            profile.Rev = (int)DeviceData.ParseHexDecValue(this.Revision);
            profile.Atype = this.AType;

            // Always use first SlvCfg in file to populate one slave
            profile.SlvCfgIndex = 0;

            profile.Vid = this.VendorID;
        }

        private void StoreSlvCfg(EC.SlvCfg_t cfg)
        {
            // Each key is set at most once, and Items and ItemsElementName pair up by position
            // because a Dictionary enumerates Keys and Values in matching order.
            Dictionary<EC.ItemsChoiceType, object> columns = new Dictionary<EC.ItemsChoiceType, object>();

            // n of physical device, always Zero to store in default physical layer
            columns[EC.ItemsChoiceType.Node] = 0;
            columns[EC.ItemsChoiceType.Type] = this.SlaveType;

            // Empty counts are skipped; non-empty ones go through int.Parse and throw
            // FormatException on non-numeric text.
            if (!string.IsNullOrEmpty(this.AxesCount))
            {
                columns[EC.ItemsChoiceType.Axes] = int.Parse(this.AxesCount);
            }

            if (!string.IsNullOrEmpty(this.DigitalInputs))
            {
                columns[EC.ItemsChoiceType.DIN] = int.Parse(this.DigitalInputs);
            }

            if (!string.IsNullOrEmpty(this.DigitalOutputs))
            {
                columns[EC.ItemsChoiceType.DOUT] = int.Parse(this.DigitalOutputs);
            }

            if (!string.IsNullOrEmpty(this.AnalogInputs))
            {
                columns[EC.ItemsChoiceType.AIN] = int.Parse(this.AnalogInputs);
            }

            if (!string.IsNullOrEmpty(this.AnalogOutputs))
            {
                columns[EC.ItemsChoiceType.AOUT] = int.Parse(this.AnalogOutputs);
            }

            // CycData is always written, whatever the other settings are.
            columns[EC.ItemsChoiceType.CycData] = this.StoreCyclicData();

            if (!string.IsNullOrEmpty(this.DcMode))
            {
                columns[EC.ItemsChoiceType.DC] = new EC.Dc_t { Mode = this.DcMode };
            }

            if (!string.IsNullOrEmpty(this.ControlWord))
            {
                columns[EC.ItemsChoiceType.Controlword] = new EC.Controlword_t { Enabled = this.ControlWord };
            }

            if (!string.IsNullOrEmpty(this.IdentificationRegister134))
            {
                // Parsed as decimal, so text such as "0x0A" throws FormatException.
                columns[EC.ItemsChoiceType.Register134] = int.Parse(this.IdentificationRegister134);
            }

            if (!string.IsNullOrEmpty(this.MboxStartupProtocol))
            {
                columns[EC.ItemsChoiceType.DefaultMboxProto] = this.MboxStartupProtocol;
            }

            if (!string.IsNullOrEmpty(this.MboxProtocols))
            {
                columns[EC.ItemsChoiceType.SupportedMboxProtos] = this.MboxProtocols;
            }

            if (!string.IsNullOrEmpty(this.MboxRate))
            {
                columns[EC.ItemsChoiceType.MailboxBaudrate] = this.MboxRate;
            }

            // The outer check uses IsNullOrEmpty and the inner ones IsNullOrWhiteSpace, so
            // whitespace-only addresses produce a VR element with neither Input nor Output;
            // addresses are parsed as decimal.
            if (!string.IsNullOrEmpty(this.VRInAddress) || !string.IsNullOrEmpty(this.VROutAddress))
            {
                var vr = new EC.Vr_t();

                if (!string.IsNullOrWhiteSpace(this.VRInAddress))
                {
                    vr.Input = new EC.VrAddress_t { Address = int.Parse(this.VRInAddress), AddressSpecified = true };
                }

                if (!string.IsNullOrWhiteSpace(this.VROutAddress))
                {
                    vr.Output = new EC.VrAddress_t { Address = int.Parse(this.VROutAddress), AddressSpecified = true };
                }

                columns[EC.ItemsChoiceType.VR] = vr;
            }

            if (this.TxPDO != null)
            {
                // An existing assignment without a name aborts the store, because UseTxPdo must
                // name the Tx list.
                if (this.TxPDO.Name == null || string.IsNullOrEmpty(this.TxPDO.Name))
                {
                    throw new InvalidOperationException("TxPDO name not set");
                }

                columns[EC.ItemsChoiceType.UseTxPdo] = this.TxPDO.Name;
            }

            if (this.RxPDO != null)
            {
                if (this.RxPDO.Name == null || string.IsNullOrEmpty(this.RxPDO.Name))
                {
                    throw new InvalidOperationException("RxPDO name not set");
                }

                columns[EC.ItemsChoiceType.UseRxPdo] = this.RxPDO.Name;
            }

            // The init-command list name is required even when InitCmds holds no CoE commands.
            if (string.IsNullOrEmpty(this.InitCmdName))
            {
                throw new InvalidOperationException("Name for init commands list not set");
            }

            columns[EC.ItemsChoiceType.UseSdoInitCmds] = this.InitCmdName;
            // Node and WdmSettingIndex are fixed at 0.
            columns[EC.ItemsChoiceType.WdmSettingIndex] = 0;

            // Finally push data to SlaveConfig data
            cfg.Items = columns.Values.ToArray();
            cfg.ItemsElementName = columns.Keys.ToArray();
        }

        private EC.CycData_t StoreCyclicData()
        {
            // bool.ToString gives "True" or "False", uppercased here to "TRUE" or "FALSE".
            return new EC.CycData_t
            {
                Atype = this.AType,
                CtrlMode = this.ControlMode,
                UseLrdLwr = this.UseLrdLwr.ToString().ToUpper(),
                Cmd = this.Cmd,
                State = this.CyclicDataState
            };
        }

        private void StoreESC(EC.EscCfg_t cfg)
        {
            cfg.Index = 0;
            // One Sm_t per sync manager in list order; ToArray runs the projection at once, so
            // int.Parse of Enable or an unknown Function type throws here.
            cfg.Sm = this._syncManagers.Select(sm => new EC.Sm_t
            {
                Index = sm.Index,
                Size = sm.Size,
                Startaddress = sm.Startaddress,
                Enable = int.Parse(sm.Enable),
                Function = DeviceData.TranslateSMFunction(sm.Function),
                Controlbyte = sm.Controlbyte
            }).ToArray();
        }

        private void StorePDO(EC.Pdo_t pdo, PDOAssignment source)
        {
            pdo.Index = 0;
            pdo.IndexSpecified = true;
            pdo.Name = source.Name;
            // The array is sized from one enumeration of ProcessData and filled by a second, so
            // both must yield the same items; an empty or whitespace Length is stored as 0,
            // LengthSpecified is always true, and each entry's name comes from MapTo.
            pdo.Entry = new EC.PdoEntry_t[source.ProcessData.Count()];
            int i = 0;
            foreach (var entry in source.ProcessData)
            {
                pdo.Entry[i++] = new EC.PdoEntry_t
                {
                    Length = !string.IsNullOrWhiteSpace(entry.Length) ? int.Parse(entry.Length) : 0,
                    LengthSpecified = true,
                    Name = entry.MapTo,
                    Flags = entry.Flags
                };
            }
        }

        private void StoreSdoInitCmds_Obsolete(EC.EtherCAT_t data)
        {
            data.SdoInitCmds = new EC.SdoInitCmd_t[]
            {
                new EC.SdoInitCmd_t() {
                    Index = 0,
                    IndexSpecified = true,
                    Name = this.InitCmdName
                }
            };

            // The same OfType filter sizes the array and drives the loop, so only InitCmd_CoE
            // commands are written and other InitCmd types are left out.
            data.SdoInitCmds[0].Entry = new EC.SdoInitCmdEntry_t[this.InitCmds.OfType<InitCmd_CoE>().Count()];
            int i = 0;

            foreach (var cmd in this.InitCmds.OfType<InitCmd_CoE>())
            {
                // SubIndex and Length are parsed as decimal with int.Parse and throw on other
                // text; Index, Data, Flags and Transition are copied as they are.
                data.SdoInitCmds[0].Entry[i] = new EC.SdoInitCmdEntry_t
                {
                    Index = cmd.Index,
                    SubIndex = int.Parse(cmd.SubIndex),
                    Data = cmd.Data,
                    Length = int.Parse(cmd.Length),
                    Flags = cmd.Flags,
                    Transition = cmd.Transition
                };

                i++;
            }
        }

        /// <summary>
        /// Builds the same single named SDO list as StoreSdoInitCmds_Obsolete, with the same
        /// CoE-only entries, but into the SdoInitCmd array of an InitCmds_t.
        /// </summary>
        private void StoreInitCmds(EC.InitCmds_t dst)
        {
            dst.SdoInitCmd = new EC.SdoInitCmd_t[]
            {
                new EC.SdoInitCmd_t() {
                    Index = 0,
                    IndexSpecified = true,
                    Name = this.InitCmdName
                }
            };

            dst.SdoInitCmd[0].Entry = new EC.SdoInitCmdEntry_t[this.InitCmds.OfType<InitCmd_CoE>().Count()];
            int i = 0;

            foreach (var cmd in this.InitCmds.OfType<InitCmd_CoE>())
            {
                dst.SdoInitCmd[0].Entry[i] = new EC.SdoInitCmdEntry_t
                {
                    Index = cmd.Index,
                    SubIndex = int.Parse(cmd.SubIndex),
                    Data = cmd.Data,
                    Length = int.Parse(cmd.Length),
                    Flags = cmd.Flags,
                    Transition = cmd.Transition
                };

                i++;
            }
        }

        #endregion Store
    }
}
