/*
 * Holds the validation part of an init command as editable values: the expected data and an
 * optional mask as strings, a timeout and a validation type. InitCommand.Load fills one from the
 * ENI validate element by turning its byte arrays into strings, and InitCommand.Save turns the
 * strings back into bytes. Each setter stores the value and raises a change notification only when
 * it differs from the current one.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.ENI;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class CommandValidationData : NotifyPropertyChangedBase
    {
        private int _timeout;
        private ECatCmdTypeValidateType _type;
        /// <summary>
        /// Data and DataMask start as empty strings rather than null; InitCommand.Save writes a
        /// null mask when DataMask is empty.
        /// </summary>
        private string _data = string.Empty;
        private string _dataMask = string.Empty;

        public CommandValidationData()
        {
        }

        public string Data
        {
            get
            {
                return this._data;
            }
            set
            {
                // Strings compare by value, so assigning an equal string raises no notification.
                if (!(this._data != value))
                    return;
                this._data = value;
                this.NotifyPropertyChanged(nameof(Data));
            }
        }

        public string DataMask
        {
            get
            {
                return this._dataMask;
            }
            set
            {
                if (!(this._dataMask != value))
                    return;
                this._dataMask = value;
                this.NotifyPropertyChanged(nameof(DataMask));
            }
        }

        public int Timeout
        {
            get
            {
                return this._timeout;
            }
            set
            {
                if (this._timeout == value)
                    return;
                this._timeout = value;
                this.NotifyPropertyChanged(nameof(Timeout));
            }
        }

        public ECatCmdTypeValidateType Type
        {
            get
            {
                return this._type;
            }
            set
            {
                if (this._type == value)
                    return;
                this._type = value;
                this.NotifyPropertyChanged(nameof(Type));
            }
        }
    }
}
