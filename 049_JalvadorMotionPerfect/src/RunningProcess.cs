using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A controller process that runs a program (Controller keeps one per process number, from the
    /// program state events and the PROCESS list). MainModule is the program that started it, the
    /// other modules are the programs it has stepped into; StepLine and StepModule tell where it
    /// stands while it is paused (step mode). The variables asked for through GetVariable are
    /// shared while they are referenced (each variable adds itself to the process's list on its
    /// first reference and removes itself on its last).
    /// </summary>
    public class RunningProcess : NotifyPropertyChangedBase, IRunningProcess
    {
        #region Member Data

        private readonly ProgramRemoteState _mainModule;
        private readonly int _processID;
        private readonly List<IProjectItemRemoteState> _modules = new List<IProjectItemRemoteState>();
        private bool _inStepMode;
        private bool _isInErrorState;
        private bool _isDead;
        private int _stepLine;
        private string _stepModuleName;

        private readonly List<MinoLinProcessVariable> _variables = new List<MinoLinProcessVariable>();
        private readonly List<MinoLinProcessArrayVariable> _arrayVariables = new List<MinoLinProcessArrayVariable>();
        private readonly List<SysVariable> _systemVariables = new List<SysVariable>();

        #endregion

        #region Construction

        public RunningProcess(ProgramRemoteState mainModule, int processID, bool inStepMode, bool isInErrorState, int stepLine, string stepModuleName)
        {
            if (mainModule == null)
                throw new ArgumentNullException("mainModule");
            _mainModule = mainModule;
            _processID = processID;
            _inStepMode = inStepMode;
            _isInErrorState = isInErrorState;
            _stepLine = stepLine;
            _stepModuleName = stepModuleName;
            _modules.Add(mainModule);
        }

        #endregion

        #region State

        public int ProcessID
        {
            get { return _processID; }
        }

        public bool InStepMode
        {
            get { return _inStepMode; }
        }

        public bool IsInErrorState
        {
            get { return _isInErrorState; }
        }

        public int StepLine
        {
            get { return _stepLine; }
        }

        /// <summary>
        /// Set by the controller when the process has left its list.
        /// </summary>
        public bool IsDead
        {
            get { return _isDead; }
            set
            {
                if (_isDead != value)
                {
                    _isDead = value;
                    NotifyPropertyChanged("IsDead");
                }
            }
        }

        public IProjectItemRemoteState MainModule
        {
            get { return _mainModule; }
        }

        /// <summary>
        /// The module the process is stopped in: the one the controller named, else the main module.
        /// </summary>
        public IProjectItemRemoteState StepModule
        {
            get
            {
                if (!string.IsNullOrEmpty(_stepModuleName))
                {
                    lock (_modules)
                    {
                        IProjectItemRemoteState module = _modules.FirstOrDefault(m => string.Compare(m.ItemName, _stepModuleName, true) == 0);
                        if (module != null)
                            return module;
                    }
                    IProjectItemRemoteState rs = _mainModule.Controller.FindRemoteStateByName(_stepModuleName);
                    if (rs != null)
                        return rs;
                }
                return _mainModule;
            }
        }

        /// <summary>
        /// The state the controller reported last: error, paused (step mode), and where.
        /// </summary>
        public void UpdateProcessState(bool isInErrorState, bool inStepMode, int stepLine, string stepModuleName)
        {
            bool stepModuleChanged = string.Compare(_stepModuleName, stepModuleName, true) != 0;
            _stepModuleName = stepModuleName;
            if (stepModuleChanged)
                NotifyPropertyChanged("StepModule");
            if (_stepLine != stepLine)
            {
                _stepLine = stepLine;
                NotifyPropertyChanged("StepLine");
            }
            if (_isInErrorState != isInErrorState)
            {
                _isInErrorState = isInErrorState;
                NotifyPropertyChanged("IsInErrorState");
            }
            if (_inStepMode != inStepMode)
            {
                _inStepMode = inStepMode;
                NotifyPropertyChanged("InStepMode");
            }
        }

        #endregion

        #region Modules

        public bool HasModule(IProjectItemRemoteState rs)
        {
            if (rs == null)
                return false;
            lock (_modules)
            {
                return _modules.Contains(rs);
            }
        }

        /// <summary>
        /// A program the process has entered (a called or included module).
        /// </summary>
        public void AddModule(IProjectItemRemoteState rs)
        {
            if (rs == null)
                throw new ArgumentNullException("rs");
            lock (_modules)
            {
                if (!_modules.Contains(rs))
                    _modules.Add(rs);
            }
        }

        #endregion

        #region Variables

        /// <summary>
        /// A variable of the process: a system variable when the name is one of the controller's
        /// system variables (activeModifier, when given, works out its PROC or AXIS modifier), else
        /// a program variable, an array element when indices are given. With checkIfValid a
        /// program variable the controller does not know gives null.
        /// </summary>
        public IProcessVariable GetVariable(string moduleName, string functionName, string name, IEnumerable<ArrayIndexProvider> arrayIndeces, bool checkIfValid = true, bool valueOnlyInStepMode = false, Func<ICommunicationsContext, int> activeModifier = null)
        {
            Controller controller = _mainModule.Controller;
            if (string.IsNullOrEmpty(name))
                return null;

            TokenSystemVariable_t sysVar = string.IsNullOrEmpty(functionName) && controller.TokenTable != null
                ? controller.TokenTable.Tokens.OfType<TokenSystemVariable_t>().FirstOrDefault(t => string.Compare(t._name, name, true) == 0)
                : null;
            if (sysVar != null)
            {
                if (activeModifier == null)
                    return new SysVariable(controller, this, name, _systemVariables);
                string modifierName = (sysVar._modifierSet & controller.TokenTable.GetModifierMask("PROC")) != 0 ? "PROC" : "AXIS";
                return new SysVariable(controller, this, name, _systemVariables, modifierName, activeModifier);
            }

            string programName = string.IsNullOrEmpty(moduleName) ? _mainModule.ItemName : moduleName;
            if (arrayIndeces != null && arrayIndeces.Any())
            {
                return new MinoLinProcessArrayVariable(controller, this, programName, functionName, name, arrayIndeces, valueOnlyInStepMode, _arrayVariables);
            }

            lock (_variables)
            {
                MinoLinProcessVariable existing = _variables.FirstOrDefault(v =>
                    string.Compare(v.ProgramName, programName, true) == 0 &&
                    string.Compare(v.FunctionName, functionName ?? string.Empty, true) == 0 &&
                    string.Compare(v.VariableName, name, true) == 0);
                if (existing != null)
                    return existing;
            }

            int offset = -1;
            SymbolType_t symbolType = SymbolType_t.NONE;
            if (checkIfValid)
            {
                bool found = false;
                CancelableOperation.ExecuteInThread(c =>
                {
                    found = MinoLinProcessVariable.GetVariableInfo(controller, programName, functionName, name, out offset, out symbolType, c);
                }, new TimeoutCommunicationsContext(controller.ConnectionSettings.TimeoutCommand), 0);
                if (!found)
                    return null;
            }
            // With no symbol yet the variable looks itself up at its first update.
            return new MinoLinProcessVariable(controller, this, programName, functionName ?? string.Empty, name, offset, symbolType, valueOnlyInStepMode, _variables);
        }

        #endregion
    }
}
