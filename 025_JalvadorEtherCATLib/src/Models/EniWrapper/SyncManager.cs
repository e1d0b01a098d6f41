/*
 * Models one sync manager of a device: start address, control byte, size range and function come
 * from an ESI sync manager description, with hex values converted by Device.EsiHexToEcHex. For
 * functions other than INPUTS and OUTPUTS the size is chosen from the default, minimum or maximum
 * ESI size according to the MailboxSize application setting, falling back to whichever value
 * exists. INPUTS and OUTPUTS sync managers end with an empty size. A function name that
 * Device.TranslateSMFunction cannot translate is caught and leaves the size as it was. Clone
 * copies the values without going back to ESI data.
 */
using System;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Properties;

using SmFunction_t = Jalvador.EtherCATLib.EC_EXTEND.SmFunction_t;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class SyncManager : NotifyPropertyChangedBase
    {
        string _startAddress;
        string _size;
        string _minSize;
        string _maxSize;
        string _defSize;
        string _controlByte;
        string _enable;
        string _function;
        bool _opOnly;

        /// <summary>
        /// Only changes Size when the function translates to something other than INPUTS or
        /// OUTPUTS. Example: with the setting at MIN and an ESI default size but no minimum, the
        /// switch sets Size to empty and the fallback then takes the converted default size; with
        /// all three empty, Size stays empty.
        /// </summary>
        public void UpdateMailboxSize()
        {
            try
            {
                if (!string.IsNullOrEmpty(Function))
                {
                    SmFunction_t function = Device.TranslateSMFunction(Function);
                    if (function != SmFunction_t.INPUTS && function != SmFunction_t.OUTPUTS)
                    {
                        var defSize = !string.IsNullOrEmpty(_defSize) ? Device.EsiHexToEcHex(_defSize, false) : string.Empty;
                        var minSize = !string.IsNullOrEmpty(_minSize) ? Device.EsiHexToEcHex(_minSize, false) : string.Empty;
                        var maxSize = !string.IsNullOrEmpty(_maxSize) ? Device.EsiHexToEcHex(_maxSize, false) : string.Empty;

                        // Any setting value other than the three listed is treated like DEFAULT.
                        switch (Settings.Default.MailboxSize)
                        {
                            case (int)MailboxSizeSelection.DEFAULT:
                                Size = defSize;
                                break;
                            case (int)MailboxSizeSelection.MIN:
                                Size = minSize;
                                break;
                            case (int)MailboxSizeSelection.MAX:
                                Size = maxSize;
                                break;
                            default:
                                Size = defSize;
                                break;
                        }

                        //If no value is set use a sensible default
                        if (String.IsNullOrEmpty(Size))
                        {
                            // Fallback order is default, then minimum, then maximum.
                            if (!string.IsNullOrEmpty(defSize))
                                Size = defSize;
                            else if (!string.IsNullOrEmpty(minSize))
                                Size = minSize;
                            else
                                Size = maxSize;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Usually this exception is thrown by not being able to translate the function name into a SM function
                //So assume PDO SM then and no size is required
            }
        }

        /// <summary>
        /// A null ESI description gives empty size range, start address and control byte. An
        /// explicit function argument wins over the ESI function, which is upper-cased; Enable
        /// always starts as "1", and OpOnly is true only when the ESI marks it as both specified
        /// and set.
        /// </summary>
        public SyncManager(int index, Jalvador.EtherCATLib.ESI.DeviceTypeSM sm, string function = null)
        {
            Index = index;
            _minSize = sm != null ? sm.MinSize : String.Empty;
            _maxSize = sm != null ? sm.MaxSize : String.Empty;
            _defSize = sm != null ? sm.DefaultSize : String.Empty;
            Controlbyte = sm != null ? Device.EsiHexToEcHex(sm.ControlByte, false) : String.Empty;
            Startaddress = sm != null ? Device.EsiHexToEcHex(sm.StartAddress, false) : String.Empty;
            Enable = "1";
            Function = string.IsNullOrEmpty(function) ? (sm != null && !String.IsNullOrEmpty(sm.Value) ? sm.Value.ToUpperInvariant() : String.Empty) : function;
            _opOnly = sm != null && sm.OpOnlySpecified ? sm.OpOnly : false;
            // Runs only after Function is assigned, because the size choice depends on the
            // function.
            UpdateMailboxSize();

            try
            {
                if (!string.IsNullOrEmpty(Function))
                {
                    SmFunction_t smFunction = Device.TranslateSMFunction(Function);
                    // Size starts as null, so this makes process data sync managers carry an empty
                    // string rather than null.
                    if (smFunction == SmFunction_t.INPUTS || smFunction == SmFunction_t.OUTPUTS)
                    {
                        Size = string.Empty;
                    }
                }
            }
            catch (Exception)
            {
                //Usually this exception is thrown by not being able to translate the function name into a SM function
                //So assume PDO SM then and no size is required
            }
        }

        /// <summary>
        /// Passes no ESI data, so the constructor leaves the size range empty; the initializer then
        /// copies every value, including the private size range fields and OpOnly, from this
        /// instance. A given function replaces the copied one, but Size is copied as it is and not
        /// recalculated for that function.
        /// </summary>
        public SyncManager Clone(string function= null)
        {
            return new SyncManager(this.Index, null, function)
            {
                Size = this.Size,
                _defSize = this._defSize,
                _minSize = this._minSize,
                _maxSize = this._maxSize,
                Controlbyte = this.Controlbyte,
                Startaddress = this.Startaddress,
                Enable = this.Enable,
                Function = string.IsNullOrEmpty(function) ? this.Function : function,
                _opOnly = this._opOnly
            };
        }

        public int Index { get; private set; }
        public string Startaddress
        {
            get { return _startAddress; }
            set
            {
                if (_startAddress != value)
                {
                    _startAddress = value;
                    NotifyPropertyChanged("Startaddress");
                }
            }
        }

        public string Size
        {
            get { return _size; }
            set
            {
                if (_size != value)
                {
                    _size = value;
                    NotifyPropertyChanged("Size");
                }
            }
        }

        /// <summary>
        /// The range values keep their ESI form, unconverted; only Size holds a value passed
        /// through Device.EsiHexToEcHex.
        /// </summary>
        public string MinSize
        {
            get { return _minSize; }
        }

        public string MaxSize
        {
            get { return _maxSize; }
        }

        public string DefaultSize
        {
            get { return _defSize; }
        }

        /// <summary>
        /// Read-only: fixed at construction or copied by Clone.
        /// </summary>
        public bool OpOnly
        {
            get { return _opOnly; }           
        }

        public string Controlbyte
        {
            get { return _controlByte; }
            set
            {
                if (_controlByte != value)
                {
                    _controlByte = value;
                    NotifyPropertyChanged("Controlbyte");
                }
            }
        }

        public string Enable
        {
            get { return _enable; }
            set
            {
                if (_enable != value)
                {
                    _enable = value;
                    NotifyPropertyChanged("Enable");
                }
            }
        }

        public string Function
        {
            get { return _function; }
            set
            {
                if (_function != value)
                {
                    _function = value;
                    NotifyPropertyChanged("Function");
                }
            }
        }
    }
}
