using System;
using System.Globalization;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.CO;
using static Jalvador.CommunicationsLibrary.ETHERCAT.CoE;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
    /// <summary>
    /// One CoE object entry of a device as the device window shows it: its address, name and
    /// type, the value last read and whether it may be written. A failed read marks the entry in
    /// error, so it is not read again until a refresh clears the mark.
    /// </summary>
    public class CoEObjectWritableValue : NotifyPropertyChangedBase, IVisible
    {
        private DataType? _dataType;
        private Access? _access;
        private string _name;
        private string _value;
        private bool _inError;
        private bool _isVisible = true;

        internal CoEObjectWritableValue(Object_t address, DataType? dataType, Access? access, string name)
        {
            Address = address;
            _dataType = dataType;
            _access = access;
            _name = name;
        }

        public Object_t Address { get; }

        /// <summary>
        /// The entry's name; its address when the name is not known.
        /// </summary>
        public string Name => string.IsNullOrEmpty(_name) ? Address.ToString() : _name;

        public DataType? DataType => _dataType;

        public Access? Access => _access;

        /// <summary>
        /// The value as text; while the entry is edited, the text typed.
        /// </summary>
        public string Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    NotifyPropertyChanged(nameof(Value));
                }
            }
        }

        /// <summary>
        /// Writable when its type is known and it is writable in some state; an entry whose
        /// access is not known is taken to be writable.
        /// </summary>
        public bool IsEditable => _dataType.HasValue && (!_access.HasValue || (_access.Value & ETHERCAT.CoE.Access.W_All) != 0);

        /// <summary>
        /// Has the value read at the next update whether it is shown or not.
        /// </summary>
        public bool ForceUpdate { get; set; }

        public bool InError
        {
            get => _inError;
            set
            {
                if (_inError != value)
                {
                    _inError = value;
                    NotifyPropertyChanged(nameof(InError));
                }
            }
        }

        public bool IsVisible
        {
            get => _isVisible;
            set => _isVisible = value;
        }

        internal void SetInfo(DataType dataType, Access? access, string name)
        {
            _dataType = dataType;
            _access = access;
            _name = name;
            NotifyPropertyChanged(nameof(DataType));
            NotifyPropertyChanged(nameof(Name));
            NotifyPropertyChanged(nameof(IsEditable));
        }

        /// <summary>
        /// Reads the value from the device; an entry whose type is not known cannot be read.
        /// </summary>
        internal bool Read(EtherCATDevice device, ICommunicationsContext context)
        {
            if (!_dataType.HasValue ||
                !ExecuteCANOpenRead(device.ModuleControl.Module.Controller.CommandQueue, device.Slot, device.Position, Address.Index, Address.SubIndex, _dataType.Value, out object value, context))
            {
                InError = true;
                return false;
            }
            InError = false;
            Value = Convert.ToString(value, CultureInfo.InvariantCulture);
            return true;
        }

        /// <summary>
        /// Writes the value to the device; an entry that is not editable is left as it is.
        /// </summary>
        internal void Write(EtherCATDevice device, ICommunicationsContext context)
        {
            if (!IsEditable)
                return;
            if (!ExecuteCANOpenWrite(device.ModuleControl.Module.Controller.CommandQueue, device.Slot, device.Position, Address.Index, Address.SubIndex, _dataType.Value, _value, context))
                throw new ApplicationException(context.ErrorStringOrCancelReason());
        }
    }
}
