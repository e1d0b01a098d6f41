using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.PRMBLK;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The controller's system variables that the program watches (watchdog, motion error, servo
    /// period, unit and system errors, flash status, and what the tools add), read through one
    /// system parameter block of the controller's parameter block handler at each update.
    /// </summary>
    public class ControllerSystemVariables : NotifyPropertyChangedBase, IControllerSystemVariables
    {
        private readonly Controller _ctrl;
        private readonly object _lock = new object();
        private readonly Dictionary<string, int> _paramNames = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private IParamBlock _block;
        private bool _paramNamesChanged;
        private bool _forceFullUpdate = true;

        private bool _wdog;
        private ulong _motionError;
        private uint _servoPeriod;
        private uint _unitError;
        private SystemError _systemError = SystemError.Invalid;
        private bool _flashStatus;

        public ControllerSystemVariables(Controller ctrl)
        {
            _ctrl = ctrl;
            foreach (string name in new[] { KnownTokens.WDOG, KnownTokens.MOTION_ERROR, KnownTokens.SERVO_PERIOD, KnownTokens.UNIT_ERROR, KnownTokens.SYSTEM_ERROR, KnownTokens.FLASH_STATUS })
            {
                _paramNames.Add(name, 1);
            }
        }

        public event EventHandler ParamsUpdated;

        public object SyncRoot
        {
            get { return _lock; }
        }

        public bool WDog
        {
            get { return _wdog; }
        }

        public ulong MotionError
        {
            get { return _motionError; }
        }

        /// <summary>
        /// The servo period in microseconds.
        /// </summary>
        public uint ServoPeriod
        {
            get { return _servoPeriod; }
        }

        public uint UnitError
        {
            get { return _unitError; }
        }

        /// <summary>
        /// SystemError.Invalid until the controller's value has been read.
        /// </summary>
        public SystemError SystemError
        {
            get { return _systemError; }
        }

        public bool FlashStatus
        {
            get { return _flashStatus; }
        }

        public void ForceFullUpdate()
        {
            _forceFullUpdate = true;
        }

        /// <summary>
        /// A name already watched only gains a reference; the block is rebuilt at the next update.
        /// </summary>
        public void AddParameters(params string[] paramNames)
        {
            lock (_lock)
            {
                foreach (string name in paramNames)
                {
                    int count;
                    _paramNames[name] = _paramNames.TryGetValue(name, out count) ? count + 1 : 1;
                }
                _paramNamesChanged = _forceFullUpdate = true;
            }
        }

        /// <summary>
        /// A name is dropped when its last reference goes; unknown names are ignored.
        /// </summary>
        public void RemoveParameters(params string[] paramNames)
        {
            lock (_lock)
            {
                foreach (string name in paramNames)
                {
                    int count;
                    if (_paramNames.TryGetValue(name, out count))
                    {
                        if (count <= 1)
                        {
                            _paramNames.Remove(name);
                        }
                        else
                        {
                            _paramNames[name] = count - 1;
                        }
                    }
                }
                _paramNamesChanged = _forceFullUpdate = true;
            }
        }

        public ParamInfo GetParamInfo(string paramName)
        {
            lock (_lock)
            {
                return _block != null ? _block.GetParamInfo(paramName) : null;
            }
        }

        /// <summary>
        /// Reads the watched variables: allocates the block when the handler is ready, gives it the
        /// new names when they changed, and asks for every value after a change (otherwise only for
        /// the changed ones).
        /// </summary>
        public void Update(ICommunicationsContext context)
        {
            IParamBlock block;
            bool allValues;
            lock (_lock)
            {
                IParamBlockHandler handler = _ctrl.ParamBlockHandler;
                if (_block == null)
                {
                    if (handler.NotInitialised)
                    {
                        return;
                    }
                    _block = handler.AllocateBlock(new ItemsList_t(BlockType_t.System, _paramNames.Keys.ToArray()), context);
                    _block.ParamUpdated += OnParamUpdated;
                    _block.BlockUpdated += OnBlockUpdated;
                    _paramNamesChanged = false;
                    _forceFullUpdate = true;
                }
                else if (_paramNamesChanged)
                {
                    _block.AddBlockParams(true, new ItemsList_t(BlockType_t.System, _paramNames.Keys.ToArray()), context);
                    _paramNamesChanged = false;
                    _forceFullUpdate = true;
                }
                block = _block;
                allValues = _forceFullUpdate;
                _forceFullUpdate = false;
            }
            block.UpdateValues(allValues, context);
        }

        /// <summary>
        /// Gives the block back (on disconnect); the values read stay until the next connection.
        /// </summary>
        public void Reset(ICommunicationsContext context)
        {
            IParamBlock block;
            lock (_lock)
            {
                block = _block;
                _block = null;
                _forceFullUpdate = true;
            }
            if (block != null)
            {
                block.ParamUpdated -= OnParamUpdated;
                block.BlockUpdated -= OnBlockUpdated;
                block.ReleaseBlock(context);
            }
        }

        private void OnParamUpdated(IParamBlock block, ParamInfo param)
        {
            double value;
            if (!double.TryParse(param.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return;
            }
            switch (param.Alias.ToUpperInvariant())
            {
                case KnownTokens.WDOG:
                    Set(ref _wdog, value != 0, nameof(WDog));
                    break;
                case KnownTokens.MOTION_ERROR:
                    Set(ref _motionError, (ulong)value, nameof(MotionError));
                    break;
                case KnownTokens.SERVO_PERIOD:
                    Set(ref _servoPeriod, (uint)value, nameof(ServoPeriod));
                    break;
                case KnownTokens.UNIT_ERROR:
                    Set(ref _unitError, (uint)value, nameof(UnitError));
                    break;
                case KnownTokens.SYSTEM_ERROR:
                    Set(ref _systemError, (SystemError)(uint)value, nameof(SystemError));
                    break;
                case KnownTokens.FLASH_STATUS:
                    Set(ref _flashStatus, value != 0, nameof(FlashStatus));
                    break;
            }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                NotifyPropertyChanged(propertyName);
            }
        }

        private void OnBlockUpdated(IParamBlock block)
        {
            ParamsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }
}
