using System;

using Jalvador.BaseLib;
using Jalvador.EtherCATLib;
using Jalvador.EtherCATLib.ESI;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    /// <summary>
    /// Sync manager settings read from a device description, kept as display strings in EtherCAT
    /// hex form.
    /// </summary>
    public class ESCConfig : NotifyPropertyChangedBase
    {
        private string _startAddress;
        /// <summary>
        /// Gets or sets the smS start address.
        /// </summary>
        /// <value>
        /// The smStartAddress.
        /// </value>
        public string Startaddress { get { return _startAddress; } set { if (_startAddress != value) { _startAddress = value; NotifyPropertyChanged("Startaddress"); } } }
        private string _size;
        /// <summary>
        /// Gets or sets the smSsize.
        /// </summary>
        /// <value>
        /// The smSsize.
        /// </value>
        public string Size { get { return _size; } set { if (_size != value) { _size = value; NotifyPropertyChanged("Size"); } } }
        private string _controlByte;
        /// <summary>
        /// Gets or sets the control byte.
        /// </summary>
        /// <value>
        /// The controlbyte.
        /// </value>
        public string Controlbyte { get { return _controlByte; } set { if (_controlByte != value) { _controlByte = value; NotifyPropertyChanged("Controlbyte"); } } }
        private string _enable;
        /// <summary>
        /// Gets or sets the enabled state.
        /// </summary>
        /// <value>
        /// The enable.
        /// </value>
        public string Enable { get { return _enable; } set { if (_enable != value) { _enable = value; NotifyPropertyChanged("Enable"); } } }
        private string _function;
        /// <summary>
        /// Gets or sets the sm function.
        /// </summary>
        /// <value>
        /// The function.
        /// </value>
        public string Function { get { return _function; } set { if (_function != value) { _function = value; NotifyPropertyChanged("Function"); } } }
        public int Index { get; private set; }

        /// <summary>
        /// Index is the position of this sync manager and never changes after construction.
        /// </summary>
        public ESCConfig(int index, DeviceTypeSM sm)
        {
            Index = index;

            Size = DeviceData.EsiHexToEcHex(sm.DefaultSize, false);
            Controlbyte = DeviceData.EsiHexToEcHex(sm.ControlByte, false);
            Startaddress = DeviceData.EsiHexToEcHex(sm.StartAddress, false);
            Enable = sm.Enable;
            // The function name is upper-cased so it matches regardless of case. A missing value
            // becomes empty rather than null.
            Function = string.IsNullOrEmpty(sm.Value) ? string.Empty : sm.Value.ToUpperInvariant();
            // An unrecognized function name makes the translation throw. The exception is
            // swallowed so construction still succeeds and the size is kept.
            try
            {
                var smtype = DeviceData.TranslateSMFunction(Function);
                switch (smtype)
                {
                    // Mailbox sync managers get an empty size, so the size from the description is
                    // not shown for them.
                    case EC_EXTEND.SmFunction_t.MBoxOut:
                    case EC_EXTEND.SmFunction_t.MBoxIn: Size = string.Empty; break;
                }
            }
            catch (Exception) { }
        }
    }
}
