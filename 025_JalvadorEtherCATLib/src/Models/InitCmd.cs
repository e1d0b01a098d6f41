/*
 * Models EtherCAT initialization commands as string-valued, bindable objects. The base class holds
 * index, data, length, flags and transition, and raises change notifications. Whether a command
 * can be edited depends on its origin: only user-created commands accept changes. CoE commands add
 * a subindex. The subclasses fix the origin and transition for commands imported from ESI
 * descriptions or generated for slots and PDOs. The slot-bound and PDO-bound subclasses compute
 * Index or Data from a linked Slot or Pdo, so those values follow their source instead of the
 * stored text.
 */
using System;
using System.ComponentModel;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.EtherCATLib.ESI;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Every setter follows the same pattern: it rejects edits when the command is read-only, then
    /// raises PropertyChanged only when the value really changes.
    /// </summary>
    public class InitCmd : NotifyPropertyChangedBase
    {
        private InitCmdOrigin _origin = InitCmdOrigin.User;
        private string _index;
        private string _data;
        private string _length;
        private string _flags = "NONE";
        private string _transition;
        private string _comment;

        /// <summary>
        /// The constructor is protected, so commands are created only through subclasses, and each
        /// subclass chooses the origin that sets editability for good.
        /// </summary>
        protected InitCmd(string index, string data, string length, string flags, string transition, string comment, InitCmdOrigin origin)
        {
            _index = index;
            _data = data;
            _length = length;
            _flags = flags;
            _transition = transition;
            _origin = origin;
            _comment = comment;
        }

        public InitCmdOrigin Origin => _origin;

        public string Comment => _comment;

        /// <summary>
        /// Origin cannot be changed after construction, so a command that is read-only at creation
        /// stays read-only.
        /// </summary>
        public bool IsReadOnly => _origin != InitCmdOrigin.User;

        public virtual string Index
        {
            get => _index;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_index != value)
                {
                    _index = value;
                    NotifyPropertyChanged(nameof(Index));
                }
            }
        }

        public virtual string Data
        {
            get => _data;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_data != value)
                {
                    _data = value;
                    NotifyPropertyChanged(nameof(Data));
                }
            }
        }

        public virtual string Length
        {
            get => _length;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_length != value)
                {
                    _length = value;
                    NotifyPropertyChanged(nameof(Length));
                }
            }
        }

        public string Flags
        {
            get => _flags;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_flags != value)
                {
                    _flags = value;
                    NotifyPropertyChanged(nameof(Flags));
                }
            }
        }

        public string Transition
        {
            get => _transition;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_transition != value)
                {
                    _transition = value;
                    NotifyPropertyChanged(nameof(Transition));
                }
            }
        }
    }

    /// <summary>
    /// CoE variant that adds a subindex to the common command fields.
    /// </summary>
    public class InitCmd_CoE : InitCmd
    {
        private string _subIndex = string.Empty;

        /// <summary>
        /// Imported from an ESI device mailbox. The index is formatted on one line, Data is the
        /// byte array rendered as text, and Length is the byte count in decimal, so 4 data bytes
        /// give "4". The command is read-only.
        /// </summary>
        public InitCmd_CoE(DeviceTypeMailboxCoEInitCmd cmd) :
            base(
                index: Device.EsiHexToEcHex(cmd.Index, oneLine: true),
                data: Device.ByteArrToString(cmd.Data.Value, false, true),
                length: cmd.Data.Value.Length.ToString(),
                flags: "NONE",
                transition: Device.EsiTransitionToEcTransition(cmd.Transition),
                comment: cmd.Comment,
                origin: InitCmdOrigin.Imported)
        {
            _subIndex = Device.EsiHexToEcHex(cmd.SubIndex, oneLine: false); // hex, subindex is 1 byte
        }

        /// <summary>
        /// Blank command with User origin, so the user can fill in every field.
        /// </summary>
        public InitCmd_CoE() : base(string.Empty, string.Empty, string.Empty, "NONE", string.Empty, string.Empty, InitCmdOrigin.User)
        {
        }

        /// <summary>
        /// Used by the generated and imported subclasses, which pass their subindex and origin
        /// directly.
        /// </summary>
        protected InitCmd_CoE(string index, string subIndex, string data, string length, string flags, string transition, string comment, InitCmdOrigin origin) :
            base(index, data, length, flags, transition, comment, origin)
        {
            _subIndex = subIndex;
        }

        public string SubIndex
        {
            get => _subIndex;
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }

                if (_subIndex != value)
                {
                    _subIndex = value;
                    NotifyPropertyChanged(nameof(SubIndex));
                }
            }
        }
    }

    /// <summary>
    /// represents initialization commands generated from device profile to set controller mode to pdo
    /// </summary>
    public class InitCmd_CoE_CtrlMode : InitCmd_CoE
    {
        /// <summary>
        /// Generated command with fixed flags "NONE", transition "2" and PDO origin, so it is
        /// read-only.
        /// </summary>
        public InitCmd_CoE_CtrlMode(string index, string subIndex, string data, string length, string comment) :
            base(index, subIndex, data, length, "NONE", "2", comment, InitCmdOrigin.PDO)
        { }
    }
    /// <summary>
    /// represents initialization commands generated to initialize slots
    /// </summary>
    public class InitCmd_CoE_SlotInitialize : InitCmd_CoE
    {
        /// <summary>
        /// Slot initialization command with transition "2" and Slot origin, so it is read-only.
        /// </summary>
        public InitCmd_CoE_SlotInitialize(string address, string subIndex, string data, string length, string comment) :
            base(address, subIndex, data, length, "NONE", "2", comment, InitCmdOrigin.Slot)
        { }
    }

    /// <summary>
    /// represents initialization commands generated from module descriptions
    /// </summary>
    public class InitCmd_CoE_SlotMboxInit : InitCmd_CoE
    {
        public Slot Slot { get; private set; }

        /// <summary>
        /// Built from a module's mailbox init command for one slot. It has Imported origin and is
        /// read-only.
        /// </summary>
        public InitCmd_CoE_SlotMboxInit(ModuleTypeMailboxCoEInitCmd cmd, Slot slot) :
            base(
                index: Device.EsiHexToEcHex(cmd.Index.Value, oneLine: true),
                subIndex: Device.EsiHexToEcHex(cmd.SubIndex, oneLine: false),
                data: Device.ByteArrToString(cmd.Data.Value, false, true),
                length: cmd.Data.Value.Length.ToString(),
                flags: "NONE",
                transition: Device.EsiTransitionToEcTransition(cmd.Transition),
                comment: cmd.Comment,
                origin: InitCmdOrigin.Imported)
        {
            Slot = slot;
        }

        public override string Index
        {
            // The stored index is kept as written in the module. The getter shifts it by the
            // slot's SlotPdoEntryOffset through FormatIndex, so each slot reports its own address.
            // Without a slot, the stored index is returned as is.
            get => Slot == null ? base.Index : Device.FormatIndex(base.Index, (int)Slot.SlotPdoEntryOffset);
            set
            {
                if (IsReadOnly)
                {
                    throw new InvalidOperationException();
                }
                if (Slot != null)
                {
                    value = Device.FormatIndex(base.Index, -(int)Slot.SlotPdoEntryOffset);
                }
                if (base.Index != value)
                {
                    base.Index = value;
                    NotifyPropertyChanged(nameof(Index));
                }
            }
        }
    }

    /// <summary>
    /// represents initialization commands generated from pdo description
    /// </summary>
    public class InitCmd_CoE_PDO : InitCmd_CoE
    {
        /// <summary>
        /// The PDO entry whose index, subindex and bit length make up Data. When it is null, the
        /// stored Data and Length are used instead.
        /// </summary>
        private Pdo _entry;
        public bool IsRxPdo { get; private set; }

        /// <summary>
        /// Generated from a PDO description with PDO origin and transition "2". It subscribes to
        /// the entry's changes so that the computed Data stays current.
        /// </summary>
        public InitCmd_CoE_PDO(string index, string subIndex, string data, string length, bool isRxPdo, Pdo entry, string comment) :
            base(index, subIndex, data, length, "NONE", "2", comment, InitCmdOrigin.PDO)
        {
            IsRxPdo = isRxPdo;
            _entry = entry;

            if (_entry != null)
            {
                _entry.PropertyChanged += OnEntryPropertyChanged;
            }
        }

        /// <summary>
        /// A change to the entry's effective address or remote bit length changes the computed
        /// Data, so Data's change notification is raised for bindings.
        /// </summary>
        private void OnEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if ((e.PropertyName == nameof(Pdo.AddressEffective)) ||
                (e.PropertyName == nameof(Pdo.BitLenRemote)))
            {
                NotifyPropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Concatenates the effective index, a two-digit hex subindex and a two-digit hex bit
        /// length. For example, an IndexEffective of "0x6040" with subindex "1" and bit length "16"
        /// gives "0x6040" + "01" + "10" = "0x60400110". Missing parts become "0x????", "00" or
        /// "??". The setter always throws.
        /// </summary>
        public override string Data
        {
            get
            {
                if (_entry != null)
                {
                    return string.Format("{0}{1}{2}",
                        string.IsNullOrWhiteSpace(_entry.Index)
                            ? "0x????"
                            : _entry.IndexEffective,
                        string.IsNullOrWhiteSpace(_entry.SubIndex) ? "00" : PrintInTwoPlaces(DecToHex(_entry.SubIndex)),
                        string.IsNullOrWhiteSpace(_entry.BitLenRemote)
                            ? "??"
                            : PrintInTwoPlaces(DecToHex(_entry.BitLenRemote)));
                }
                else
                {
                    return base.Data;
                }
            }
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// When an entry exists, the length is the fixed "4", matching the two-byte index and the
        /// single bytes for subindex and bit length that Data joins.
        /// </summary>
        public override string Length
        {
            get
            {
                if (_entry != null)
                {
                    return "4";
                }
                else
                {
                    return base.Length;
                }
            }
            set => throw new InvalidOperationException();
        }

        /// <summary>
        /// Pads to at least two characters: "A" becomes "0A", "" becomes "00", and longer strings
        /// are returned unchanged.
        /// </summary>
        private static string PrintInTwoPlaces(string str)
        {
            if (str.Length >= 2)
            {
                return str;
            }
            else if (str.Length == 1)
            {
                return '0' + str;
            }
            else
            {
                return "00";
            }
        }

        /// <summary>
        /// Whitespace gives an empty string. A value with a "0x" prefix is returned without its
        /// prefix, and anything else is parsed as a decimal int and written in uppercase hex.
        /// </summary>
        private static string DecToHex(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return string.Empty;
            }
            else if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                // already hex, just remove prefix
                return value.Substring(2);
            }
            else
            {
                // For example, "16" parses to 16 and is written as "10", and "255" becomes "FF".
                return int.Parse(value).ToString("X");
            }
        }
    }
}
