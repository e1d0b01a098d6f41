/*
 * Editable view of one ENI init command element. Comment, Cmd, Cnt, Retries, BeforeSlave and
 * RequiresFrame read and write the config object directly. Ado, Adp, Address, Data, DataLength and
 * Transitions are held in fields that Load fills from the config and Save writes back. The
 * config's Item1 choice holds either a plain timeout or a validation block, exposed as Timeout and
 * Validation. Setters skip equal values, most of them also set IsModified, and Load clears
 * IsModified at the end.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.ENI;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class InitCommand : BaseElement<ECatCmdType>
    {
        private int _ado;
        private int _adp;
        /// <summary>
        /// True when Save should write an Addr item beside Adp and Ado. Only the Address setter
        /// sets it, and only when the value changes.
        /// </summary>
        private bool _addrSpecified;
        private int _addr;
        private int _dataLength;
        /// <summary>
        /// Null when the config carries no plain timeout; it is kept in a field and written into
        /// Item1 by Save.
        /// </summary>
        private int? _timeout;
        /// <summary>
        /// Set by Load when Item1 is a validate element; Save uses it only when Timeout is null.
        /// </summary>
        private CommandValidationData _validation;
        private string _transitions = string.Empty;
        private string _data = string.Empty;

        public InitCommand()
        {
        }

        protected override void RaiseEvents()
        {
            NotifyPropertyChanged("Comment");
            NotifyPropertyChanged("BeforeSlave");
            NotifyPropertyChanged("RequiresFrame");
            NotifyPropertyChanged("Cmd");
            NotifyPropertyChanged("Address");
            NotifyPropertyChanged("Ado");
            NotifyPropertyChanged("Adp");
            NotifyPropertyChanged("Data");
            NotifyPropertyChanged("DataLength");
            NotifyPropertyChanged("Cnt");
            NotifyPropertyChanged("Retries");
            NotifyPropertyChanged("Comment");
        }

        public override void CheckForErrors()
        {
            this.ClearErrors();
        }

        /// <summary>
        /// The config is replaced before the property resets, because the config-backed setters
        /// write into _config. Each nullable option goes back to null, which means unspecified, and
        /// the field-backed values go to zero or empty.
        /// </summary>
        public override void Reset()
        {
            this.ClearErrors();
            this._config = new ECatCmdType();
            this.Comment = string.Empty;
            this.BeforeSlave = new bool?();
            this.RequiresFrame = new bool?();
            this.Cnt = new int?();
            this.Retries = new int?();
            this.Ado = 0;
            this.Adp = 0;
            this.Address = 0;
            this.Data = string.Empty;
            this.DataLength = 0;
            this.Transitions = string.Empty;
        }

        /// <summary>
        /// Returns the item paired with the first Ado name in the parallel name and item arrays, or
        /// -1 when there is no Ado entry.
        /// </summary>
        public static int GetADO(ECatCmdType cmd)
        {
            int adoIndex = -1;
            for (int index = 0; index < cmd.ItemsElementName.Length; ++index)
            {
                if (cmd.ItemsElementName[index] == ItemsChoiceType.Ado)
                {
                    adoIndex = index;
                    break;
                }
            }
            return adoIndex != -1 ? cmd.Items[adoIndex] : -1;
        }

        public override void Load(ECatCmdType config)
        {
            base.Load(config);
            int adoIndex = -1;
            int addrIndex = -1;
            int adpIndex = -1;
            // ItemsElementName must not be null. Matching by name makes element order irrelevant,
            // and because the loop does not break, a repeated name takes its last occurrence.
            for (int i = 0; i < this._config.ItemsElementName.Length; ++i)
            {
                if (this._config.ItemsElementName[i] == ItemsChoiceType.Ado)
                    adoIndex = i;
                if (this._config.ItemsElementName[i] == ItemsChoiceType.Adp)
                    adpIndex = i;
                if (this._config.ItemsElementName[i] == ItemsChoiceType.Addr)
                    addrIndex = i;
            }
            if (addrIndex != -1)
                this.Address = this._config.Items[addrIndex];
            if (adoIndex != -1)
                this.Ado = this._config.Items[adoIndex];
            if (adpIndex != -1)
                this.Adp = this._config.Items[adpIndex];
            // Item holds either literal data bytes, shown as a string with DataLength 0, or an int
            // length with empty Data. Any other content leaves both empty.
            if (this._config.Item != null)
            {
                if (this._config.Item is byte[] numArray1)
                {
                    this.Data = Device.ByteArrToString(numArray1, false, true);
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
            // Transition enum names are joined with ", " for display; Save splits them on commas
            // again.
            this.Transitions = string.Empty;
            if (this._config.Transition != null)
                this.Transitions = ((IEnumerable<TransitionType>)this._config.Transition).Format<TransitionType>(", ", (Func<TransitionType, string>)(t => t.ToString()));
            // Both are cleared first, so a config with no Item1, or with some other type in it,
            // leaves Timeout and Validation null.
            this.Timeout = new int?();
            this.Validation = null;
            switch (this._config.Item1)
            {
                // A plain int in Item1 is the command's timeout.
                case int num:
                    this.Timeout = new int?(num);
                    break;
                // A validate element becomes a CommandValidationData: the data and mask bytes
                // become strings, and a missing mask becomes an empty string.
                case ECatCmdTypeValidate typeValidate:
                    CommandValidationData validationData = new CommandValidationData();
                    validationData.Data = Device.ByteArrToString(typeValidate.Data, false, true);
                    validationData.DataMask = typeValidate.DataMask != null ? Device.ByteArrToString(typeValidate.DataMask, false, true) : string.Empty;
                    validationData.Timeout = typeValidate.Timeout;
                    validationData.Type = typeValidate.Type;
                    this.Validation = validationData;
                    break;
            }
            this.IsModified = false;
        }

        /// <summary>
        /// Save rebuilds the address items, the data item, the transitions and Item1 from the
        /// fields before the base class returns the config.
        /// </summary>
        public override ECatCmdType Save()
        {
            // Items are written as Adp, Ado and, if flagged, Addr, with ItemsElementName built as
            // the matching parallel list.
            if (this._addrSpecified)
            {
                this._config.ItemsElementName = new ItemsChoiceType[3]
                {
                    ItemsChoiceType.Adp,
                    ItemsChoiceType.Ado,
                    ItemsChoiceType.Addr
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
                this._config.ItemsElementName = new ItemsChoiceType[2]
                {
          ItemsChoiceType.Adp,
          ItemsChoiceType.Ado
                };
                this._config.Items = new int[2]
                {
          this.Adp,
          this.Ado
                };
            }
            // Non-empty Data takes precedence over DataLength. With empty Data and a DataLength of
            // 8, the int 8 is written; with a DataLength of 0 or less, the item is removed.
            if (!string.IsNullOrEmpty(this.Data))
                this._config.Item = Device.StringToByteArr(this.Data, false);
            else if (this.DataLength > 0)
                this._config.Item = this.DataLength;
            else
                this._config.Item = null;
            // Each comma-separated part is parsed into a TransitionType with Enum.Parse; an empty
            // string writes an empty array rather than null.
            if (!string.IsNullOrEmpty(this.Transitions))
                this._config.Transition = this.Transitions.TryRead<TransitionType>(',', (Func<string, TransitionType>)(s => (TransitionType)Enum.Parse(typeof(TransitionType), s))).ToArray<TransitionType>();
            else
                this._config.Transition = new TransitionType[0];
            // Timeout takes precedence: if both Timeout and Validation are set, only the timeout
            // is written and the validation block is left out of the config. With neither set,
            // Item1 is null.
            if (!this.Timeout.HasValue)
            {
                if (this.Validation == null)
                {
                    this._config.Item1 = null;
                }
                else
                {
                    ECatCmdTypeValidate catCmdTypeValidate = new ECatCmdTypeValidate();
                    catCmdTypeValidate.Data = Device.StringToByteArr(this.Validation.Data, false);
                    // An empty mask string is written as a null mask, mirroring Load, which turns
                    // a null mask into an empty string.
                    catCmdTypeValidate.DataMask = string.IsNullOrEmpty(this.Validation.DataMask) ? null : Device.StringToByteArr(this.Validation.DataMask, false);
                    catCmdTypeValidate.Timeout = this.Validation.Timeout;
                    catCmdTypeValidate.Type = this.Validation.Type;
                    this._config.Item1 = catCmdTypeValidate;
                }
            }
            else
                this._config.Item1 = this.Timeout;
            return base.Save();
        }

        /// <summary>
        /// A comma-separated list of transition names, kept as text until Save parses it.
        /// </summary>
        public string Transitions
        {
            get
            {
                return this._transitions;
            }
            set
            {
                if (!(this.Transitions != value))
                    return;
                this._transitions = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Transitions));
            }
        }

        public string Comment
        {
            get
            {
                return this._config?.Comment;
            }
            set
            {
                if (!(this.Comment != value))
                    return;
                // Comment lives in the config, so it is written directly and needs no step in
                // Save; the getter returns null when there is no config.
                this._config.Comment = value;
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Comment));
            }
        }

        /// <summary>
        /// Null means BeforeSlave is not specified in the config. Setting a value also sets the
        /// specified flag, and setting null clears the flag while leaving the stored bool as it
        /// was.
        /// </summary>
        public bool? BeforeSlave
        {
            get
            {
                if (this._config == null)
                    return new bool?();
                return !this._config.BeforeSlaveSpecified ? new bool?() : new bool?(this._config.BeforeSlave);
            }
            set
            {
                bool? nullable1 = this.BeforeSlave;
                bool? nullable2 = value;
                // Equal means the same HasValue and the same value, so false and null differ even
                // though GetValueOrDefault gives false for both.
                if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
                    return;
                if (!value.HasValue)
                {
                    this._config.BeforeSlaveSpecified = false;
                }
                else
                {
                    this._config.BeforeSlaveSpecified = true;
                    this._config.BeforeSlave = value.Value;
                }
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(BeforeSlave));
            }
        }

        /// <summary>
        /// Maps the config's Requires choice onto a bool: true for frame, false for cmd, and null
        /// when unspecified.
        /// </summary>
        public bool? RequiresFrame
        {
            get
            {
                if (this._config == null)
                    return new bool?();
                return !this._config.RequiresSpecified ? new bool?() : new bool?(this._config.Requires == ECatCmdTypeRequires.frame);
            }
            set
            {
                bool? nullable1 = this.RequiresFrame;
                bool? nullable2 = value;
                if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
                    return;
                if (!value.HasValue)
                {
                    this._config.RequiresSpecified = false;
                }
                else
                {
                    this._config.RequiresSpecified = true;
                    // False selects cmd, so false and null are distinct: null removes the
                    // attribute, while false writes cmd.
                    this._config.Requires = value.Value ? ECatCmdTypeRequires.frame : ECatCmdTypeRequires.cmd;
                }
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(RequiresFrame));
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
                // Any change of Address, including a change to 0, marks the address as specified
                // so that Save adds an Addr item.
                this._addrSpecified = true;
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
        /// Null when there is no config or when CntSpecified is false.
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

        /// <summary>
        /// Follows the same pattern as Cnt, backed by the config's Retries and RetriesSpecified.
        /// </summary>
        public int? Retries
        {
            get
            {
                if (this._config == null)
                    return new int?();
                return !this._config.RetriesSpecified ? new int?() : new int?(this._config.Retries);
            }
            set
            {
                int? nullable1 = this.Retries;
                int? nullable2 = value;
                if (nullable1.GetValueOrDefault() == nullable2.GetValueOrDefault() & nullable1.HasValue == nullable2.HasValue)
                    return;
                if (!value.HasValue)
                {
                    this._config.RetriesSpecified = false;
                }
                else
                {
                    this._config.RetriesSpecified = true;
                    this._config.Retries = value.Value;
                }
                this.IsModified = true;
                this.NotifyPropertyChanged(nameof(Retries));
            }
        }

        /// <summary>
        /// Unlike most setters here, Timeout and Validation raise a notification without touching
        /// IsModified.
        /// </summary>
        public int? Timeout
        {
            get
            {
                return this._timeout;
            }
            set
            {
                int? timeout = this._timeout;
                int? nullable = value;
                if (timeout.GetValueOrDefault() == nullable.GetValueOrDefault() & timeout.HasValue == nullable.HasValue)
                    return;
                this._timeout = value;
                this.NotifyPropertyChanged(nameof(Timeout));
            }
        }

        public CommandValidationData Validation
        {
            get
            {
                return this._validation;
            }
            set
            {
                // This is a reference comparison, so assigning a different object with equal
                // contents still replaces the value and notifies.
                if (this._validation == value)
                    return;
                this._validation = value;
                this.NotifyPropertyChanged(nameof(Validation));
            }
        }
    }
}
