/*
 * Keeps a per-program cache of variable entries and serves it to single-name lookup, whole-list
 * lookup, watch autocomplete and call-stack queries. The cache has two sources: a compiled program
 * is read from the controller through ProgramService, otherwise the program's locally parsed
 * DefinedVariables are used. Each change of IsCompiled issues a new compiled token, which starts
 * either a background local parse or a controller-deferred fetch. Waiters created by
 * BeginGetSuggestions are parked in a list and signalled whenever ReleaseAsyncHandlers runs: after
 * a cache replacement, a partial fetch, a connection-state change or the deferred handle firing.
 * CacheVariables replaces the cache as a full list with a fresh token, while UpdateCacheVariables
 * merges partial results by name; both hold _variablesCacheLock, and the deferred fetch state is
 * guarded separately by _cacheVariablesLock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Jalvador.CommunicationsLibrary.EDPROG;
using Jalvador.SharedLibrary.ControllerServices;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Jalvador.SharedLibrary.Interfaces;
using System.Windows;
using Jalvador.Themes;
using static Jalvador.CommunicationsLibrary.PROCESS;


namespace Jalvador.MotionPerfect
{
    class RunnableProgramRemoteState : ProgramRemoteState, IProgramVariablesList, IWatchVariableAutoComplete, ICallStackInfo
    {
        public RunnableProgramRemoteState(Controller controller, string name, IProjectItemDescriptor descriptor)
            : base(controller, name, descriptor)
        {
            // Subscribes to its own change notifications so that a change of IsCompiled can switch
            // the cache source; see OnPropertyChanged.
            PropertyChanged += new PropertyChangedEventHandler(OnPropertyChanged);
        }

        void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCompiled")
            {
                // A fresh token makes _lastOperationStartToken stale, so the next
                // DeferredCacheVariables call starts a new controller fetch instead of treating
                // the previous one as current.
                _compiledToken = Guid.NewGuid();
                if (!IsCompiled)
                {
                    // Without compiled code on the controller, names come from parsing the local
                    // program, done off the calling thread.
                    FillVariablesFromProgramAsync();
                }
                else
                {
                    // Passing null starts a controller fetch with no waiter to signal; only the
                    // cache and the VariablesListUpdated event see the result.
                    DeferredCacheVariables(null);
                }


            }
        }

        private void FillVariablesFromProgramAsync() 
        {
            Task.Run(() => 
            {
                try 
                {
                    List<VariableEntry> variables = GetVariablesFromProgram();
                    // IsCompiled is checked again after the parse because it may have changed
                    // while the task ran; a compiled program's cache is left to the controller
                    // fetch.
                    if (!IsCompiled)
                    {
                        string token;
                        CacheVariables(variables, out token);
                    }
                }
                catch (Exception x) 
                {
                    // Failures are only traced; the cache stays as it was.
                    Logger.LogMessage(LogMessageType.Trace, x.Message, x);
                }
            });
        }

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        #region IProgramVariablesList Members

        /// <summary>
        /// Looks up one variable by name, preferring the cache: with a full list a miss is final
        /// and returns empty, with a partial list only a hit returns early. Otherwise a compiled
        /// program asks the controller for that single name and merges the answer into the cache;
        /// on an error, or when not compiled, the local parse is searched instead, merged if
        /// compiled or made the full cache if not.
        /// </summary>
        IEnumerable<VariableEntry> IProgramVariablesList.GetVariable(string name,ICommunicationsContext context)
        {
            IEnumerable<VariableEntry> variables = null;
            if (HasValidCache)
            {
                VariableEntry cachedVar = null;
                lock (_variablesCacheLock)
                {
                    if (_cachedVariables != null)
                    {
                        cachedVar = _cachedVariables.FirstOrDefault(item => item.name == name);
                        if (_cachedVariablesIsFullList)
                        {
                            return cachedVar == null ? Enumerable.Empty<VariableEntry>() : new VariableEntry[] { cachedVar };
                        }
                    }
                }
                // A partial cache may lack a name the program defines, so a miss here falls
                // through to the controller.
                if (cachedVar != null)
                {
                    return new VariableEntry[] { cachedVar };
                }
            }
            if (Controller != null)
            {
                if (IsCompiled)
                {
                    string innerError = String.Empty;
                    // A caller's TimeoutCommunicationsContext is reused so its timeout and cancel
                    // apply; any other context is replaced by one using the connection's command
                    // timeout.
                    TimeoutCommunicationsContext oc = context as TimeoutCommunicationsContext ?? new TimeoutCommunicationsContext(Controller.ConnectionSettings.TimeoutCommand);
                    CancelableOperation.ExecuteInThread((c) => 
                    {
                        variables = ListProgramVariableSuggestions(Controller, ItemName, name, out innerError, c);
                    }, oc);
                    // ListProgramVariableSuggestions reports failure only through innerError and
                    // an empty list, so an empty error string is the success test; an empty result
                    // with no error is still merged and returned.
                    if (String.IsNullOrWhiteSpace(innerError))
                    {
                        UpdateCacheVariables(variables);
                        return variables;
                    }
                }

                // Reached when not compiled or when the controller query failed; the local parse
                // is the fallback source.
                List<VariableEntry> variableEntries = GetVariablesFromProgram();
                VariableEntry ventry =  variableEntries.Find(item => item.name == name);
                // A compiled program merges so that controller-supplied entries are kept, while an
                // uncompiled one treats the parse as the complete list.
                if (IsCompiled)
                {
                    UpdateCacheVariables(variableEntries);
                }
                else 
                {
                    string token;
                    CacheVariables(variableEntries, out token);
                }
                if (ventry != null)
                {
                    variables = new VariableEntry[] { ventry };
                    return variables;
                }
            }
            return Enumerable.Empty<VariableEntry>();
        }

      
        /// <summary>
        /// Returns the whole variable list, with the cache token when it is a full list. A compiled
        /// program lists through ProgramService: a full result replaces the cache and yields a new
        /// token, a partial one is merged by name and leaves token empty. A cancelled context still
        /// uses whatever items arrived; if the wait neither completes nor is cancelled, or
        /// Controller is null, the result is null.
        /// </summary>
        IEnumerable<VariableEntry> IProgramVariablesList.GetVariables(out string token, out string errorMessage, ICommunicationsContext context)
        {
            token = String.Empty;
            errorMessage = String.Empty;
            lock (_variablesCacheLock)
            {
                if (_cachedVariables != null && _cachedVariablesIsFullList)
                {
                    token = _cachedVariablesToken;
                    return _cachedVariables;
                }
            }
            if (Controller != null)
            {
                if (IsCompiled)
                {
                    ProgramService.ListResultAsync result = null;
                    using (ProgramService pService = Controller.ProgrammingServices.GetService<ProgramService>()) {
                        result = pService.ListVariables(ItemName,context);
                    }
                    if ( result.WaitForAllItems(context) || context.Cancel) {
                        if (result.IsFullList) {
                            return CacheVariables(result.Items, out token);
                        }else {
                            return UpdateCacheVariables(result.Items);
                        }
                    }
                }
                else 
                {
                    // Uncompiled programs get the local parse as a full list; an empty parse
                    // clears the cache and returns null with a null token.
                    return  CacheVariables(GetVariablesFromProgram(),out token);
                }        
            }
            return null;
        }

        /// <summary>
        /// Raised by CacheVariables only when the new list differs element by element from the old
        /// one, outside the cache lock and on whichever thread did the caching.
        /// </summary>
        public event EventHandler VariablesListUpdated;


        #endregion

        #region IWatchVariableAutoComplete Members
        /// <summary>
        /// Handle returned by BeginGetSuggestions. When the cache was already valid it starts
        /// signalled and reports CompletedSynchronously; otherwise it waits in _asyncHandlers until
        /// ReleaseAsyncHandlers calls RaiseEvent. It carries no data beyond AsyncState, the owning
        /// state object.
        /// </summary>
        class GetSuggestionsAsyncResult : IAsyncResult, IDisposable
        {
            bool _completedSync;
            public GetSuggestionsAsyncResult(RunnableProgramRemoteState rs, bool hasValidCache)
            {
                AsyncState = rs;
                _completedSync = hasValidCache;
                // Manual reset keeps the handle signalled after RaiseEvent, so every waiter and
                // later IsCompleted checks see completion.
                AsyncWaitHandle = new EventWaitHandle(hasValidCache,EventResetMode.ManualReset);
            }

            public void RaiseEvent()
            {
                (AsyncWaitHandle as EventWaitHandle).Set();
            }

            #region IAsyncResult Members

            public object AsyncState { get; private set; }

            public WaitHandle AsyncWaitHandle { get; private set; }

            public bool CompletedSynchronously
            {
                get
                {
                    return _completedSync;
                }
            }

            public bool IsCompleted
            {
                get
                {
                    // WaitOne(0) polls the handle without blocking.
                    return _completedSync ? _completedSync : AsyncWaitHandle.WaitOne(0);
                }
            }

            #endregion

            public void Dispose()
            {
                if (AsyncWaitHandle != null)
                {
                    AsyncWaitHandle.Dispose();
                    AsyncWaitHandle = null;
                }
            }
        }
        /// <summary>
        /// GUID string issued by CacheVariables on each full-list replacement, or null when the
        /// cache was cleared; GetSuggestions compares it to detect a new list.
        /// </summary>
        string _cachedVariablesToken = string.Empty;
        IEnumerable<VariableEntry> _cachedVariables;
        /// <summary>
        /// True only after CacheVariables stored a non-empty list; UpdateCacheVariables leaves it
        /// unchanged, so a cache built only by merges stays partial.
        /// </summary>
        bool _cachedVariablesIsFullList;
        /// <summary>
        /// Replaced on every IsCompiled change; DeferredCacheVariables starts a fetch only when it
        /// differs from _lastOperationStartToken.
        /// </summary>
        Guid _compiledToken = Guid.NewGuid();
        object _variablesCacheLock = new Object();
        /// <summary>
        /// Sorted names handed out by GetSuggestions, program variables plus system variables;
        /// rebuilt as a new list when the token changes.
        /// </summary>
        List<string> _variablesCacheAutoComplete;
        /// <summary>
        /// System variable names, gathered from the controller token table once and reused for
        /// every rebuild.
        /// </summary>
        List<string> _systemVariablesCacheAutoComplete;
        string _lastVariablesTokenAutoComplete = string.Empty;
        /// <summary>
        /// Waiters from BeginGetSuggestions not yet signalled; guarded by _asyncHandlersLock and
        /// emptied by ReleaseAsyncHandlers.
        /// </summary>
        List<GetSuggestionsAsyncResult> _asyncHandlers = new List<GetSuggestionsAsyncResult>();
        Object _asyncHandlersLock = new Object();


        /// <summary>
        /// With a valid cache the result is complete at once; otherwise it is queued and a deferred
        /// fetch is requested, which is skipped if one is pending or the compiled token is
        /// unchanged, and then the result waits for a later release.
        /// </summary>
        IAsyncResult IWatchVariableAutoComplete.BeginGetSuggestions()
        {
            bool hasValidCache = HasValidCache;
            GetSuggestionsAsyncResult asyncResult = new GetSuggestionsAsyncResult(this, hasValidCache);
            if (!hasValidCache)
            {
                DeferredCacheVariables(asyncResult);
            }

            return asyncResult;
        }

        /// <summary>
        /// True when the cache holds at least one non-null entry, whether full or partial; a null
        /// or empty cache counts as invalid.
        /// </summary>
        public bool HasValidCache {
            get {
                lock (_variablesCacheLock) {
                    VariableEntry cachedVar = _cachedVariables == null ? null : _cachedVariables.FirstOrDefault();
                    return cachedVar != null;
                }
            }
        }

        /// <summary>
        /// Returns sorted names for watch autocomplete. The list is fetched with a short context of
        /// 300; when that times out, a background fetch is started and the previous list, possibly
        /// null, is returned unchanged. token is set only when the list is rebuilt.
        /// </summary>
        IEnumerable<string> IWatchVariableAutoComplete.GetSuggestions(out string token)
        {
            token = string.Empty;
            string localToken = string.Empty;
            string errorMessage =string.Empty;
            TimeoutCommunicationsContext oc = new TimeoutCommunicationsContext(300);
            IEnumerable<VariableEntry> variables = (this as IProgramVariablesList).GetVariables(out localToken, out errorMessage, oc);
            if (oc.Cancel && oc.CancelReasons.IsTimeout())
            {
                (this as IWatchVariableAutoComplete).BeginGetSuggestions();
                return _variablesCacheAutoComplete;
            }
            // Precedence groups this as: no earlier token, or a non-empty new token that differs,
            // or no list yet. A partial result has an empty token, so while
            // _lastVariablesTokenAutoComplete is empty the list is rebuilt on every call, and once
            // a token is stored a partial result keeps the old list.
            if (String.IsNullOrEmpty(_lastVariablesTokenAutoComplete) || 
                (!String.IsNullOrEmpty(localToken) && 
                localToken != _lastVariablesTokenAutoComplete || _variablesCacheAutoComplete == null)) {
                    _lastVariablesTokenAutoComplete = token = localToken;
                    // Clearing also empties the list object returned by earlier calls, so callers
                    // holding it see it empty rather than stale.
                    if (_variablesCacheAutoComplete != null) {
                        _variablesCacheAutoComplete.Clear();
                        _variablesCacheAutoComplete = null;
                    }
                    _variablesCacheAutoComplete = new List<string>();
                    if (variables != null) {
                        foreach (VariableEntry entry in variables) {
                            _variablesCacheAutoComplete.Add(entry.name);
                        }
                    }
                    // System variables are requested once per instance; with no Controller they
                    // are skipped and the next rebuild tries again.
                    if (_systemVariablesCacheAutoComplete == null) {
                        if (Controller != null) {
                            _systemVariablesCacheAutoComplete = new List<string>();
                            IEnumerable<VariableEntry> systemVars = ListSystemVariablesSuggestions(Controller);
                            foreach (VariableEntry sv in systemVars) {
                                _systemVariablesCacheAutoComplete.Add(sv.name);
                                _variablesCacheAutoComplete.Add(sv.name);
                            }
                        }
                    } else {
                        _variablesCacheAutoComplete.AddRange(_systemVariablesCacheAutoComplete);
                    }
                    // Sorting after both sources are added interleaves them, e.g. program names
                    // [speed, a] and system names [VR, TABLE] give one sorted list of four.
                    _variablesCacheAutoComplete.Sort();
            }
            return _variablesCacheAutoComplete;
        }

        /// <summary>
        /// Snapshots and empties the waiter list under its lock, then signals outside it; each
        /// waiter is signalled once and then dropped.
        /// </summary>
        private void ReleaseAsyncHandlers()
        {
            List<GetSuggestionsAsyncResult> gsars = new List<GetSuggestionsAsyncResult>();
            lock (_asyncHandlersLock) {
                gsars.AddRange(_asyncHandlers);
                _asyncHandlers.Clear();
            }
            foreach (GetSuggestionsAsyncResult gsar in gsars) {
                gsar.RaiseEvent();
            }
        }


        /// <summary>
        /// Replaces the cache as a full list. Null or empty input clears it instead: cache and
        /// token become null and the full-list flag false. A new token is issued even when the
        /// content is equal; only VariablesListUpdated depends on a change. Waiters are released
        /// every time, so an empty result still unblocks them.
        /// </summary>
        private IEnumerable<VariableEntry> CacheVariables(IEnumerable<VariableEntry> variables, out string token)
        {
            IEnumerable<VariableEntry> retVal = null;
            bool changedVariabled ;
            lock (_variablesCacheLock)
            {
                IEnumerable<VariableEntry> oldVariables = _cachedVariables;
                _cachedVariables = variables != null && variables.Any() ? variables : null;
                _cachedVariablesIsFullList = _cachedVariables != null;
                // Example: old [a, b] and new [a, b] with equal elements raise no event; new [a]
                // or [b, a] counts as a change, since SequenceEqual compares in order.
                changedVariabled = !(_cachedVariables ?? Enumerable.Empty<VariableEntry>()).SequenceEqual(oldVariables ?? Enumerable.Empty<VariableEntry>());
                _cachedVariablesToken = _cachedVariables == null ? null : Guid.NewGuid().ToString();
                token = _cachedVariablesToken;
                retVal = _cachedVariables;
            }
            ReleaseAsyncHandlers();
            if (changedVariabled) {
                if (VariablesListUpdated != null) {
                    VariablesListUpdated(this, new EventArgs());
                }
            }
            return retVal;
        }

        /// <summary>
        /// Merges entries by name without touching the token or full-list flag: each incoming name
        /// removes the cached entry of that name, then all incoming entries are appended, e.g.
        /// cached [x, y] merged with a new y gives [x, new y]. variables must not be null. Returns
        /// a copy, and releases no waiters.
        /// </summary>
        private IEnumerable<VariableEntry> UpdateCacheVariables(IEnumerable<VariableEntry> variables)
        {
            lock (_variablesCacheLock) {
                if (_cachedVariables?.Any() == true) {
                    List<VariableEntry> cachedVariables = _cachedVariables?.ToList() ?? new List<VariableEntry>();
                    foreach (VariableEntry newVariableEntry in variables) {
                        int index = cachedVariables.FindIndex(item => item.name == newVariableEntry.name);
                        if (index >= 0) {
                            cachedVariables.RemoveAt(index);
                        }
                    }
                    cachedVariables.AddRange(variables);
                    _cachedVariables = cachedVariables;
                } else {
                    _cachedVariables = variables.ToList();
                }
                return _cachedVariables.ToList();
            }
        }

        /// <summary>
        /// Guards the deferred fetch state below, separately from the cache lock.
        /// </summary>
        object _cacheVariablesLock = new object();
        /// <summary>
        /// Handle returned by Controller.DeferredCacheVariables for the pending fetch.
        /// </summary>
        WaitHandle _cacheVariableWaitHandler;
        /// <summary>
        /// Context of the handler while it runs; null before it starts and after it ends, which
        /// DeferredCacheVariables uses to tell a pending fetch from a running one.
        /// </summary>
        ICommunicationsContext _cacheVariableContext;

        RegisteredWaitHandle _registeredWaitHandle;
        /// <summary>
        /// Compiled token the current fetch was started for; Guid.Empty forces the next call to
        /// start another.
        /// </summary>
        Guid _lastOperationStartToken = Guid.Empty;
        /// <summary>
        /// Starts a controller-deferred fetch of the compiled program's variables and queues
        /// asyncResult to be signalled when waiters are released. With a null Controller it does
        /// nothing, not even queue asyncResult.
        /// </summary>
        private void DeferredCacheVariables(GetSuggestionsAsyncResult asyncResult)
        {
            if (Controller != null)
            {
                if (asyncResult != null)
                {
                    lock (_asyncHandlersLock)
                    {
                        _asyncHandlers.Add(asyncResult);
                    }
                }
                lock (_cacheVariablesLock)
                {
                    if (_cacheVariableWaitHandler != null && _cacheVariableContext == null && !_cacheVariableWaitHandler.WaitOne(0)) //Only skip if the wait handler is still active and there is no context.
                    {
                        //Operation in progress.
                        return;
                    }
                    // A fetch already started for this compiled token is not repeated; a running
                    // handler for an older token is cancelled through its context before a new one
                    // is requested.
                    if (_lastOperationStartToken != _compiledToken) {
                        if (_cacheVariableContext != null) {
                            _cacheVariableContext.Cancel = true;
                            _cacheVariableContext = null;
                        }
                        try {
                            Guid compiledToken = _compiledToken;
                            _cacheVariableWaitHandler = Controller.DeferredCacheVariables(DeferredCacheVariablesHandler);
                            if (_cacheVariableWaitHandler != null) {
                                // Single-shot pool wait with no timeout (-1) that releases the
                                // waiters when the handle signals.
                                _registeredWaitHandle = ThreadPool.RegisterWaitForSingleObject(_cacheVariableWaitHandler, CacheVariablesWaitOrTimerCallback, this, -1, true);
                                // The token is recorded only when a handle was returned, so a null
                                // handle leaves the next call free to retry.
                                _lastOperationStartToken = compiledToken;
                            }
                        } catch {
                            // State is reset so a later call can start afresh, then the exception
                            // goes on to the caller.
                            _lastOperationStartToken = Guid.Empty;
                            _cacheVariableContext = null;
                            _cacheVariableWaitHandler = null;
                            throw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// timedOut is never true here because the wait was registered without a timeout.
        /// </summary>
        private void CacheVariablesWaitOrTimerCallback(object state, bool timedOut)
        {
            lock (_cacheVariablesLock)
            {
                ReleaseAsyncHandlers();
            }
        }

        /// <summary>
        /// Runs the deferred fetch when the controller calls back with its context. A private
        /// context mirrors the controller's cancel flag and is published in _cacheVariableContext
        /// so a newer DeferredCacheVariables call can cancel it. A full result replaces the cache;
        /// a partial result or a connection-state change only releases waiters, and the cancel
        /// checks return without releasing them.
        /// </summary>
        private void DeferredCacheVariablesHandler(ICommunicationsContext context, IController controller)
        {
            ICommunicationsContext oc = null;
            try
            {
                lock (_cacheVariablesLock)
                {
                    //Lock here so that the parent context will keep this method from returning before we start our work, so it can go out of scope but we still get the events.
                    if (_cacheVariableWaitHandler != null && _registeredWaitHandle != null)
                    {
                        // Stops the pool wait registered in DeferredCacheVariables now that this
                        // handler has started.
                        _registeredWaitHandle.Unregister(_cacheVariableWaitHandler);
                    }
                    _cacheVariableContext = oc = new SimpleCommunicationsContext();
                    // Later cancellation of the controller's context reaches oc through
                    // CommunicationsContextChangeCancelHandler; the current flag is copied on the
                    // next line because the event reports only changes.
                    context.Cancelled += CommunicationsContextChangeCancelHandler;
                    oc.Cancel = context.Cancel;
                }
                if (oc.Cancel)
                {
                    return;
                }
                // During a connection state change no list is requested; waiters are released with
                // the cache unchanged.
                if (controller.IsInConnectionStateChangeSequence)
                {
                    ReleaseAsyncHandlers();
                    return;
                }
                if (oc.Cancel)
                {
                    return;
                }
                string token = string.Empty;
                string errorMessage = string.Empty;
                ProgramService.ListResultAsync result = null;
                using (ProgramService pService = Controller.ProgrammingServices.GetService<ProgramService>())
                {
                    result = pService.ListVariables(ItemName,oc);
                }
                if (oc.Cancel)
                {
                    return;
                }
                // Waits with the controller's context, while the list itself was requested with
                // oc.
                result.WaitForAllItems(context);
                if (result.IsFullList)
                {
                    IEnumerable<VariableEntry> variables = result.Items;
                    // An empty controller list for an uncompiled program falls back to the local
                    // parse.
                    if (!variables.Any() && !IsCompiled)
                    {
                        variables = GetVariablesFromProgram();
                    }
                    CacheVariables(variables, out token);
                    //Reset so that we process again with current information about variables.
                    if (!variables.Any()) {
                        _lastOperationStartToken = Guid.Empty;
                    }
                }
                else
                {
                    // A partial list is not cached; clearing the start token lets the next request
                    // fetch again.
                    _lastOperationStartToken = Guid.Empty;
                    ReleaseAsyncHandlers();
                }
            }
            finally
            {
                // Unsubscribing and clearing the context in finally covers every early return and
                // exception, so a later DeferredCacheVariables call sees no running handler.
                context.Cancelled -= CommunicationsContextChangeCancelHandler;
                lock (_cacheVariablesLock)
                {
                    _cacheVariableContext = null;
                }
            }
        }

        /// <summary>
        /// Builds entries from the locally parsed program with this item's name, only when the
        /// descriptor is a project item type; otherwise, or when no such program exists, the list
        /// is empty. Variables are parsed on demand if none are defined yet; entries whose type
        /// name ParseSymbolType rejects are skipped, and scoped names become Scope.Name, e.g. scope
        /// sub1 and name x give sub1.x.
        /// </summary>
        private List<VariableEntry> GetVariablesFromProgram()
        {
            List<VariableEntry> variableEntries = new List<VariableEntry>();
            if (Descriptor.IsProjectItemType())
            {
                Program_BASIC program = Controller.FindItemByName<Program_BASIC>(ItemName);
                if (program != null)
                {
                    if (!program.DefinedVariables.Any())
                    {
                        program.DefinedVariables.Parse(null, true);
                    }
                    for (int i = 0; i < program.DefinedVariables.Count; ++i)
                    {
                        ProgramVariable programVariable = program.DefinedVariables[i];
                        VariableType varType = VariableType.Invalid;
                        if (EDPROG.ParseSymbolType(GetTypeName(programVariable.Type), ref varType))
                        {
                            string name = programVariable.Name;
                            if (!string.IsNullOrWhiteSpace(programVariable.Scope))
                            {
                                name = string.Format("{0}.{1}", programVariable.Scope, programVariable.Name);
                            }
                            variableEntries.Add(new EDPROG.VariableEntry(name, varType, -1, null));
                        }
                    }
                }
            }
            return variableEntries;
        }

        /// <summary>
        /// Strips a bracketed suffix from a type name: FLOAT(10) gives FLOAT. A '(' at index 0 is
        /// kept, since i must be above zero, and null or blank input gives an empty string.
        /// </summary>
        private static string GetTypeName(string type)
        {
            if (string.IsNullOrWhiteSpace(type))
            {
                return string.Empty;
            }
            int i = type.IndexOf('(');
            if (i > 0)
            {
                return (type.Substring(0, i));
            }
            else
            {
                return (type);
            }
        }
        /// <summary>
        /// Reads the field once into a local because the handler's finally may set it to null
        /// concurrently; a cancel arriving after that has no context to reach.
        /// </summary>
        private void CommunicationsContextChangeCancelHandler(ICommunicationsContext sourceCC, bool cancel)
        {
            ICommunicationsContext cc = _cacheVariableContext;
            if (cc != null)
            {
                cc.Cancel = cancel;
            }
        }


        /// <summary>
        /// Asks the controller for one variable of one program. A failed call, whether cancelled,
        /// timed out or rejected by the controller, becomes an exception that is caught here,
        /// leaving errorMessage set and an empty list; an empty programName returns an empty list
        /// with no error.
        /// </summary>
        static private IEnumerable<VariableEntry> ListProgramVariableSuggestions(IController controller, string programName, string varName, out string errorMessage, ICommunicationsContext oc)
        {
            errorMessage = string.Empty;
            List<VariableEntry> entries = new List<VariableEntry>();
            if (!String.IsNullOrEmpty(programName))
            {
                try
                {
                    IEnumerable<VariableEntry> variables = null;
                    using (ProgramService pService = controller.ProgrammingServices.GetService<ProgramService>())
                    {
                        if (!pService.ListVariable(varName, programName, out variables, oc))
                        {
                            if (oc.Cancel)
                            {
                                if (oc.CancelReasons.IsTimeout())
                                {
                                    throw new System.TimeoutException(StringTable.StrOperationTimedOutPleaseTryAgain);
                                }
                                else
                                {
                                    throw new System.OperationCanceledException();
                                }
                            }
                            else
                            {
                                throw new System.ApplicationException(oc.Error.ErrorString);
                            }
                        }
                    }
                    if (variables != null)
                    {
                        entries.AddRange(variables);
                    }
                }
                catch (Exception ex)
                {
                    errorMessage = ex.Message;
                    entries = new List<VariableEntry>();
                }
            }
            return entries;
        }

        /// <summary>
        /// Entries placed at the head of the system suggestions, ahead of the token table entries.
        /// </summary>
        private static readonly EDPROG.VariableEntry[] _vrAndTableEntries =
            {
                new EDPROG.VariableEntry("VR", EDPROG.VariableType.Numeric, 4)
                ,new EDPROG.VariableEntry("TABLE", EDPROG.VariableType.Numeric, 4)
            };
        /// <summary>
        /// Lists system variable names from the controller's token table. A variable with no
        /// modifier bits is listed once; otherwise it is listed once per modifier whose bits all
        /// lie inside its set, so a name can repeat and one matching no modifier is left out. E.g.
        /// set 0b0110 with modifiers 0b0010, 0b0100 and 0b1000 adds it twice.
        /// </summary>
        public static IEnumerable<VariableEntry> ListSystemVariablesSuggestions(IController controller)
        {
            List<VariableEntry> entries = new List<VariableEntry>();
            entries.AddRange(_vrAndTableEntries);

            ITokenTable sysVarTokenTable = controller.TokenTable;

            IEnumerable<TOKENTABLE.TokenModifier_t> modifierTokens = sysVarTokenTable.Tokens.OfType<TOKENTABLE.TokenModifier_t>();

            foreach (TOKENTABLE.TokenSystemVariable_t token in sysVarTokenTable.Tokens.OfType<TOKENTABLE.TokenSystemVariable_t>())
            {
                if (token._modifierSet == 0)
                {
                    entries.Add(new EDPROG.VariableEntry(token._name, EDPROG.VariableType.Numeric, 4));
                    continue;
                }
                foreach (TOKENTABLE.TokenModifier_t modifier in modifierTokens)
                {
                    if ((token._modifierSet & modifier._modifierSet) == modifier._modifierSet)
                    {
                        entries.Add(new EDPROG.VariableEntry(token._name, EDPROG.VariableType.Numeric, 4));
                    }
                }
            }
            return entries;
        }

        #endregion
        #region ICallStackInfo implementation
        /// <summary>
        /// Only stepping or suspended processes report a call stack.
        /// </summary>
        public bool HasCallStackInfo(ProcessEntry processEntry)
        {
            return processEntry.processStatus == ProcessEntry.ProcessStatus.STEPPING || processEntry.processStatus == ProcessEntry.ProcessStatus.SUSPENDED;
        }

        public IEnumerable<ILocationPresentation> CallStack(ProcessEntry processEntry)
        {
            // A single frame built from the process's module, number and current line; no deeper
            // frames are walked.
            return new List<ILocationPresentation>() { new ProgramExecutionLocation(processEntry.moduleName, processEntry.processNumber, processEntry.programLineNumber, null,null) };
        }
        #endregion ICallStackInfo - implementation
    }
}
