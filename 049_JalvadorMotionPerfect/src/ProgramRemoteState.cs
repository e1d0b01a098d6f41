using System;

using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An item of a type the controller supports, in the controller's own memory: its sizes from
    /// the directory (a compiled size of 0 means not compiled), the last compile error, and the
    /// run, step and line commands of a runnable item.
    /// </summary>
    public class ProgramRemoteState : RemoteStateBase, IRunnableItem
    {
        #region Construction

        public ProgramRemoteState(Controller controller, string name, IProjectItemDescriptor descriptor)
            : base(controller, name, descriptor, ProgramStorage_t.internalStorage)
        {
        }

        #endregion

        #region State

        private int _codeSize;
        private int _compiledSize;
        private ProgramError _compileError;

        public int CodeSize
        {
            get { return _codeSize; }
            set
            {
                if (_codeSize != value)
                {
                    _codeSize = value;
                    NotifyPropertyChanged("CodeSize");
                }
            }
        }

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

        #region Remove and rename on the controller

        /// <summary>
        /// Removes the program from the controller with NEW; a cancel or a failed command throws.
        /// </summary>
        public override void Remove()
        {
            CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc)
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRemovingProgramX, DisplayName));

                using (Controller.CreateFileTransferHelper(Type.IsHMIType()))
                {
                    if (oc.Cancel || !NEW.Execute(Controller.CommandQueue, ItemName, oc))
                        throw new ApplicationException(string.Format(StringTable.StrFailedToRemoveItem_0_, DisplayName));
                }
            },
            new SimpleCommunicationsContext(),
            100);
        }

        /// <summary>
        /// Renames the program on the controller with RENAME; a cancel or a failed command throws.
        /// </summary>
        public override void Rename(string newName)
        {
            CancelableOperation.ExecuteInThread(delegate(SimpleCommunicationsContext oc)
            {
                CancelableOperation.Progress.LogMessage(string.Format(StringTable.MsgRenamingProgramXtoY, DisplayName, newName));

                using (Controller.CreateFileTransferHelper(Type.IsHMIType()))
                {
                    if (oc.Cancel || !RENAME.Execute(Controller.CommandQueue, ItemName, newName, oc))
                        throw new ApplicationException(string.Format(StringTable.StrFailedToRenameItem_0_To_1_, DisplayName, newName));
                }
            },
            new SimpleCommunicationsContext(),
            0);
        }

        #endregion
    }
}
