using System;

using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An item of a type the controller supports, in the controller's own memory: besides what
    /// every item there has (code size, remove and rename), its compiled size from the directory
    /// (0 means not compiled), the last compile error, and the run, step and line commands of a
    /// runnable item.
    /// </summary>
    public class ProgramRemoteState : RemoteStateInternal, IRunnableItem
    {
        #region Construction

        public ProgramRemoteState(Controller controller, string name, IProjectItemDescriptor descriptor)
            : base(controller, name, descriptor)
        {
        }

        #endregion

        #region State

        private int _compiledSize;
        private ProgramError _compileError;

        public int CompiledSize
        {
            get { return _compiledSize; }
            set
            {
                if (_compiledSize != value)
                {
                    bool wasCompiled = IsCompiled;
                    _compiledSize = value;
                    NotifyPropertyChanged("CompiledSize");
                    if (wasCompiled != IsCompiled)
                        NotifyPropertyChanged("IsCompiled");
                }
            }
        }

        public override bool IsCompiled
        {
            get { return _compiledSize > 0; }
        }

        /// <summary>
        /// The error of the last compile (set by the controller), null when it compiled.
        /// </summary>
        public ProgramError CompileError
        {
            get { return _compileError; }
            set
            {
                if (_compileError != value)
                {
                    _compileError = value;
                    NotifyPropertyChanged("CompileError");
                }
            }
        }

        public override void InvalidateCompiledState()
        {
            CompiledSize = 0;
        }

        public override void ClearCompileError()
        {
            CompileError = null;
        }

        #endregion

        #region IRunnableItem

        IProjectItemRemoteState IRunnableItem.RemoteState
        {
            get { return this; }
        }

        public void StepIn(int processNumber)
        {
            Controller.ProgramStepInto(this, processNumber);
        }

        /// <summary>
        /// Moves the paused process to the line (of the module programName).
        /// </summary>
        public void SetLine(string programName, int processNumber, int line)
        {
            Controller.ProgramSetNextLine(this, processNumber, line);
        }

        public void StartFromLine(string programName, int line)
        {
            Controller.ProgramStartAtLine(this, programName, line);
        }

        #endregion
    }
}
