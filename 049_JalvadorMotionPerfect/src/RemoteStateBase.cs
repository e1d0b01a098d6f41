using System;
using System.Linq;
using System.Windows;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// An item as the controller holds it (one entry of its directory, in flash or on the memory
    /// card), beside the project's copy. The controller keeps the states of its items
    /// (Controller.RemoteStates, UnknownRemoteStates) and creates them with CreateRemoteState.
    /// Running, stepping and compiling go through the controller's commands for this item; they
    /// apply to runnable types only.
    /// </summary>
    public abstract class RemoteStateBase : NotifyPropertyChangedBase, IProjectItemRemoteState, IDisposable
    {
        #region Member Data

        private readonly Controller _controller;
        private readonly string _itemName;
        private readonly IProjectItemDescriptor _descriptor;
        private readonly ProgramStorage_t _storage;

        private string _id;
        private IItemGroup _group;
        private bool _isRunning;
        private bool _isEditable = true;
        private bool _isAutorun;
        private bool _isHidden;
        private int _autorunProcess;
        private int _processAffinity = -1;
        private bool _isDisposed;

        #endregion

        #region Construction

        protected RemoteStateBase(Controller controller, string name, IProjectItemDescriptor descriptor, ProgramStorage_t storage)
        {
            if (controller == null)
                throw new ArgumentNullException("controller");
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");
            if (descriptor == null)
                throw new ArgumentNullException("descriptor");
            _controller = controller;
            _itemName = name;
            _descriptor = descriptor;
            _storage = storage;
        }

        /// <summary>
        /// The state of one directory entry: a program (or other item of a type the controller
        /// runs or keeps in its own memory) gives a RunnableProgramRemoteState or a
        /// ProgramRemoteState, a file on the memory card a RemoteStateSDCard (size is its size in
        /// bytes), any other item of the controller's memory a RemoteStateInternal.
        /// </summary>
        public static RemoteStateBase CreateRemoteState(Controller controller, string name, IProjectItemDescriptor descriptor, ProgramStorage_t storage, long size = 0)
        {
            if (storage == ProgramStorage_t.sdcardStorage)
                return new RemoteStateSDCard(controller, name, descriptor, size);

            if (RegistryProjectItemDescriptors.IsSupportedType(descriptor.Type, controller))
            {
                if (descriptor.Type.IsRunnableType())
                    return new RunnableProgramRemoteState(controller, name, descriptor);
                return new ProgramRemoteState(controller, name, descriptor);
            }
            return new RemoteStateInternal(controller, name, descriptor);
        }

        #endregion

        #region Identity

        public Controller Controller
        {
            get { return _controller; }
        }

        IController IProjectItemRemoteState.Controller
        {
            get { return _controller; }
        }

        public string ItemName
        {
            get { return _itemName; }
        }

        public string DisplayName
        {
            get { return _descriptor.GetDisplayName(_itemName); }
        }

        public IProjectItemDescriptor Descriptor
        {
            get { return _descriptor; }
        }

        public ProgramStorage_t Storage
        {
            get { return _storage; }
        }

        public ProgramType_t Type
        {
            get { return _descriptor.Type; }
        }

        public bool IsRunnableType
        {
            get { return Type.IsRunnableType(); }
        }

        public bool IsExecutableType
        {
            get { return Type.IsExecutableType(); }
        }

        public bool IsEditableType
        {
            get { return Type.IsEditableType(); }
        }

        public bool IsAutoRunnableType
        {
            get { return Type.IsAutoRunnableType(); }
        }

        /// <summary>
        /// Hidden by its type, or listed by the controller's hidden directory.
        /// </summary>
        public bool IsHidden
        {
            get { return _isHidden || Type.IsHiddenType(); }
            set
            {
                if (_isHidden != value)
                {
                    _isHidden = value;
                    NotifyPropertyChanged("IsHidden");
                }
            }
        }

        public string Id
        {
            get { return _id; }
            set
            {
                if (_id != value)
                {
                    _id = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public IItemGroup Group
        {
            get { return _group; }
            set
            {
                if (_group != value)
                {
                    _group = value;
                    NotifyPropertyChanged("Group");
                }
            }
        }

        /// <summary>
        /// Items on the controller are renamed through the controller (Controller.RenameItem), not
        /// in place.
        /// </summary>
        public bool IsSupportRename
        {
            get { return false; }
        }

        public bool CanRename
        {
            get { return false; }
        }

        public void Rename(FrameworkElement sender)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region Controller state

        /// <summary>
        /// True while at least one process of the controller runs this item (as its program or as
        /// a module it entered).
        /// </summary>
        public bool IsRunning
        {
            get { return _isRunning; }
        }

        /// <summary>
        /// Called by the controller with the number of processes that run this item.
        /// </summary>
        internal void _UpdateRunningState(int processCount)
        {
            bool isRunning = processCount > 0;
            if (_isRunning != isRunning)
            {
                _isRunning = isRunning;
                NotifyPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// From the controller's directory: false for items the controller does not let be edited.
        /// </summary>
        public bool IsEditable
        {
            get { return _isEditable; }
            set
            {
                if (_isEditable != value)
                {
                    _isEditable = value;
                    NotifyPropertyChanged("IsEditable");
                }
            }
        }

        /// <summary>
        /// Whether the controller runs the item at power-up, and in which process.
        /// </summary>
        public bool IsAutorun
        {
            get { return _isAutorun; }
            set
            {
                if (_isAutorun != value)
                {
                    _isAutorun = value;
                    NotifyPropertyChanged("IsAutorun");
                }
            }
        }

        public int AutorunProcess
        {
            get { return _autorunProcess; }
            set
            {
                if (_autorunProcess != value)
                {
                    _autorunProcess = value;
                    NotifyPropertyChanged("AutorunProcess");
                }
            }
        }

        /// <summary>
        /// The process the item is run and stepped in; -1 lets the controller choose.
        /// </summary>
        public int ProcessAffinity
        {
            get { return _processAffinity; }
            set
            {
                if (_processAffinity != value)
                {
                    _processAffinity = value;
                    NotifyPropertyChanged("ProcessAffinity");
                }
            }
        }

        /// <summary>
        /// Items that are not programs have no compiled state.
        /// </summary>
        public virtual bool IsCompiled
        {
            get { return false; }
        }

        public virtual void InvalidateCompiledState()
        {
        }

        public virtual void ClearCompileError()
        {
        }

        #endregion

        #region Running

        private bool CanCommand
        {
            get { return IsRunnableType && _controller.IsInChannelMode; }
        }

        /// <summary>
        /// A program may run in several processes at once.
        /// </summary>
        public bool CanBeRunMoreThanOnce
        {
            get { return IsRunnableType; }
        }

        public bool CanRun
        {
            get { return CanCommand && (CanBeRunMoreThanOnce || !IsRunning); }
        }

        public bool CanStop
        {
            get { return CanCommand && IsRunning; }
        }

        public bool CanCompile
        {
            get { return CanCommand && !IsRunning; }
        }

        public bool CanStepRun(int processNumber)
        {
            return CanCommand;
        }

        /// <summary>
        /// A negative process number asks whether any process of this item is paused.
        /// </summary>
        public bool IsInStepMode(int processNumber)
        {
            if (processNumber >= 0)
            {
                RunningProcess process = _controller.FindProcess(processNumber);
                return process != null && process.HasModule(this) && process.InStepMode;
            }
            return _controller.EnumerateProcessesFor(this).Any(p => p.InStepMode);
        }

        public void Run(int processNumber)
        {
            _controller.RunProgram(this, processNumber);
        }

        public void Stop(int processNumber)
        {
            _controller.StopProgram(this, processNumber);
        }

        public void StepRun(int processNumber)
        {
            _controller.StepProgram(this, processNumber);
        }

        public void Resume(int processNumber)
        {
            _controller.ProgramContinueRun(this, processNumber);
        }

        /// <summary>
        /// True when the controller compiled the item without error.
        /// </summary>
        public bool Compile()
        {
            return _controller.CompileProgram(this) == null;
        }

        #endregion

        #region Remove and rename on the controller

        public abstract void Remove();

        public abstract void Rename(string newName);

        #endregion

        #region Events

        public event ProgramRemoteStateEventHandler NotifyApplyCodeChanges;

        /// <summary>
        /// Raised before the item runs or steps so that editors can apply their changes first.
        /// </summary>
        public void RaiseNotifyApplyCodeChangesEvent(object sender)
        {
            ProgramRemoteStateEventHandler handler = NotifyApplyCodeChanges;
            if (handler != null)
                handler(sender, this);
        }

        public event ProgramDebugCommandExecutionEventHandler NotifyDbgCommandExecution;

        public void RaiseProgramDebugCommandExecution(ProgramDebugCommandExecutionEventArgs args)
        {
            ProgramDebugCommandExecutionEventHandler handler = NotifyDbgCommandExecution;
            if (handler != null)
                handler(this, args);
        }

        #endregion

        #region IDisposable

        /// <summary>
        /// Called by the controller once the item has left its lists.
        /// </summary>
        public void Dispose()
        {
            if (!_isDisposed)
            {
                _isDisposed = true;
                OnDispose();
            }
        }

        protected virtual void OnDispose()
        {
            NotifyApplyCodeChanges = null;
            NotifyDbgCommandExecution = null;
        }

        #endregion
    }
}
