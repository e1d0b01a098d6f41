/*
 * Exposes a drive module's parameters to a parameter viewer and moves their values between the
 * viewer and the device. The parameter list is either built here from the module's parameter
 * descriptors, or shared with another instance when a subset editor is created. Reads and writes
 * go through the module's data link. Runs of parameters with consecutive indices are packed into
 * batch requests of at most REQUEST_SIZE items, and the parameters' value states track progress.
 * Per-parameter events are re-raised as component events. Background reads are collected in a
 * locked queue and run as jobs on the async helper. Dispose unhooks the handlers attached by the
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    // Allows the binding of the parameter's properties to the Parameter viewer.
    public class Component_Parameters : DriveComponent, IParameterManager
    {
        #region Fields

        /// <summary>
        /// Maximum number of parameters in one batch request, taken from the data link. It also
        /// decides whether a read uses batches at all: a read of fewer readable parameters than
        /// this goes one parameter at a time.
        /// </summary>
        private readonly int REQUEST_SIZE;

        /// <summary>
        /// Flat list of top-level parameters. Subset editors are built on the same Parameter
        /// objects, so a value changed in one editor shows in the other.
        /// </summary>
        private List<Parameter> _parameters = new List<Parameter>();
        /// <summary>
        /// Groups keyed by group ID. Filled from the descriptors by FillParameters, or from the
        /// parameters' own groups when a subset editor is created with addGroups.
        /// </summary>
        private Dictionary<uint, DriveValueGroup> _groups = new Dictionary<uint, DriveValueGroup>();
        /// <summary>
        /// Stays null when building the command throws in the constructor, which makes
        /// CanRestoreParameters false and RestoreParameters throw NotSupportedException.
        /// </summary>
        private Command _cmdRestore;
        /// <summary>
        /// State object passed in by the creator, separate from Module.State. After a write it is
        /// told whether a written parameter needs a drive reset.
        /// </summary>
        private ModuleState _driveState;
        private bool _showSubParams = true;
        private bool _isReadOnly;
        private bool _requreResetDrive;
        /// <summary>
        /// Authority override for the pending background read. Each caller that queues into a
        /// non-empty queue ORs its own flag into this one.
        /// </summary>
        bool _ignoreAuthorityLevel;

        #endregion

        #region Properties

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Drive_Parameters"; }
        }

        public bool HasGroups
        {
            get
            {
                return (_groups != null && _groups.Any());
            }
        }

        public bool SimpleMode { get; protected set; }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }

            set
            {
                // Raises the notification only when the value really changes, so re-assigning the
                // same value causes no viewer refresh. The two setters below follow the same rule.
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }
        }

        public bool RequiresResetDrive
        {
            get { return _requreResetDrive; }

            set
            {
                if (_requreResetDrive != value)
                {
                    _requreResetDrive = value;
                    NotifyPropertyChanged("RequiresResetDrive");
                }
            }
        }

        public bool ShowSubParams
        {
            get { return _showSubParams; }

            set
            {
                if (_showSubParams != value)
                {
                    _showSubParams = value;
                    NotifyPropertyChanged("ShowSubParams");
                }
            }
        }

        /// <summary>
        /// Returns the live list itself, so callers see later ChangeParameters replacements of its
        /// contents.
        /// </summary>
        public virtual IEnumerable<Parameter> Parameters
        {
            get { return _parameters; }
        }

        public IEnumerable<DriveValueGroup> Groups
        {
            get { return _groups.Values; }
        }
        #endregion

        #region Events

        public event ParameterChangedEventHandler ParameterValueStateChanged;
        public event ParameterChangedEventHandler ParameterValueValidityChanged;

        #endregion

        #region Constructors

        public Component_Parameters(Module module, ModuleState driveState, ParameterResources resources, bool fillParameters = true, AsyncActionHelper asyncHelper = null)
            : base(Jalvador.SharedLibrary.Properties.Localizable.StrParameters, module, 0, asyncHelper)
        {
            // The batch size is fixed at construction, so a later change on the data link does not
            // affect this instance.
            REQUEST_SIZE = (int)module.DataLink.MaxBatchReadCount;
            // A failure here is only logged. Construction continues without the restore command,
            // and _driveState is left unset if the failure came from the Command constructor.
            try
            {
                _cmdRestore = new Command(module, RalvaToFunctionConstants.PARAMETERS_RESTORE_ALL);
                _driveState = driveState;
            }
            catch (Exception exc)
            {
                Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
            }

            // With fillParameters false the list starts empty and must be supplied later, for
            // example through ChangeParameters.
            if (fillParameters)
            {
                FillParameters(module.ModuleData.ParameterDescriptors, resources);
            }

            // Subscribes to every parameter already in the list. Dispose and ChangeParameters
            // detach the same two handlers.
            AttachToParametersEvents();
            // Any IsConnected change on the module state resets all values to Unknown; Dispose
            // removes this handler.
            Module.State.PropertyChanged += DriveState_PropertyChanged;
        }

        /// <summary>
        /// A parameter list shown read-only when readOnly is set (the slices' input parameters).
        /// </summary>
        public Component_Parameters(Module module, ModuleState driveState, ParameterResources resources, bool readOnly, AsyncActionHelper asyncHelper, bool fillParameters = true)
            : this(module, driveState, resources, fillParameters, asyncHelper)
        {
            IsReadOnly = readOnly;
        }

        /// <summary>
        /// Used by the subset editors: it takes existing Parameter objects instead of building new
        /// ones from descriptors, and it creates no restore command.
        /// </summary>
        protected Component_Parameters(Module module, ModuleState driveState, IEnumerable<Parameter> parameters, bool simpleMode = true, int ioTimeout = 0, AsyncActionHelper asyncHelper = null, bool addGroups = false)
            : base(Jalvador.SharedLibrary.Properties.Localizable.StrParameters, module, ioTimeout, asyncHelper)
        {
            REQUEST_SIZE = (int)module.DataLink.MaxBatchReadCount;
            SimpleMode = simpleMode;
            _parameters.AddRange(parameters);

            AttachToParametersEvents();

            _driveState = driveState;

            if (addGroups)
            {
                // Parameters are grouped by their Group object and keyed by its ID. Two distinct
                // group objects with the same ID would make Dictionary.Add throw
                // ArgumentException.
                foreach (var g in _parameters.GroupBy(param => param.Group))
                {
                    _groups.Add(g.Key.ID, g.Key);
                }
            }

            Module.State.PropertyChanged += DriveState_PropertyChanged;
        }

        #endregion

        #region Methods

        protected void AttachToParametersEvents()
        {
            _parameters.ForEach(item =>
                {
                    item.ValueStateChanged += Parameter_ValueStateChanged;
                    item.ValueValidityChanged += Parameter_ValueValidityChanged;
                });
        }

        void DetachFromParametersEvents()
        {
            _parameters.ForEach(item =>
                {
                    item.ValueStateChanged -= Parameter_ValueStateChanged;
                    item.ValueValidityChanged -= Parameter_ValueValidityChanged;
                });
        }

        /// <summary>
        /// Re-raises the change with this component as sender. The parameter is taken from the
        /// original sender, so the event args hold null if that sender is not a Parameter.
        /// </summary>
        private void Parameter_ValueStateChanged(object sender, EventArgs e)
        {
            if (ParameterValueStateChanged != null)
            {
                ParameterValueStateChanged(this, new ParameterChangedEventArgs(sender as Parameter));
            }
        }

        private void Parameter_ValueValidityChanged(object sender, EventArgs e)
        {
            if (ParameterValueValidityChanged != null)
            {
                ParameterValueValidityChanged(this, new ParameterChangedEventArgs(sender as Parameter));
            }
        }

        void DriveState_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Fires on both connect and disconnect, so every value must be read again before it is
            // trusted.
            if (e.PropertyName == "IsConnected")
            {
                foreach (var param in Parameters)
                {
                    param.Value.State = ValueState.Unknown;
                }
            }
        }

        /// <summary>
        /// An editor of the given parameters (all of them for null) whose background reads queue at the given
        /// priority among the module's other communication. Subset editors share this component's parameter
        /// objects (synchronized), so values read or edited in either show in both.
        /// </summary>
        public Component_Parameters CreateSubSetEditor(IEnumerable<ushort> subsetIndex, bool synchronized, MPCommunicationPriority communicationPriority)
        {
            var editor = CreateSubSetEditor(subsetIndex);
            // Writes the private field of the new instance, so later ReadParametersAsync calls on
            // that editor queue at this priority.
            editor._communicationPriority = (int)communicationPriority;
            return editor;
        }

        /// <summary>
        /// A subset editor of the given parameters that is read-only when readOnly is set.
        /// </summary>
        public Component_Parameters CreateSubSetEditor(IEnumerable<ushort> parameters, bool readOnly)
        {
            var editor = CreateSubSetEditor(parameters);
            editor.IsReadOnly = readOnly;
            return editor;
        }

        /// <summary>
        /// A subset editor whose groups (the accordions) start expanded when openAccordians is set, else collapsed.
        /// </summary>
        public Component_Parameters CreateSubSetEditor(IEnumerable<ushort> parameters, bool simpleMode, bool openAccordians)
        {
            var editor = CreateSubSetEditor(parameters, simpleMode);
            // Applies the flag to every group the new editor holds.
            foreach (var group in editor.Groups)
                group.IsExpanded = openAccordians;
            return editor;
        }

        // Creates a parameters component that contains a subset of this component's parameters given some parameter IDs.
        public virtual Component_Parameters CreateSubSetEditor(IEnumerable<ushort> parameters, bool simpleMode = true, int ioTimeout = 0, bool addGroups = false)
        {
            // A null ID list gives an editor over every parameter of this component.
            if (parameters == null)
            {
                return new Component_Parameters(Module, _driveState, _parameters, simpleMode, ioTimeout, _asyncHelper, addGroups);
            }
            else
            {
                // Join keeps the order of _parameters, not the order of the ID list. IDs that
                // match no parameter's Info.number are dropped, and an ID listed twice adds its
                // parameter twice.
                var paramToAdd = _parameters.Join(parameters, parameter => parameter.Info.number, id => id, (parameter, id) => parameter).ToList();
                return new Component_Parameters(Module, _driveState, paramToAdd, simpleMode, ioTimeout, _asyncHelper, addGroups);
            }
        }

        // Creates parameter items that correspond to the given 'parameters' list from the service profile. 
        private void FillParameters(IEnumerable<deviceParameter_t> parameters, ParameterResources resources)
        {
            // parent holds the latest top-level parameter. The descriptor order must place each
            // sub-parameter right after its parent or after its parent's earlier sub-parameters.
            Parameter parent = null;
            _groups.Clear();
            DriveValueGroup group = null;

            foreach (deviceParameter_t param in parameters)
            {
                // The first pass adds the missing group and the second pass finds it, so `group`
                // always ends up holding the group for param.group.
                while (!_groups.TryGetValue(param.group, out group))
                {
                    //try to add group (both categories and parameters can return NULL if no group is found)
                    _groups[param.group] = new DriveValueGroup(param.group, resources);
                }

                // Only top-level parameters are added to the flat list. Each becomes the parent
                // for the sub-parameters that follow it.
                if (!param.isSubParameter)
                {
                    var newParam = new Parameter(param, null, new ParameterValue_Direct(param, resources != null ? resources.Resources : null), group, resources);
                    parent = newParam;
                    _parameters.Add(newParam);
                }
                else
                {
                    // A sub-parameter that comes before any top-level parameter makes the whole
                    // configuration invalid.
                    if (parent == null)
                    {
                        throw new ApplicationException(Localizable.StrErrorInvalidDeviceConfiguration);
                    }

                    // A sub-parameter's value is a child view over the parent's compound value. A
                    // parent that cannot supply one is treated as an invalid configuration.
                    var baseValue = parent.RequestCompoundValue(resources != null ? resources.Resources : null);

                    if (baseValue == null)
                    {
                        throw new ApplicationException(Localizable.StrErrorInvalidDeviceConfiguration);
                    }

                    var value = new ParameterValue_Child(param, baseValue, resources != null ? resources.Resources : null);

                    // The new sub-parameter is built with its parent and the group of its own
                    // descriptor.
                    var newParam = new Parameter(param, parent, value, group, resources);
                }
            }

        }

        #endregion

        public override T AcceptModuleVisitor<T>(IComponentVisitor<T> visitor)
        {
            // Double dispatch: the visitor's overload for this component type is the one chosen.
            return visitor.Visit(this);
        }

        //reads all the values from the software and puts those to the parameter list
        public void ReadParameters(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel = false, bool outputProgress = true, ICommunicationsContext context = null)
        {
            // The count sizes both the communications context and the UI timeout. A null list
            // means all parameters of this editor.
            var count = parameters != null ? parameters.Count() : this.Parameters.Count();
            // Without a context, the read runs on a cancelable worker thread. With a context, it
            // runs inline on the caller's thread and under the caller's cancellation, as
            // RestoreParameters does inside its own operation.
            if (context == null)
            {
                CancelableOperation.ExecuteInThread(oc =>
                {
                    ReadParametersOutOfContext(parameters, ignoreAuthorityLevel, oc, outputProgress);
                }, CreateCommunicationsContext(count), CalculateUiTimeout(count, !outputProgress));
            }
            else
            {
                ReadParametersOutOfContext(parameters, ignoreAuthorityLevel, context, outputProgress);
            }
        }

        /// <summary>
        /// Parameters waiting for the next background read job. Every access goes through
        /// _queuedParametersLock, because callers and the job thread touch it from different
        /// threads.
        /// </summary>
        List<Parameter> _queuedParameters = new List<Parameter>();
        object _queuedParametersLock = new object();
        /// <summary>
        /// The priority of this editor's background reads on the module's async queue (MPCommunicationPriority).
        /// </summary>
        int _communicationPriority = (int)MPCommunicationPriority.Normal;

        public event EventHandler ReadParametersFinished;

        /// <summary>
        /// Queues parameters, or all of them when null, for a background read. If a read is already
        /// queued, the new parameters are merged without duplicates, authority overrides are OR-ed
        /// together, and no second job is started, so one job runs at a time.
        /// </summary>
        /// <summary>
        /// Reads all the editor's parameters in the background.
        /// </summary>
        public void ReadParametersAsync()
        {
            ReadParametersAsync(Parameters);
        }

        public void ReadParametersAsync(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel = false)
        {
            // A new job is queued only when the queue was empty before this call. A non-empty
            // queue means a job is already queued and will pick up the added items.
            bool startNewJob = true;

            lock (_queuedParametersLock)
            {
                parameters = parameters == null ? Parameters : parameters;

                // Empty queue: the caller's flag replaces any flag left by an earlier job.
                if (_queuedParameters.Count == 0)
                {
                    _queuedParameters.AddRange(parameters);
                    _ignoreAuthorityLevel = ignoreAuthorityLevel;
                }
                else
                {
                    // Except skips parameters already waiting, so a parameter is read once per job
                    // even if it was queued several times.
                    _queuedParameters.AddRange(parameters.Except(_queuedParameters).ToList());
                    _ignoreAuthorityLevel |= ignoreAuthorityLevel;
                    startNewJob = false;
                }
            }

            if (!startNewJob)
                return;

            _asyncHelper.AddAction(ReadParametersAsyncCore, _communicationPriority);
        }

        /// <summary>
        /// Takes a snapshot of the queue and clears it under the lock, reads the snapshot without
        /// holding the lock, and then re-queues itself if more items arrived during the read.
        /// </summary>
        private void ReadParametersAsyncCore(ICommunicationsContext oc)
        {
            try
            {
                bool ignoreAuthorityLevel = false;
                List<Parameter> parameters = new List<Parameter>();

                lock (_queuedParametersLock)
                {
                    parameters.AddRange(_queuedParameters);
                    ignoreAuthorityLevel = _ignoreAuthorityLevel;
                    // Clearing the queue here means a ReadParametersAsync call made during the
                    // read sees an empty queue and queues its own job.
                    _queuedParameters.Clear();
                }


                ReadParametersOutOfContext(parameters, ignoreAuthorityLevel, oc, false);

                if (ReadParametersFinished != null)
                {
                    // Raised after each job's read, even when the job had nothing to read.
                    ReadParametersFinished(this, new EventArgs());
                }

                bool remainingParameters;

                lock (_queuedParametersLock)
                {
                    remainingParameters = _queuedParameters.Count() > 0;
                }

                // Launch new job if new elements are in queue
                if (remainingParameters)
                {
                    // Items queued during the read land in a non-empty queue, so no caller queued
                    // a job for them; this re-queue is what gets them read.
                    _asyncHelper.AddAction(ReadParametersAsyncCore, _communicationPriority);
                }
            }
            catch (Exception exc)
            {
                // Errors end this job without being rethrown to the async helper. The snapshot's
                // parameters keep whatever state the read left them in.
                Logger.LogMessage(LogMessageType.Error, exc.Message, exc);
            }
        }

        /// <summary>
        /// Fills request with up to REQUEST_SIZE parameters whose Index values run one apart, and
        /// returns how many it added. moveOnEnumerator false means the enumerator's Current was
        /// left over from the previous call and opens this batch. Example with indices 10, 11, 12,
        /// 20, 21 and size 4: the first call returns 3 (10 to 12) and stops at 20, the second
        /// returns 2 (20, 21), and the third returns 0.
        /// </summary>
        private int FillRequest(List<Parameter> request, IEnumerator<Parameter> enumerator, ICommunicationsContext oc, ref bool moveOnEnumerator)
        {
            int count = 0;

            request.Clear();

            if (Module != null)
            {
                Parameter prevParameter = null;
                bool firstRun = true;

                while (request.Count < REQUEST_SIZE)
                {
                    oc.CheckForCancelAndThrow();

                    // The enumerator advances on every pass except the first pass of a call that
                    // follows a break at an index gap.
                    if ((!firstRun || moveOnEnumerator) && !enumerator.MoveNext())
                    {
                        break;
                    }

                    firstRun = false;

                    var param = enumerator.Current;

                    moveOnEnumerator = true;

                    // A gap in Index ends the batch. The gap parameter is kept as Current and
                    // flagged for reuse, so it is not skipped.
                    if (prevParameter != null &&
                        ((param.Index - prevParameter.Index) != 1))
                    {
                        moveOnEnumerator = false;
                        break;
                    }

                    // Errors are cleared on the parameter and on its children, because a batch
                    // read or write fills the children through the parent.
                    param.ClearError();

                    if (param.HasChildren)
                    {
                        foreach (var child in param.Children)
                        {
                            child.ClearError();
                        }
                    }

                    prevParameter = param;

                    count++;

                    request.Add(param);
                }

            }

            return count;
        }

        /// <summary>
        /// Reads the given parameters, or all when null, into their values. It runs in batches when
        /// at least REQUEST_SIZE parameters are readable, and otherwise one parameter at a time.
        /// Progress output is shown only when outputProgress is set.
        /// </summary>
        private void ReadParametersOutOfContext(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel, ICommunicationsContext oc, bool outputProgress)
        {
            try
            {
                if (outputProgress)
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrReadingParametersFromDevice);
                    CancelableOperation.Progress.IsIndeterminate = false;
                    CancelableOperation.Progress.Percentage = 0;
                    CancelableOperation.Progress.IsVisible = true;
                }

                if (parameters == null)
                {
                    parameters = this.Parameters;
                }

                var module = Module;
                var dataLink = GetDataLink();

                List<Parameter> batchReadblelist = new List<Parameter>();
                int amount = 0;
                foreach (var param in parameters)
                {
                    if (param != null)
                    {
                        // Each parameter is marked Fetching first. It stays Fetching only if it is
                        // queued for reading; child parameters, advanced parameters whose access
                        // mask bits are not all held (unless ignoreAuthorityLevel is set) and
                        // unsupported objects fall through to Unknown.
                        param.Value.State = ValueState.Fetching;

                        //request only access for parameters that are not children and can be accessed
                        if (!param.HasParent)
                        {
                            //request only access for parameters that we have access to
                            if (!ignoreAuthorityLevel && param.Info.isAdvancedParameter &&
                                (param.Info.advancedAccessMask & (module?.State?.CurrentAccessMask)) != param.Info.advancedAccessMask)
                            {
                                //ignore!
                            }
                            else if (dataLink != null && dataLink.IsObjectSupported(param))
                            {
                                batchReadblelist.Add(param);
                                amount++;
                                continue;
                            }
                        }
                        // Children end here too: their values come with the parent's read.
                        param.Value.State = ValueState.Unknown;
                    }
                }

                // The batch path returns from inside its loop once FillRequest yields 0, so the
                // single-read loop below runs only when amount is below REQUEST_SIZE.
                if (amount >= REQUEST_SIZE)
                {
                    using (IEnumerator<Parameter> enumerator = batchReadblelist.AsEnumerable().GetEnumerator())
                    {
                        List<Parameter> request = new List<Parameter>(REQUEST_SIZE);

                        int count = 0;
                        double current = 0;
                        bool moveOnEnumerator = true;

                        while (true)
                        {
                            oc.CheckForCancelAndThrow();
                            // current counts the parameters sent so far and drives the progress
                            // percentage.
                            count = FillRequest(request, enumerator, oc, ref moveOnEnumerator);
                            current += count;

                            if (count == 0)
                            {
                                return;
                            }

                            try
                            {
                                if (!dataLink.IsMediumAvailable)
                                {
                                    throw new ApplicationException(Localizable.StrNoCommunicationsWithDevice);
                                }

                                oc.CheckForCancelAndThrow();
                                // One request carries a whole run of consecutive indices, so a gap
                                // splits the data into several smaller requests.
                                dataLink.ReadMultipleValues(request, oc);
                            }
                            catch (Exception exc)
                            {
                                // A batch failure is logged and rethrown, which ends the whole
                                // read. Parameters not yet read stay Fetching.
                                Logger.LogMessage(LogMessageType.Warning, exc.Message, exc);
                                throw;
                            }

                            if (outputProgress)
                            {
                                var ratio = current / (double)amount;
                                CancelableOperation.Progress.Percentage = ratio * 100;
                            }
                        }
                    }
                }


                // Single-read path. Here i is a double so that i / amount gives a fraction, for
                // example 3 / 8 = 0.375 shown as 37.5 percent.
                double i = 0;

                foreach (var param in batchReadblelist)
                {
                    i++;

                    try
                    {
                        param.ClearError();

                        if (param.HasChildren)
                        {
                            foreach (var child in param.Children)
                            {
                                child.ClearError();
                            }
                        }

                        if (!dataLink.IsMediumAvailable)
                        {
                            throw new ApplicationException(Localizable.StrNoCommunicationsWithDevice);
                        }

                        oc.CheckForCancelAndThrow();

                        try
                        {
                            // A failed read of one parameter is recorded on that parameter and the
                            // loop goes on. Lost communication or cancellation, thrown outside
                            // this inner try, is logged and ends the read.
                            dataLink.ReadObjectValue(param, oc);
                        }
                        catch (Exception exc)
                        {
                            param.RaiseError(exc.Message);
                        }
                    }
                    catch (Exception exc)
                    {
                        Logger.LogMessage(LogMessageType.Warning, exc.Message, exc);
                        throw;
                    }

                    if (outputProgress)
                    {
                        var ratio = i / amount;
                        CancelableOperation.Progress.Percentage = ratio * 100;
                    }
                }

            }
            finally
            {
                // Also runs on the early return from the batch path, so the progress display is
                // hidden on every exit.
                if (outputProgress)
                {
                    CancelableOperation.Progress.IsVisible = false;
                }
            }

        }
        //writes all the values that have modified state to the drive
        public void WriteParameters(IEnumerable<Parameter> parameters, ICommunicationsContext context, bool ignoreAuthorityLevel = false, bool outputProgress = true)
        {
            try
            {
                if (outputProgress)
                {
                    CancelableOperation.Progress.LogMessage(Localizable.StrWritingParametersToDevice);
                    CancelableOperation.Progress.IsIndeterminate = false;
                    CancelableOperation.Progress.Percentage = 0;
                    CancelableOperation.Progress.IsVisible = true;
                }

                var drive = Module;
                var dataLink = GetDataLink();

                // A null list means all parameters of this editor.
                var parametersToWrite = parameters ?? Parameters;
                parametersToWrite = parametersToWrite.Where(p => p != null && (p.Value.State == ValueState.Modified || p.Value.State == ValueState.Sync));

                // if we ignore the advanced parameters, then just remove them from the list
                parameters = parametersToWrite.Where(p =>
                                                     p != null &&
                                                     !p.HasParent &&
                                                     (ignoreAuthorityLevel ||
                                                      !p.Info.isAdvancedParameter ||
                                                      (p.Info.advancedAccessMask & drive.State.CurrentAccessMask) == p.Info.advancedAccessMask) &&
                                                     dataLink.IsObjectSupported(p));

                // Count() walks the filter chain once, and the enumerator below walks it again.
                // total is 0 only when nothing qualifies, and then the loop returns before the
                // division.
                double total = parameters.Count();
                double current = 0;
                List<Parameter> request = new List<Parameter>(REQUEST_SIZE);
                using (IEnumerator<Parameter> enumerator = parameters.GetEnumerator())
                {
                    int count = 0;
                    bool moveOnEnumerator = true;

                    while (true)
                    {
                        context.CheckForCancelAndThrow();
                        // The same consecutive-index batching as reads, so a batch is at most
                        // REQUEST_SIZE parameters with no gaps.
                        count = FillRequest(request, enumerator, context, ref moveOnEnumerator);
                        current += count;

                        if (count == 0)
                        {
                            return;
                        }

                        try
                        {
                            if (!dataLink.IsMediumAvailable)
                            {
                                throw new ApplicationException(Localizable.StrNoCommunicationsWithDevice);
                            }

                            context.CheckForCancelAndThrow();
                            dataLink.WriteMultipleValues(request, context);

                            // Once the drive is flagged as needing a restart, later batches skip
                            // both checks.
                            if (!drive.State.NeedRestart && drive.Drive != null)
                            {
                                var stateComponent = drive.Drive.GetComponent<Component_State>();
                                if (stateComponent != null)
                                {
                                    stateComponent.UpdateNeedsRestart(context);
                                }
                            }

                            if (!drive.State.NeedRestart && _driveState != null)
                            {
                                // Only parameters written without error count: a batch where a
                                // successfully written parameter has RequiresReset set flags a
                                // restart.
                                _driveState.UpdateNeedRestart(request.Any(p => !p.HasError && p.RequiresReset));
                            }

                        }
                        catch (Exception exc)
                        {
                            Logger.LogMessage(LogMessageType.Warning, exc.Message, exc);
                            throw;
                        }

                        // Progress is the share of the filtered parameters written so far.
                        var ratio = current / total;
                        CancelableOperation.Progress.Percentage = ratio * 100;
                    }
                }
            }
            finally
            {
                // The progress display is hidden on every exit, including when outputProgress was
                // false.
                CancelableOperation.Progress.IsVisible = false;
            }
        }

        /// <summary>
        /// Runs the write on a cancelable worker thread. Like ReadParameters, the count sizes the
        /// context and the UI timeout.
        /// </summary>
        public void WriteParameters(IEnumerable<Parameter> parameters, bool ignoreAuthorityLevel = false, bool outputProgress = true)
        {
            var count = parameters != null ? parameters.Count() : this.Parameters.Count();
            CancelableOperation.ExecuteInThread(oc =>
            {
                WriteParameters(parameters, oc, ignoreAuthorityLevel, outputProgress);
            }, CreateCommunicationsContext(count), CalculateUiTimeout(count, !outputProgress));
        }

        /// <summary>
        /// Writes the modified parameters to the drive when saveToDrive is set: at once with writeNow, else once the
        /// application is idle. Without saveToDrive the edited values stay in the editor only.
        /// </summary>
        public void WriteParameters(IEnumerable<Parameter> parameters, bool writeNow, bool saveToDrive, bool ignoreAuthorityLevel = false)
        {
            if (!saveToDrive)
                return;
            // The deferred write is queued on the dispatcher of the calling thread at
            // ApplicationIdle, so it runs only after that dispatcher finishes higher-priority
            // work.
            if (writeNow)
                WriteParameters(parameters, ignoreAuthorityLevel);
            else
                System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() => WriteParameters(parameters, ignoreAuthorityLevel)), System.Windows.Threading.DispatcherPriority.ApplicationIdle);
        }

        public bool CanRestoreParameters
        {
            // False when the restore command could not be created in the constructor.
            get { return _cmdRestore != null; }
        }

        public void RestoreParameters(IEnumerable<Parameter> parameters)
        {
            if (_cmdRestore == null)
            {
                throw new NotSupportedException(Localizable.StrMissingFunction);
            }

            // Restore, state refresh, wait and re-read all run inside one cancelable operation,
            // with the same context passed down to each step.
            CancelableOperation.ExecuteInThread(oc =>
            {
                CancelableOperation.Progress.LogMessage(Localizable.StrRestoringParametersToDrive);

                // Issues the restore-all command and then refreshes the drive state, so
                // IsRestoringParameters reflects the restore that was just started.
                _cmdRestore.Execute("1", oc);

                var drive = base.Module.Drive;
                var stateComponent = drive.GetComponent<Component_State>();

                if (stateComponent != null)
                {
                    stateComponent.UpdateDriveState(true, oc);
                }

                // Polls the flag with no delay until the drive reports the restore is over. A lost
                // connection throws, and cancellation breaks out through CheckForCancelAndThrow.
                while (drive.State.IsRestoringParameters)
                {
                    if (!drive.State.IsConnected)
                    {
                        throw new ApplicationException(Localizable.StrNoCommunicationsWithDevice);
                    }

                    oc.CheckForCancelAndThrow();
                }

                if (stateComponent != null)
                {
                    stateComponent.UpdateNeedsRestart(oc);
                }
                // Re-reads every parameter in the same context, so the viewer shows the restored
                // values.
                ReadParameters(null, false, true, oc);
            }, new SimpleCommunicationsContext(), 500);
        }

        /// <summary>
        /// Only top-level parameters are marked; values of children reached through a parent are
        /// left as they are.
        /// </summary>
        public void MarkAllParameterValuesAsUknown()
        {
            foreach (var param in _parameters)
            {
                param.Value.State = ValueState.Unknown;
            }
        }

        //checks all the parameter states to determine if it contains a parameter value in defined state
        public bool HasParametersInState(ValueState state)
        {
            // Parameters with no value object never match.
            return _parameters.Any(item => item.Value != null && item.Value.State == state);
        }

        //checks all the parameter states to determine if it contains a parameter value with invlaid data
        public bool HasNotValidParametersValue()
        {
            // True when any parameter has a value object that reports itself invalid; parameters
            // without a value are skipped.
            return _parameters.Any(item => item.Value != null && !item.Value.IsValid);
        }

        public override IDataLink GetDataLink()
        {
            // Null when there is no module. The read path then marks every parameter Unknown and
            // sends nothing.
            return Module?.DataLink;
        }

        /// <summary>
        /// The event handlers are moved from the old parameters to the new ones.
        /// </summary>
        public void ChangeParameters(IEnumerable<Parameter> newParameters)
        {
            // Detaching from the old objects before clearing the list stops them from raising
            // events through this component. Groups are not rebuilt.
            DetachFromParametersEvents();
            _parameters.Clear();
            _parameters.AddRange(newParameters);
            AttachToParametersEvents();
        }

        public override void Dispose()
        {
            // The handler was attached to Module.State in the constructor, so it must come off
            // before the base class is disposed.
            if (Module != null)
            {
                Module.State.PropertyChanged -= DriveState_PropertyChanged;
            }

            DetachFromParametersEvents();
            base.Dispose();
        }

        /// <summary>
        /// Matches only when the given module is this component's module by reference. It then
        /// compares DisplayNO of each top-level parameter and of each child, and returns on the
        /// first match.
        /// </summary>
        public bool HasParameter(string pnName, Module module)
        {
            // Check if same module and connection (target and instance)
            if (Module == module)
            {
                // Go throug param and look for pn
                foreach (Parameter item in Parameters)
                {
                    if (item.DisplayNO == pnName)
                    {
                        return true;
                    }

                    if (item.Children != null)
                    {
                        foreach (var child in item.Children)
                        {
                            if (child.DisplayNO == pnName)
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Carries the parameter whose value state or validity changed. It is null when the raising
    /// object was not a Parameter.
    /// </summary>
    public class ParameterChangedEventArgs : EventArgs
    {
        public ParameterChangedEventArgs(Parameter parameter)
        {
            Parameter = parameter;
        }

        public Parameter Parameter { get; private set; }
    }
}
