using System;
using System.Globalization;
using System.Threading;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// One axis of the controller (Controller.Axes). The controller's axis fetcher fills its status
    /// from the axis parameters it polls (AXISSTATUS, ATYPE, ROBOTSTATUS, ERRORMASK, DRIVE_STATUS,
    /// SLOT_NUMBER) and its active flag from AXISLIST; the friendly name and the custom DAC range are
    /// the user's and are kept with the controller's project data. While an update lock is held the
    /// axis is polled on every update pass.
    /// </summary>
    public class Axis : NotifyPropertyChangedBase, IAxis
    {
        #region Member Data

        private const string s_paramDAC_MIN = "DAC_MIN";
        private const string s_paramDAC_MAX = "DAC_MAX";

        private readonly int _index;
        private readonly Controller _controller;
        private int _type;
        private int _slot = -1;
        private string _friendlyName;
        private bool _isActive;
        private ulong _axisStatus;
        private ulong _errorMask;
        private ulong _robotStatus;
        private uint? _driveStatus;
        private int? _dacMinValueCustom;
        private int? _dacMaxValueCustom;
        private IIntelligentAxis _motor;
        private int _updateLockCount;
        private bool _isDisposed;

        #endregion

        #region Construction

        public Axis(int index, Controller controller)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            _index = index;
            _controller = controller;
        }

        #endregion

        #region Identity

        public int Index
        {
            get { return _index; }
        }

        /// <summary>
        /// The axis type (ATYPE).
        /// </summary>
        public int Type
        {
            get { return _type; }
            set
            {
                if (_type != value)
                {
                    _type = value;
                    NotifyPropertyChanged("Type");
                    NotifyPropertyChanged("TypeName");
                    NotifyPropertyChanged("IsEncoderType");
                }
            }
        }

        public bool IsEncoderType
        {
            get
            {
                Axes_t.Axis_t info = axisDataHelper.GetAxis(_type);
                return info != null && info.IsEncoder;
            }
        }

        public string TypeName
        {
            get
            {
                Axes_t.Axis_t info = axisDataHelper.GetAxis(_type);
                return info != null && !string.IsNullOrEmpty(info.ShortDescription) ? info.ShortDescription : _type.ToString(CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// The slot of the module the axis is on (SLOT_NUMBER), -1 when not known.
        /// </summary>
        public int Slot
        {
            get { return _slot; }
            set
            {
                if (_slot != value)
                {
                    _slot = value;
                    NotifyPropertyChanged("Slot");
                }
            }
        }

        public string DefaultFriendlyName
        {
            get { return string.Format(CultureInfo.InvariantCulture, "Axis {0}", _index); }
        }

        /// <summary>
        /// The user's name of the axis; the default name when none is given (setting the default
        /// name or an empty one clears it).
        /// </summary>
        public string FriendlyName
        {
            get { return string.IsNullOrWhiteSpace(_friendlyName) ? DefaultFriendlyName : _friendlyName; }
            set
            {
                string name = string.IsNullOrWhiteSpace(value) || value.Trim() == DefaultFriendlyName ? null : value.Trim();
                if (_friendlyName != name)
                {
                    _friendlyName = name;
                    NotifyPropertyChanged("FriendlyName");
                    NotifyPropertyChanged("FriendlyNameWithIndex");
                }
            }
        }

        public string FriendlyNameWithIndex
        {
            get { return string.IsNullOrWhiteSpace(_friendlyName) ? DefaultFriendlyName : string.Format(CultureInfo.InvariantCulture, "{0} ({1})", _friendlyName, _index); }
        }

        #endregion

        #region Status

        public bool IsActive
        {
            get { return _isActive; }
            set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    NotifyPropertyChanged("IsActive");
                }
            }
        }

        public ulong AxisStatus
        {
            get { return _axisStatus; }
            set
            {
                if (_axisStatus != value)
                {
                    _axisStatus = value;
                    NotifyStatusChanged("AxisStatus");
                }
            }
        }

        /// <summary>
        /// The AXISSTATUS bits that the controller treats as errors (ERRORMASK).
        /// </summary>
        public ulong ErrorMask
        {
            get { return _errorMask; }
            set
            {
                if (_errorMask != value)
                {
                    _errorMask = value;
                    NotifyStatusChanged("ErrorMask");
                }
            }
        }

        public ulong RobotStatus
        {
            get { return _robotStatus; }
            set
            {
                if (_robotStatus != value)
                {
                    _robotStatus = value;
                    NotifyPropertyChanged("RobotStatus");
                }
            }
        }

        /// <summary>
        /// Null when the axis has no intelligent drive that reports a status.
        /// </summary>
        public uint? DriveStatus
        {
            get { return _driveStatus; }
            set
            {
                if (_driveStatus != value)
                {
                    _driveStatus = value;
                    NotifyPropertyChanged("DriveStatus");
                }
            }
        }

        /// <summary>
        /// Setting false clears the error bits locally (until the controller's status is read again).
        /// </summary>
        public bool IsInError
        {
            get { return (_axisStatus & _errorMask) != 0; }
            set
            {
                if (!value)
                    AxisStatus = _axisStatus & ~_errorMask;
            }
        }

        /// <summary>
        /// Status bits are set that the error mask does not count as errors. Setting false clears
        /// them locally.
        /// </summary>
        public bool IsInWarning
        {
            get { return !IsInError && (_axisStatus & ~_errorMask) != 0; }
            set
            {
                if (!value)
                    AxisStatus = _axisStatus & _errorMask;
            }
        }

        public string ErrorDescription
        {
            get { return _axisStatus != 0 ? AxisInfoHelper.GetAxisStatusDescription(_axisStatus) : string.Empty; }
        }

        private void NotifyStatusChanged(string propertyName)
        {
            NotifyPropertyChanged(propertyName);
            NotifyPropertyChanged("IsInError");
            NotifyPropertyChanged("IsInWarning");
            NotifyPropertyChanged("ErrorDescription");
        }

        #endregion

        #region DAC range

        /// <summary>
        /// The DAC range of the axis: the user's own range when set, else the controller's
        /// DAC_MIN/DAC_MAX as the axis parameters last read them (0 when they are not read).
        /// </summary>
        public int DAC_MinValue
        {
            get { return _dacMinValueCustom ?? GetIntParam(s_paramDAC_MIN); }
        }

        public int DAC_MaxValue
        {
            get { return _dacMaxValueCustom ?? GetIntParam(s_paramDAC_MAX); }
        }

        public int? DAC_MinValueCustom
        {
            get { return _dacMinValueCustom; }
            set
            {
                if (_dacMinValueCustom != value)
                {
                    _dacMinValueCustom = value;
                    NotifyPropertyChanged("DAC_MinValueCustom");
                    NotifyPropertyChanged("DAC_MinValue");
                }
            }
        }

        public int? DAC_MaxValueCustom
        {
            get { return _dacMaxValueCustom; }
            set
            {
                if (_dacMaxValueCustom != value)
                {
                    _dacMaxValueCustom = value;
                    NotifyPropertyChanged("DAC_MaxValueCustom");
                    NotifyPropertyChanged("DAC_MaxValue");
                }
            }
        }

        private int GetIntParam(string paramName)
        {
            ParamInfo info = _controller.AxisParams.GetParamInfo(paramName, _index);
            double value;
            if (info != null && double.TryParse(info.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                return (int)value;
            return 0;
        }

        #endregion

        #region Motor

        /// <summary>
        /// The intelligent drive (motor or encoder) connected to this axis, if any.
        /// </summary>
        public IIntelligentAxis Motor
        {
            get { return _motor; }
        }

        public void AssignMotor(IIntelligentAxis motor)
        {
            if (_motor != motor)
            {
                _motor = motor;
                NotifyPropertyChanged("Motor");
            }
        }

        /// <summary>
        /// Only the motor that is assigned is detached.
        /// </summary>
        public void DetachMotor(IIntelligentAxis motor)
        {
            if (_motor != null && _motor == motor)
            {
                _motor = null;
                NotifyPropertyChanged("Motor");
            }
        }

        #endregion

        #region IPeriodicUpdate

        private class UpdateLock : IDisposable
        {
            private Axis _axis;

            public UpdateLock(Axis axis)
            {
                _axis = axis;
                Interlocked.Increment(ref _axis._updateLockCount);
            }

            public void Dispose()
            {
                Axis axis = Interlocked.Exchange(ref _axis, null);
                if (axis != null)
                    Interlocked.Decrement(ref axis._updateLockCount);
            }
        }

        /// <summary>
        /// While a lock is held the axis is read on every update pass, active or not.
        /// </summary>
        public IDisposable GetUpdateLock()
        {
            return new UpdateLock(this);
        }

        public bool IsLockedForUpdate
        {
            get { return _updateLockCount > 0; }
        }

        /// <summary>
        /// Reads the axes held for update now; a full update reads every parameter again.
        /// </summary>
        public void SyncUpdate(bool fullUpdate, ICommunicationsContext context)
        {
            if (fullUpdate)
                _controller.AxisParams.ForceFullUpdate();
            _controller.UpdateAxes(context);
        }

        #endregion

        #region IDisposable

        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                _motor = null;
            }
        }

        #endregion
    }
}
