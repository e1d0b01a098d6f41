/*
 * Each object tracks one variable of a running process and keeps a string copy of its current
 * value. MinoLinProcessVariable covers a plain variable. MinoLinProcessArrayVariable covers an
 * array element whose indices come from ArrayIndexProvider objects. The first Subscribe registers
 * the object with RuntimeValuesPoller, which then calls UpdateRuntimeValue repeatedly, and the
 * last Unsubscribe stops that polling. UpdateRuntimeValue looks up the symbol type through the
 * ExecutionEnvironmentService while it is still NONE, reads the value with the overload for that
 * type, stores it and raises OnValueChanged. Successful reads are spaced at least 250 ms apart
 * unless the plain form is forced, and AddRef/RemoveRef keep the object in a shared owner list
 * while it is referenced.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows.Controls;
    using System.Windows;

    using Jalvador.BaseLib;

    using Jalvador.SharedLibrary.Properties;
    using Jalvador.SharedLibrary.ControllerServices;

    using Jalvador.CommunicationsLibrary;
    using LOOKUP = Jalvador.CommunicationsLibrary.LOOKUP;

    /// <summary>
    /// JalvadorProcessArrayVariable
    /// </summary>
    public class MinoLinProcessArrayVariable : ProcessVariableBase, IProcessVariable, IUpdatableRuntimeValue, IRefCountedObject
    {
        #region Class instance variables
        /// <summary>
        /// Starts as the StrNA placeholder and becomes an empty string when the last subscriber
        /// leaves; string values are stored wrapped in double quotes.
        /// </summary>
        private string _variableValue = Localizable.StrNA;
        private IRunningProcess _process = null;
        private string _programName = string.Empty;
        private string _functionName = string.Empty;
        private string _variableName = string.Empty;
        /// <summary>
        /// Number of active subscriptions: polling starts when it goes from 0 to 1 and stops when
        /// it returns to 0.
        /// </summary>
        private int _subscribeCount = 0;
        /// <summary>
        /// Environment.TickCount of the last successful read; 0 means no read yet, so the next call
        /// is not held back by the 250 ms window.
        /// </summary>
        private int _lastUpdateTime = 0;
        /// <summary>
        /// Set once the symbol lookup has been tried, so a lookup that found nothing is not
        /// repeated on every poll unless the variable is step-mode-only.
        /// </summary>
        private bool _variableCheckedOnce = false;
        /// <summary>
        /// When true, values are read only while the process is in step mode.
        /// </summary>
        private bool _valueOnlyInStepMode = false;
        /// <summary>
        /// Supply the current index values; they are subscribed and unsubscribed together with this
        /// variable.
        /// </summary>
        private IEnumerable<ArrayIndexProvider> _arrayIndexProviders;
        /// <summary>
        /// List this object joins on its first AddRef and leaves on its last RemoveRef; it is
        /// locked while being changed and dropped afterwards.
        /// </summary>
        private IList<MinoLinProcessArrayVariable> _owner;
        /// <summary>
        /// Changed only through Interlocked, so AddRef and RemoveRef can race without losing
        /// counts.
        /// </summary>
        private int _refCount;
        #endregion //Class instance variables

        #region Public Properties

        /// <summary>
        /// VariablePath
        /// </summary>
        public string VariablePath
        {
            // With program P, function F and variable x the path is P\F.x; with no function it is
            // P\x.
            get
            {
                if (!string.IsNullOrEmpty(FunctionName))
                {
                    return string.Format("{0}\\{1}.{2}",
                        ProgramName,
                        FunctionName,
                        VariableName);
                }
                else
                {
                    return string.Format("{0}\\{1}",
                        ProgramName,
                        VariableName);
                }
            }
        }

        /// <summary>
        /// Type
        /// </summary>
        public Type Type
        {
            get
            {
                // NONE, FLOAT and any other unlisted symbol type fall back to double.
                switch (SymbolType)
                {
                    case LOOKUP.SymbolType_t.ST_VARIANT:
                    case LOOKUP.SymbolType_t.DOUBLE:
                        return typeof(double);
                    case LOOKUP.SymbolType_t.STRING:
                        return typeof(string);
                    case LOOKUP.SymbolType_t.BOOLEAN:
                    case LOOKUP.SymbolType_t.ALIAS_BOOLEAN:
                        return typeof(bool);
                    case LOOKUP.SymbolType_t.INT64:
                    case LOOKUP.SymbolType_t.ULONG64:
                        return typeof(long);
                    default:
                        break;
                }

                return typeof(double);
            }
        }

        /// <summary>
        /// VariableType
        /// </summary>
        public string VariableType
        {
            get
            {
                // Only the string and boolean kinds get their own names; every other type,
                // including NONE, reports the ST_VARIANT name.
                if (SymbolType == LOOKUP.SymbolType_t.STRING)
                {
                    return "STRING";
                }
                else if (SymbolType == LOOKUP.SymbolType_t.BOOLEAN ||
                         SymbolType == LOOKUP.SymbolType_t.ALIAS_BOOLEAN)
                {
                    return "BOOL";
                }

                return LOOKUP.SymbolType_t.ST_VARIANT.ToString();
            }
        }

        /// <summary>
        /// RuntimeValue
        /// </summary>
        public string RuntimeValue
        {
            get
            {
                return _variableValue;
            }
        }

        /// <summary>
        /// HasRuntimeValue
        /// </summary>
        public bool HasRuntimeValue
        {
            get
            {
                // True when nobody is subscribed, before the first lookup, or once a type is
                // known; false only for a subscribed variable whose lookup left the type at NONE.
                return _subscribeCount == 0 || !_variableCheckedOnce || HasData;
            }
        }

        /// <summary>
        /// IsRuntimeValueValid
        /// </summary>
        public bool IsRuntimeValueValid
        {
            get
            {
                // The empty string set by the last Unsubscribe makes this false until a new value
                // is read.
                return !string.IsNullOrEmpty(RuntimeValue);
            }
        }

        /// <summary>
        /// SourceString
        /// </summary>
        public string SourceString(ICommunicationsContext context)
        {
            return null;
        }

        /// <summary>
        /// Controller
        /// </summary>
        public IController Controller { get; set; }

        /// <summary>
        /// ProgramName
        /// </summary>
        public string ProgramName
        {
            get
            {
                return _programName;
            }
        }

        /// <summary>
        /// FunctionName
        /// </summary>
        public string FunctionName
        {
            get
            {
                return _functionName;
            }
        }

        /// <summary>
        /// VariableName
        /// </summary>
        public string VariableName
        {
            get
            {
                return _variableName;
            }
        }

        /// <summary>
        /// Starts as NONE and is filled by the first successful lookup in UpdateRuntimeValue; a
        /// DOUBLE can later be switched to STRING.
        /// </summary>
        private LOOKUP.SymbolType_t SymbolType { get; set; }

        /// <summary>
        /// HasData
        /// </summary>
        public bool HasData
        {
            get
            {
                // The array form keeps no offset, so a known type alone marks the variable as
                // found.
                return SymbolType != LOOKUP.SymbolType_t.NONE;
            }
        }
        #endregion //Public Properties

        #region Constructor
        /// <summary>
        /// JalvadorProcessArrayVariable
        /// </summary>
        /// <param name="process"></param>
        /// <param name="programName"></param>
        /// <param name="functionName"></param>
        /// <param name="varName"></param>
        /// <param name="offset"></param>
        /// <param name="symbolType"></param>
        public MinoLinProcessArrayVariable(
            IController controller,
            IRunningProcess process,
            string programName,
            string functionName,
            string varName,
            IEnumerable<ArrayIndexProvider> arrayIndexProviders,
            bool valueOnlyInStepMode,
            IList<MinoLinProcessArrayVariable> owner)
        {
            Controller = controller;
            _programName = programName;
            _functionName = functionName;
            _variableName = varName;
            _process = process;
            // NONE makes the first UpdateRuntimeValue look the variable up before reading it.
            SymbolType = LOOKUP.SymbolType_t.NONE;
            _valueOnlyInStepMode = valueOnlyInStepMode;
            _arrayIndexProviders = arrayIndexProviders;
            _owner = owner;
        }
        #endregion //Constructor

        #region Public Methods
        void IRefCountedObject.AddRef()
        {
            // Only the 0-to-1 transition adds this object to the owner list, so further AddRef
            // calls add no duplicates.
            if (Interlocked.Increment(ref _refCount) == 1 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Add(this);
                }
            }
        }

        void IRefCountedObject.RemoveRef()
        {
            // On the last release the object leaves the owner list and forgets it, so a later
            // AddRef will not add it back.
            if (Interlocked.Decrement(ref _refCount) == 0 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Remove(this);
                }
                _owner = null;
            }
        }

        /// <summary>
        /// Subscribe
        /// </summary>
        public void Subscribe(ICommunicationsContext context)
        {
            // Only the first subscriber starts work: each index provider is subscribed so its
            // value stays current, then this variable is handed to the poller.
            var startPoll = _subscribeCount == 0 ? true : false;
            _subscribeCount++;
            if (startPoll)
            {
                foreach (var index in _arrayIndexProviders)
                {
                    index.Subscribe(context);
                }

                RuntimeValuesPoller.BeginPoll(this);
            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public void Unsubscribe()
        {
            // The count never goes below zero, and every call that leaves it at zero, including
            // extra calls, repeats the teardown below.
            if (_subscribeCount > 0)
            {
                _subscribeCount--;
            }

            if (_subscribeCount == 0)
            {
                foreach (var index in _arrayIndexProviders)
                {
                    index.Unsubscribe();
                }

                // Resetting the time lets the next subscription read at once.
                _lastUpdateTime = 0;
                _variableValue = string.Empty;
                RuntimeValuesPoller.StopPoll(this);
            }
        }

        /// <summary>
        /// UpdateRuntimeValue
        /// </summary>
        /// <param name="context">
        /// The context
        /// </param>
        /// <param name="force">
        /// Indicates whether to force update false - will update the runtime value, if variable used in the expression
        /// true - will always update the runtime value of the variable.
        /// </param>
        /// <param name="variableInstanceName">
        /// The variable Instance Name.
        /// </param>
        /// <returns>
        /// True if the variable has been updated, false other wise
        /// </returns>
        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            // Returns false without reading when there is no context, the process is dead, or
            // nobody is subscribed and force is false.
            if (context is null)
            {
                return false;
            }

            var valueUpdated = false;

            if (_process.IsDead)
            {
                return false;
            }

            bool updateRuntimeValue = _subscribeCount > 0 || force;
            if (updateRuntimeValue)
            {
                // get condition
                int currentTime = Environment.TickCount;

                // Here force does not skip the 250 ms window; it only allows reading with no
                // subscribers. A success at tick 10000 blocks reads until the tick passes 10250.
                bool isTimedOut = _lastUpdateTime == 0 || currentTime - _lastUpdateTime > 250;

                if (isTimedOut)
                {
                    // A step-only variable outside step mode is not read; the call returns false
                    // and the old value stays.
                    bool canGetValue = !_valueOnlyInStepMode || _process.InStepMode;
                    if (canGetValue)
                    {
                        string varName = string.Empty;
                        if (SymbolType == LOOKUP.SymbolType_t.NONE)
                        {
                            // After one lookup found nothing, only step-only variables retry it;
                            // the others keep returning false here.
                            if (_variableCheckedOnce && !_valueOnlyInStepMode)
                            {
                                return false;
                            }

                            _variableCheckedOnce = true;

                            LOOKUP.SymbolType_t symbolType = LOOKUP.SymbolType_t.NONE;
                            int offset = -1;

                            // The lookup names the element with every index set to 0, so with two
                            // providers A becomes A(0,0), and the type is found whatever the
                            // current indices are.
                            var varNameWithArrayIndices = string.Format("{0}({1})", VariableName, _arrayIndexProviders.Format(",", _ => "0"));
                            // If the lookup fails, the value becomes StrNA and listeners are told
                            // with the type still NONE.
                            if (!MinoLinProcessVariable.GetVariableInfo(Controller, ProgramName, FunctionName, varNameWithArrayIndices, out offset, out symbolType, context))
                            {
                                // variable does not exist anymore.
                                _variableValue = Localizable.StrNA;
                                OnValueChanged(_variableValue, SymbolType);
                                return false;
                            }

                            // The offset from the lookup is discarded; the array form needs only
                            // the type.
                            SymbolType = symbolType;
                        }

                        // The read name uses the current index values cast to int, truncating
                        // toward zero. With function F, variable A and providers at 2.0 and 3.7 it
                        // becomes F.A(2,3). Each provider must yield a double, or the nullable
                        // cast throws.
                        varName = string.Format("{0}({1})", MinoLinProcessVariable.GetVariableName(Controller, FunctionName, VariableName), _arrayIndexProviders.Format(",", p => $"{(int)(p.ProvideValue().Value as double?).Value}"));

                        using (var service = Controller.ProgrammingServices.GetService<ExecutionEnvironmentService>())
                        {
                            // ST_VARIANT, DOUBLE and FLOAT are read as doubles inside a try block;
                            // an exception sets StrNA without raising OnValueChanged.
                            if (SymbolType == LOOKUP.SymbolType_t.ST_VARIANT ||
                                SymbolType == LOOKUP.SymbolType_t.DOUBLE ||
                                SymbolType == LOOKUP.SymbolType_t.FLOAT
                                )
                            {
                                try
                                {
                                    if (service.GetProcessVariable(ProgramName, varName, _process.ProcessID, out double value, context))
                                    {
                                        _variableValue = value.ToString();
                                        OnValueChanged(_variableValue, SymbolType);
                                        valueUpdated = true;
                                    }
                                    else
                                    {
                                        // A failed DOUBLE read with error number 148 switches the
                                        // type to STRING, so the next poll uses the string
                                        // overload.
                                        if (SymbolType == LOOKUP.SymbolType_t.DOUBLE &&
                                            context.Error.ErrorNumber == 148)
                                        {
                                            SymbolType = LOOKUP.SymbolType_t.STRING;
                                        }

                                        // Any other failed numeric read shows StrNA and notifies
                                        // listeners.
                                        _variableValue = Localizable.StrNA;
                                        OnValueChanged(_variableValue, SymbolType);
                                        valueUpdated = false;
                                    }
                                }
                                catch (Exception)
                                {
                                    _variableValue = Localizable.StrNA;
                                    valueUpdated = false;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.INT64 ||
                                     SymbolType == LOOKUP.SymbolType_t.ULONG64)
                            {
                                // Failed INT64, ULONG64 or boolean reads keep the previous value
                                // and raise no event.
                                if (service.GetProcessVariable(ProgramName, varName, _process.ProcessID, out long value, context))
                                {
                                    _variableValue = value.ToString();
                                    OnValueChanged(_variableValue, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.BOOLEAN ||
                                     SymbolType == LOOKUP.SymbolType_t.ALIAS_BOOLEAN)
                            {
                                if (service.GetProcessVariable(ProgramName, varName, _process.ProcessID, out bool value, context))
                                {
                                    _variableValue = value.ToString();
                                    OnValueChanged(_variableValue, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.STRING)
                            {
                                var value = string.Empty;
                                // This overload takes an offset first; -1 is passed because the
                                // array form keeps none. A result is wrapped in double quotes.
                                if (service.GetProcessVariable(-1, _process.ProcessID, ProgramName, varName, out value, context))
                                {
                                    _variableValue = string.Format("\"{0}\"", value);
                                    OnValueChanged(_variableValue, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else
                            {
                                // Any other type, NONE included, shows StrNA.
                                _variableValue = Localizable.StrNA;
                                OnValueChanged(_variableValue, SymbolType);
                                valueUpdated = false;
                            }
                        }
                    }
                }

                // Only a successful read restarts the 250 ms window, so a failure is retried on
                // the next call.
                if (valueUpdated)
                {
                    _lastUpdateTime = currentTime;
                }
            }

            return valueUpdated;
        }
        #endregion //Public Methods

        #region Private Methods
        #endregion //Private Methods
    }

    /// <summary>
    /// JalvadorProcessVariable
    /// </summary>
    public class MinoLinProcessVariable : ProcessVariableBase, IProcessVariable, IUpdatableRuntimeValue, IRefCountedObject
    {
        #region Class instance variables
        /// <summary>
        /// Backing field for SymbolType; the setter refreshes VariableType only when this value
        /// changes.
        /// </summary>
        private LOOKUP.SymbolType_t _symbolType = LOOKUP.SymbolType_t.NONE;
        /// <summary>
        /// Protected so subclasses that override RuntimeValue or UpdateRuntimeValue can use the
        /// stored text.
        /// </summary>
        protected string _variableValue = Localizable.StrNA;
        private IRunningProcess _process = null;
        private string _programName = string.Empty;
        private string _functionName = string.Empty;
        private string _variableName = string.Empty;
        /// <summary>
        /// Polling starts when this goes from 0 to 1 and stops when it returns to 0.
        /// </summary>
        private int _subscribeCount = 0;
        /// <summary>
        /// Tick of the last successful read; 0 means none yet.
        /// </summary>
        private int _lastUpdateTime = 0;
        /// <summary>
        /// Keeps a lookup that found nothing from repeating unless the variable is step-mode-only.
        /// </summary>
        private bool _variableCheckedOnce = false;
        private bool _valueOnlyInStepMode = false;
        /// <summary>
        /// Joined on the first AddRef and left on the last RemoveRef.
        /// </summary>
        private IList<MinoLinProcessVariable> _owner;
        private int _refCount;
        #endregion //Class instance variables

        #region Public Properties

        /// <summary>
        /// VariablePath
        /// </summary>
        public string VariablePath
        {
            // Same path rule as the array form: P\F.x with a function, P\x without.
            get
            {
                if (!string.IsNullOrEmpty(FunctionName))
                {
                    return string.Format("{0}\\{1}.{2}",
                        ProgramName,
                        FunctionName,
                        VariableName);
                }
                else
                {
                    return string.Format("{0}\\{1}",
                        ProgramName,
                        VariableName);
                }
            }
        }

        /// <summary>
        /// Type
        /// </summary>
        public Type Type
        {
            get
            {
                // NONE, FLOAT and other unlisted types map to double.
                switch (SymbolType)
                {
                    case LOOKUP.SymbolType_t.ST_VARIANT:
                    case LOOKUP.SymbolType_t.DOUBLE:
                        return typeof(double);
                    case LOOKUP.SymbolType_t.STRING:
                        return typeof(string);
                    case LOOKUP.SymbolType_t.BOOLEAN:
                    case LOOKUP.SymbolType_t.ALIAS_BOOLEAN:
                        return typeof(bool);
                    case LOOKUP.SymbolType_t.INT64:
                    case LOOKUP.SymbolType_t.ULONG64:
                        return typeof(long);
                    default:
                        break;
                }

                return typeof(double);
            }
        }

        /// <summary>
        /// VariableType
        /// </summary>
        public string VariableType { get; private set; }

        /// <summary>
        /// Sets STRING, BOOL, or the ST_VARIANT name for any other type. It runs only from the
        /// SymbolType setter, so VariableType stays null until SymbolType first moves away from
        /// NONE.
        /// </summary>
        void UpdateVariableType()
        {
            if (SymbolType == LOOKUP.SymbolType_t.STRING)
            {
                VariableType = "STRING";
            }
            else if (SymbolType == LOOKUP.SymbolType_t.BOOLEAN ||
                     SymbolType == LOOKUP.SymbolType_t.ALIAS_BOOLEAN)
            {
                VariableType = "BOOL";
            }
            else
            {
                VariableType = LOOKUP.SymbolType_t.ST_VARIANT.ToString();
            }
        }
        /// <summary>
        /// RuntimeValue
        /// </summary>
        public virtual string RuntimeValue
        {
            get
            {
                return _variableValue;
            }
        }

        /// <summary>
        /// HasRuntimeValue
        /// </summary>
        public bool HasRuntimeValue
        {
            get
            {
                // True when unsubscribed, before the first lookup, or once both type and offset
                // are known.
                return _subscribeCount == 0 || !_variableCheckedOnce || HasData;
            }
        }

        /// <summary>
        /// IsRuntimeValueValid
        /// </summary>
        public bool IsRuntimeValueValid
        {
            get
            {
                return !string.IsNullOrEmpty(RuntimeValue);
            }
        }

        /// <summary>
        /// SourceString
        /// </summary>
        public string SourceString(ICommunicationsContext context)
        {
            return null;
        }

        /// <summary>
        /// Controller
        /// </summary>
        public IController Controller { get; set; }

        /// <summary>
        /// ProgramName
        /// </summary>
        public string ProgramName
        {
            get
            {
                return _programName;
            }
        }

        /// <summary>
        /// FunctionName
        /// </summary>
        public string FunctionName
        {
            get
            {
                return _functionName;
            }
        }

        /// <summary>
        /// VariableName
        /// </summary>
        public string VariableName
        {
            get
            {
                return _variableName;
            }
        }

        /// <summary>
        /// SymbolType
        /// </summary>
        protected LOOKUP.SymbolType_t SymbolType
        {
            get
            {
                return _symbolType;
            }

            set
            {
                // The field starts at NONE, so assigning NONE never reaches UpdateVariableType.
                if (_symbolType != value)
                {
                    _symbolType = value;
                    UpdateVariableType();
                }
            }
        }

        /// <summary>
        /// Offset
        /// </summary>
        private int Offset { get; set; }

        /// <summary>
        /// HasData
        /// </summary>
        public bool HasData
        {
            get
            {
                // Needs a known type and a non-negative offset; -1 marks an offset that was never
                // resolved.
                return SymbolType != LOOKUP.SymbolType_t.NONE && Offset >= 0;
            }
        }
        #endregion //Public Properties

        #region Constructor
        /// <summary>
        /// JalvadorProcessVariable
        /// </summary>
        /// <param name="process"></param>
        /// <param name="programName"></param>
        /// <param name="functionName"></param>
        /// <param name="varName"></param>
        /// <param name="offset"></param>
        /// <param name="symbolType"></param>
        public MinoLinProcessVariable(
            IController controller, 
            IRunningProcess process,
            string programName, 
            string functionName, 
            string varName, 
            int offset,
            LOOKUP.SymbolType_t symbolType,
            bool valueOnlyInStepMode,
            IList<MinoLinProcessVariable> owner)
        {
            Controller = controller;
            _programName = programName;
            _functionName = functionName;
            _variableName = varName;
            _process = process;
            // A caller may pass a known type and offset; passing NONE makes the first
            // UpdateRuntimeValue look the variable up.
            SymbolType = symbolType;
            Offset = offset;
            _valueOnlyInStepMode = valueOnlyInStepMode;
            _owner = owner;
        }
        #endregion //Constructor

        #region Public Methods
        void IRefCountedObject.AddRef()
        {
            // Only the 0-to-1 transition joins the owner list.
            if (Interlocked.Increment(ref _refCount) == 1 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Add(this);
                }
            }
        }

        void IRefCountedObject.RemoveRef()
        {
            // The last release leaves the owner list and forgets it, so it is not rejoined later.
            if (Interlocked.Decrement(ref _refCount) == 0 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Remove(this);
                }
                _owner = null;
            }
        }

        /// <summary>
        /// Subscribe
        /// </summary>
        public void Subscribe(ICommunicationsContext context)
        {
            // With no index providers, the first subscriber only registers with the poller.
            bool startPoll = _subscribeCount == 0;
            _subscribeCount++;
            if (startPoll)
            {
                RuntimeValuesPoller.BeginPoll(this);
            }
        }

        /// <summary>
        /// Unsubscribe
        /// </summary>
        public virtual void Unsubscribe()
        {
            // The count is clamped at zero; each call that leaves it at zero clears the value,
            // resets the time and stops polling.
            if (_subscribeCount > 0)
            {
                _subscribeCount--;
            }

            if (_subscribeCount == 0)
            {
                _lastUpdateTime = 0;
                _variableValue = string.Empty;
                RuntimeValuesPoller.StopPoll(this);
            }
        }
        #endregion //Public Methods

        #region Private Methods
        /// <summary>
        /// GetVariableName
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static string GetVariableName(IController controller, string functionName, string variableName)
        {
            // The name is cut to the controller's maximum before the function prefix is added, so
            // the prefix is not counted: with a limit of 8, longvariable in function F becomes
            // F.longvari.
            if (variableName.Length > controller.StaticData.Programs.MaxVariableNameLength)
            {
                variableName = variableName.Substring(0, controller.StaticData.Programs.MaxVariableNameLength);
            }

            if (!string.IsNullOrEmpty(functionName))
            {
                variableName = string.Format("{0}.{1}", functionName, variableName);
            }

            return variableName;
        }

        /// <summary>
        /// GetVariableInfo
        /// </summary>
        /// <param name="controller"></param>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static bool GetVariableInfo(
            IController controller,
            string programName,
            string functionName,
            string variableName,
            out int offset,
            out LOOKUP.SymbolType_t symbolType,
            ICommunicationsContext context)
        {
            // The name is qualified and truncated just as for reads, so lookup and read use the
            // same key; the service is disposed after the query.
            variableName = GetVariableName(controller, functionName, variableName);
            symbolType = LOOKUP.SymbolType_t.NONE;
            offset = -1;
            using (var service = controller.ProgrammingServices.GetService<ExecutionEnvironmentService>())
            {
                return service.GetVariableData(programName, variableName, out offset, out symbolType, context);
            }
        }

        /// <summary>
        /// UpdateRuntimeValue
        /// </summary>
        /// <param name="context">
        /// The context
        /// </param>
        /// <param name="force">
        /// Indicates whether to force update false - will update the runtime value, if variable used in the expression
        /// true - will always update the runtime value of the variable.
        /// </param>
        /// <param name="variableInstanceName">
        /// The variable Instance Name.
        /// </param>
        /// <returns>
        /// True if the variable has been updated, false other wise
        /// </returns>
        public virtual bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            // Returns false without reading when there is no context, the process is dead, or
            // nobody is subscribed and force is false.
            if (context is null)
            {
                return false;
            }

            var valueUpdated = false;

            if (_process.IsDead)
            {
                return false;
            }

            bool updateRuntimeValue = _subscribeCount > 0 || force;
            if (updateRuntimeValue)
            {
                int currentTime = Environment.TickCount;

                // Here force skips the 250 ms window, so the poller, which passes true, reads
                // every cycle. Without force, a success at tick 10000 blocks reads until the tick
                // passes 10250.
                bool isTimedOut = force || _lastUpdateTime == 0 || currentTime - _lastUpdateTime > 250;
                if (force || isTimedOut)
                {
                    bool canGetValue = !_valueOnlyInStepMode || _process.InStepMode;
                    if (canGetValue)
                    {
                        if (SymbolType == LOOKUP.SymbolType_t.NONE)
                        {
                            // After one lookup found nothing, only step-only variables retry it.
                            if (_variableCheckedOnce && !_valueOnlyInStepMode)
                            {
                                return false;
                            }

                            _variableCheckedOnce = true;

                            LOOKUP.SymbolType_t symbolType = LOOKUP.SymbolType_t.NONE;
                            var offset = -1;

                            //symbol was destroyed
                            if (!GetVariableInfo(Controller, ProgramName, FunctionName, VariableName, out offset, out symbolType, context))
                            {
                                // The lookup failed, so the value becomes StrNA and listeners get
                                // the type the lookup returned.
                                _variableValue = Localizable.StrNA;
                                OnValueChanged(_variableValue, symbolType);
                                return false;
                            }

                            // A number outside the enum's defined members becomes NONE, so the
                            // read below falls to the StrNA branch and later calls return early
                            // unless step-only.
                            SymbolType = Enum.IsDefined(typeof(LOOKUP.SymbolType_t), symbolType) ? symbolType : LOOKUP.SymbolType_t.NONE;
                            Offset = offset;
                        }

                        using (var service = Controller.ProgrammingServices.GetService<ExecutionEnvironmentService>())
                        {
                            // ST_VARIANT, DOUBLE, INT64, ULONG64, BOOLEAN, ALIAS_BOOLEAN and STRING
                            // are read; other types show N/A here.
                            if (SymbolType == LOOKUP.SymbolType_t.ST_VARIANT ||
                                SymbolType == LOOKUP.SymbolType_t.DOUBLE)
                            {
                                // Numeric and boolean results reach OnValueChanged as typed
                                // values, not the stored string; a failed read keeps the old value
                                // and raises nothing.
                                if (service.GetProcessVariable(ProgramName, GetVariableName(Controller, _functionName, VariableName), _process.ProcessID, out double value, context))
                                {
                                    _variableValue = value.ToString();
                                    OnValueChanged(value, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.INT64 ||
                                     SymbolType == LOOKUP.SymbolType_t.ULONG64)
                            {
                                if (service.GetProcessVariable(ProgramName, GetVariableName(Controller, _functionName, VariableName), _process.ProcessID, out long value, context))
                                {
                                    _variableValue = value.ToString();
                                    OnValueChanged(value, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.BOOLEAN ||
                                     SymbolType == LOOKUP.SymbolType_t.ALIAS_BOOLEAN)
                            {
                                if (service.GetProcessVariable(ProgramName, GetVariableName(Controller, _functionName, VariableName), _process.ProcessID, out bool value, context))
                                {
                                    _variableValue = value.ToString();
                                    OnValueChanged(value, SymbolType);
                                    valueUpdated = true;
                                }
                            }
                            else if (SymbolType == LOOKUP.SymbolType_t.STRING)
                            {
                                var value = string.Empty;
                                // Strings are read at the resolved offset, quotes inside are
                                // doubled and the whole is quoted, so a"b becomes "a""b".
                                // OnValueChanged fires even after a failed read, with the previous
                                // text.
                                if (service.GetProcessVariable(Offset, _process.ProcessID, ProgramName, GetVariableName(Controller, FunctionName, VariableName), out value, context))
                                {
                                    _variableValue = string.Format("\"{0}\"", value.Replace("\"", "\"\""));
                                    valueUpdated = true;
                                }
                                OnValueChanged(_variableValue, SymbolType);
                            }
                            else
                            {
                                // Other types show StrNA and report NONE to listeners.
                                _variableValue = Localizable.StrNA;
                                OnValueChanged(_variableValue, LOOKUP.SymbolType_t.NONE);
                                valueUpdated = false;
                            }
                        }
                    }
                }

                // Only a successful read restarts the 250 ms window.
                if (valueUpdated)
                {
                    _lastUpdateTime = currentTime;
                }
            }

            return valueUpdated;
        }

        /// <summary>
        /// OnDispose
        /// </summary>
        protected override void OnDispose()
        {
            (this as IRefCountedObject).RemoveRef();
            // Releases one reference and then one subscription; an object still subscribed
            // elsewhere keeps being polled.
            Unsubscribe();
        }
        #endregion //Private Methods
    }
}
