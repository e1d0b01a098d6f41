/*
 * Editable view of one cyclic-frame command element from the ENI. Comment, Cmd, InputOffs,
 * OutputOffs and Cnt read and write the underlying config object directly. Ado, Adp, Address,
 * Data, DataLength and States live in fields that Load fills from the config and Save writes back
 * into it. Every setter does nothing when the value is equal; otherwise it stores the value, sets
 * IsModified and raises a change notification. Load ends by clearing IsModified, so loading alone
 * does not mark the command as edited.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.ENI;
using System.Collections.Generic;
using System.Linq;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class FrameCommand : BaseElement<EtherCATConfigConfigCyclicFrameCmd>
    {
        private int _ado;
        private int _adp;
        private int _addr;
        /// <summary>
        /// True when the command carries an Addr item, in which case Save writes three address
        /// items instead of two. The Address setter turns it on and Reset turns it off.
        /// </summary>
        private bool _addressSpecified;
        private int _dataLength;
        private string _data = string.Empty;
        private string _states = string.Empty;

        public FrameCommand()
        {
        }

        protected override void RaiseEvents()
        {
            NotifyPropertyChanged("Cmd");
            NotifyPropertyChanged("Address");
            NotifyPropertyChanged("Ado");
            NotifyPropertyChanged("Adp");
            NotifyPropertyChanged("Data");
            NotifyPropertyChanged("DataLength");
            NotifyPropertyChanged("Comment");
            NotifyPropertyChanged("States");
            NotifyPropertyChanged("Cnt");
        }

        public override void CheckForErrors()
        {
            this.ClearErrors();
        }

        /// <summary>
        /// The config is replaced first because the Comment, Cnt and offset setters write into it.
        /// The address flag is cleared after Address = 0, since that setter turns the flag on
        /// whenever the value changes.
        /// </summary>
        public override void Reset()
        {
            this.ClearErrors();
            this._config = new EtherCATConfigConfigCyclicFrameCmd();
            this.Comment = string.Empty;
            this.Ado = 0;
            this.Adp = 0;
            this.Address = 0;
            this._addressSpecified = false;
            this.Data = string.Empty;
            this.DataLength = 0;
            this.States = string.Empty;
            this.Cnt = new int?();
            this.InputOffs = this.OutputOffs = 0;
        }

        /// <summary>
        /// Names and items are parallel arrays matched by index. Returns the item paired with the
        /// first Ado name, or -1 when there is none; for example, names Adp, Ado with items 5, 8
        /// give 8.
        /// </summary>
        public static int GetADO(EtherCATConfigConfigCyclicFrameCmd cmd)
        {
            int adoIndex = -1;
            for (int index = 0; index < cmd.ItemsElementName.Length; ++index)
            {
                if (cmd.ItemsElementName[index] == ItemsChoiceType2.Ado)
                {
                    adoIndex = index;
                    break;
                }
            }
            return adoIndex != -1 ? cmd.Items[adoIndex] : -1;
        }

        public override void Load(EtherCATConfigConfigCyclicFrameCmd config)
        {
            base.Load(config);
            int adoIndex = -1;
            int addrIndex = -1;
            int adpIndex = -1;
            // ItemsElementName must not be null. Names are matched by value, so their order does
            // not matter, and because this loop does not stop early, a repeated name takes the
            // value of its last occurrence.
            for (int i = 0; i < this._config.ItemsElementName.Length; ++i)
            {
                if (this._config.ItemsElementName[i] == ItemsChoiceType2.Ado)
                    adoIndex = i;
                if (this._config.ItemsElementName[i] == ItemsChoiceType2.Adp)
                    adpIndex = i;
                if (this._config.ItemsElementName[i] == ItemsChoiceType2.Addr)
                    addrIndex = i;
            }
            if (addrIndex != -1)
                this.Address = this._config.Items[addrIndex];
            // This is set after the Address setter, which turns the flag on only when the value
            // changes. It makes the flag reflect whether Addr was present, even when the loaded
            // value is 0 or equal to the current one.
            this._addressSpecified = addrIndex != -1;
            if (adoIndex != -1)
                this.Ado = this._config.Items[adoIndex];
            if (adpIndex != -1)
                this.Adp = this._config.Items[adpIndex];
            // Item is either a byte array of literal data or an int data length. Exactly one of
            // Data and DataLength ends up set, and any other content clears both.
            if (this._config.Item != null)
            {
                if (this._config.Item is byte[] numArray)
                {
                    this.Data = Device.ByteArrToString(numArray, false, true);
                    this.DataLength = 0;
                }
                else if (this._config.Item is int num)
                {
                    this.DataLength = num;
                    this.Data = string.Empty;
                }
                else
                {
                    this.Data = string.Empty;
                    this.DataLength = 0;
                }
            }
            else
            {
                this.Data = string.Empty;
                this.DataLength = 0;
            }
            this.States = string.Empty;
            // Enum names are joined with ", " into one string; Save splits them back on commas.
            if (this._config.State != null)
                this.States = ((IEnumerable<EtherCATConfigConfigCyclicFrameCmdState>)this._config.State).Format<EtherCATConfigConfigCyclicFrameCmdState>(", ", (System.Func<EtherCATConfigConfigCyclicFrameCmdState, string>)(t => t.ToString()));
            this.IsModified = false;
        }

        /// <summary>
        /// Items are written in the order Adp, Ado and, when an address is flagged, Addr, with
        /// ItemsElementName kept parallel to them.
        /// </summary>
        public override EtherCATConfigConfigCyclicFrameCmd Save()
        {
            if (this._addressSpecified)
            {
                this._config.ItemsElementName = new ItemsChoiceType2[3]
                {
          ItemsChoiceType2.Adp,
          ItemsChoiceType2.Ado,
          ItemsChoiceType2.Addr
                };
                this._config.Items = new int[3]
                {
          this.Adp,
          this.Ado,
          this.Address
                };
            }
            else
            {
                this._config.ItemsElementName = new ItemsChoiceType2[2]
                {
          ItemsChoiceType2.Adp,
          ItemsChoiceType2.Ado
                };
                this._config.Items = new int[2]
                {
          this.Adp,
          this.Ado
                };
            }
            // Data takes precedence over DataLength: with non-empty Data and a DataLength of 4,
            // the item becomes the parsed byte array and the length is dropped. With no Data and a
            // length of 0 or less, the item is null.
            if (!string.IsNullOrEmpty(this.Data))
                this._config.Item = Device.StringToByteArr(this.Data, false);
            else if (this.DataLength > 0)
                this._config.Item = this.DataLength;
            else
                this._config.Item = null;
            // Each comma-separated part is parsed into a state with Enum.Parse; an empty string
            // gives an empty array, not null.
            if (!string.IsNullOrEmpty(this.States))
                this._config.State = this.States.TryRead<EtherCATConfigConfigCyclicFrameCmdState>(',', (System.Func<string, EtherCATConfigConfigCyclicFrameCmdState>)(s => (EtherCATConfigConfigCyclicFrameCmdState)System.Enum.Parse(typeof(EtherCATConfigConfigCyclicFrameCmdState), s))).ToArray<EtherCATConfigConfigCyclicFrameCmdState>();
            else
                this._config.State = new EtherCATConfigConfigCyclicFrameCmdState[0];
            return base.Save();
        }

        public string States
        {
            get
            {
                return this._states;
            }
            set
            {
                if (!(this.States != value))
                    return;
                this._states = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(States));
            }
        }

        public string Comment
        {
            get
            {
                // Reads through to the config and returns null when no config is loaded; the
                // setter needs a config to write into.
                return this._config?.Comment;
            }
            set
            {
                if (!(this.Comment != value))
                    return;
                this._config.Comment = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Comment));
            }
        }

        public int Cmd
        {
            get
            {
                return this._config?.Cmd ?? 0;
            }
            set
            {
                if (this.Cmd == value)
                    return;
                this._config.Cmd = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Cmd));
            }
        }

        public int InputOffs
        {
            get
            {
                return this._config?.InputOffs ?? 0;
            }
            set
            {
                if (this.InputOffs == value)
                    return;
                this._config.InputOffs = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(InputOffs));
            }
        }

        public int OutputOffs
        {
            get
            {
                return this._config?.OutputOffs ?? 0;
            }
            set
            {
                if (this.OutputOffs == value)
                    return;
                this._config.OutputOffs = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(OutputOffs));
            }
        }

        public int Address
        {
            get
            {
                return this._addr;
            }
            set
            {
                if (this.Address == value)
                    return;
                this._addr = value;
                // Any change of Address, including to 0 from another value, marks the address as
                // specified, so Save emits an Addr item.
                this._addressSpecified = true;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Address));
            }
        }

        public int Ado
        {
            get
            {
                return this._ado;
            }
            set
            {
                if (this.Ado == value)
                    return;
                this._ado = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Ado));
            }
        }

        public int Adp
        {
            get
            {
                return this._adp;
            }
            set
            {
                if (this.Adp == value)
                    return;
                this._adp = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Adp));
            }
        }

        public string Data
        {
            get
            {
                return this._data;
            }
            set
            {
                if (!(this.Data != value))
                    return;
                this._data = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Data));
            }
        }

        public int DataLength
        {
            get
            {
                return this._dataLength;
            }
            set
            {
                if (this.DataLength == value)
                    return;
                this._dataLength = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(DataLength));
            }
        }

        /// <summary>
        /// Null means the config's Cnt is not specified; the setter toggles CntSpecified to match.
        /// </summary>
        public int? Cnt
        {
            get
            {
                if (this._config == null)
                    return new int?();
                return !this._config.CntSpecified ? new int?() : new int?(this._config.Cnt);
            }
            set
            {
                int? nullable1 = this.Cnt;
                int? nullable2 = value;
                // Equality needs both the same value and the same HasValue. Changing from null to
                // 0 therefore counts as a change: GetValueOrDefault gives 0 for both, but HasValue
                // differs.
                if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
                    return;
                if (!value.HasValue)
                {
                    this._config.CntSpecified = false;
                }
                else
                {
                    this._config.CntSpecified = true;
                    this._config.Cnt = value.Value;
                }
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Cnt));
            }
        }
    }
}
