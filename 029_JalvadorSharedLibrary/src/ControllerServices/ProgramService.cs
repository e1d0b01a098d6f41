/*
 * Keeps per-program caches of variable lists and per-library caches of function lists read from a
 * controller, and answers IDE queries from them. Variable lists are fetched on a background task
 * in chunks of 20 into a CacheEdprogItem, whose ActiveContext marks the one fetch allowed to write
 * to it; callers get a ListResultAsync that reads whatever has arrived and can wait for the rest.
 * Function lists are fetched either in ranged chunks or with one long command, and the constructor
 * starts a thread-pool pass that preloads the lists for compiled encrypted programs. Controller
 * events for rename, removal and a compile of size zero move or invalidate the matching entries,
 * and Dispose with the owning token unhooks those events and cancels the fetches it tracks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.EDPROG;
using static Jalvador.CommunicationsLibrary.FUNCTION_LIST;

namespace Jalvador.SharedLibrary.ControllerServices
{
    public class ProgramService : ControllerServiceBase
    {
        /// <summary>
        /// Feature names passed to Controller.SupportsFeature to choose how variables and functions
        /// are requested; the single-variable one lets ListVariable ask for one variable without
        /// filling the whole cache.
        /// </summary>
        private const string EDPROG_SINGLE_VARIABLE = "EDPROG_Single_variable";
        private const string EDPROG_VARIABLE_RANGE = "EDPROG_Variable_Range";
        private const string EDPROG_U_FUCTION_SUPPORT = "EDPROG_U";
        private const string EDPROG_U_FIXED_FUCTION_SUPPORT = "EDPROG_U_FIXED";
        /// <summary>
        /// Chunk size for ranged variable requests. These ranges are 1-based, so on the line-count
        /// path 45 variables are read as 1-20, 21-40 and 41-45.
        /// </summary>
        private const int EDPROG_ITEMS_PER_COMMAND = 20;

        private const string FUNCTION_LIST_RANGE = "FUNCTION_LIST_Range";
        /// <summary>
        /// Chunk size for ranged function-list requests; these ranges start at 0, so the first
        /// request asks for 0-19.
        /// </summary>
        private const int FUNCTION_LIST_ITEMS_PER_COMMAND = 20;

        /// <summary>
        /// Context of the running single-command function-list load, or null when none runs;
        /// FillAllFunctions uses it to detect a parallel load and Dispose cancels it.
        /// </summary>
        private ICommunicationsContext _longRunningContext;
        /// <summary>
        /// Context of the background preload started by the constructor; the preload loop checks it
        /// on each step and stops once it is cancelled or set to null.
        /// </summary>
        private ICommunicationsContext _cacheContext;

        public ProgramService(IController controller, Guid token) : base(controller, token)
        {
            // These handlers are removed again only in Dispose(Guid) with the matching token.
            Controller.CompileStateChanged += Controller_CompileStateChanged;
            Controller.OnItemRemoved += Controller_OnItemRemoved;
            Controller.OnItemRenamed += Controller_OnItemRenamed;

            // The preload queues its work on the thread pool, so the constructor returns without
            // waiting for any function list.
            FillCacheWithFunctionsFromEncryptedItems();
        }

        private void Controller_OnItemRenamed(string oldName, string newName)
        {
            // Both caches are keyed by item name, and the preload looks up a program's functions
            // under that same name, so a rename moves the entry in each; with no entry under
            // oldName nothing changes.
            EdprogCachedItemRename(oldName, newName);
            _functions.CachedItemRename(oldName, newName);
        }

        private void Controller_OnItemRemoved(object sender, IProjectItemRemoteState p)
        {
            // The variable entry is invalidated but kept, so a later ListVariables refetches; the
            // function entry is removed, which also takes the function cache out of the Valid
            // state even when no library of that name was cached.
            ClearEdprogCacheFor(p.ItemName);
            ClearFunctionListCacheFor(new string[] { p.ItemName });
        }

        private void Controller_CompileStateChanged(object sender, COMPILEStateEventArgs e)
        {
            // Only a report with compiled size zero clears the cached variables; other compile
            // changes leave the cache as it is.
            if (e.CompiledSize == 0)
            {
                ClearEdprogCacheFor(e.ProgramName);
            }
        }

        private void ClearEdprogCacheFor(string programName)
        {
            lock (_programsVariables)
            {
                // Invalidate also cancels a fetch in progress for this program; the entry stays in
                // NotValid state, so ListVariables starts a fresh fetch next time.
                if (_programsVariables.TryGetValue(programName, out CacheEdprogItem cacheItem))
                {
                    cacheItem.Invalidate();
                }
            }
        }

        // **************************** IDE FUNCTIONS - Program ****************************

        internal class CacheEdprogItem : IDisposable
        {
            /// <summary>
            /// Guarded by locking the list itself; every read goes through Variables, which returns
            /// a copied array.
            /// </summary>
            private readonly List<VariableEntry> _variables = new List<VariableEntry>();

            internal CacheEdprogItem()
            {

            }

            /// <summary>
            /// Context of the single fetch allowed to write into this cache. Batches carrying any
            /// other context are dropped, so a fetch that was invalidated or superseded cannot
            /// refill the list. Null when no fetch is running.
            /// </summary>
            internal ICommunicationsContext ActiveContext { get; set; }

            /// <summary>
            /// Moves from NotValid to Fetching on a partial batch, to Valid when a batch is marked
            /// completed, and back to NotValid on Invalidate.
            /// </summary>
            internal CacheState State { get; private set; } = CacheState.NotValid;


            // this is safe to enumerate. However if it is updated the client will not know
            internal IEnumerable<VariableEntry> Variables
            {
                get
                {
                    lock(_variables)
                    {
                        // Copy taken under the lock, so callers can enumerate while a fetch keeps
                        // appending.
                        return _variables.ToArray();
                    }
                }
            }

            /// <summary>
            /// Task running the fetch, set by ListVariables and cleared when a batch completes the
            /// list; ListResultAsync.WaitForAllItems polls it.
            /// </summary>
            internal Task ActiveTask { get; set; }
            /// <summary>
            /// Matches VariablesFetched so it can be passed straight in as the fetch callback. An
            /// error from a stale context is ignored; from the active one it throws away everything
            /// collected so far.
            /// </summary>
            internal void UpdateVariables(IEnumerable<VariableEntry> vars, ICommunicationsContext context, bool completed, bool hasError)
            {
                if (!hasError)
                {
                    AddVariables(vars, context, completed);
                }
                else if (context == ActiveContext)
                {
                    Invalidate();
                }
            }

            internal void AddVariables(IEnumerable<VariableEntry> vars, ICommunicationsContext context, bool fetchCompleted)
            {
                // don't change OUR cache if the reciever is a different context
                if (context != ActiveContext)
                {
                    return;
                }

                lock (_variables)
                {
                    // The first batch after invalidation replaces leftover entries; later batches
                    // in Fetching state are appended. A null batch still updates the state.
                    if (State == CacheState.NotValid)
                    {
                        _variables.Clear();
                    }
                    if (vars != null)
                    {
                        _variables.AddRange(vars);
                    }

                    // Completion releases the context and task, so ListVariables sees the cache as
                    // settled; a partial batch keeps them so further batches are still accepted.
                    if (fetchCompleted)
                    {
                        State = CacheState.Valid;
                        ActiveContext = null;
                        ActiveTask = null;
                    }
                    else
                    {
                        State = CacheState.Fetching;

                    }
                }
            }

            internal void Invalidate()
            {
                lock (_variables)
                {
                    // ActiveContext is cleared before cancelling, so any batch still arriving from
                    // that fetch fails the context check in AddVariables and is discarded.
                    var ctx = ActiveContext;
                    ActiveContext = null;
                    // if there is an active operation, cancel it.
                    if (ctx != null)
                    {
                        ctx.Cancel = true;
                    }

                    _variables.Clear();
                    State = CacheState.NotValid;
                }

            }

            /// <summary>
            /// Called for each cached program from ProgramService.Dispose(Guid), so fetches still
            /// running are told to stop.
            /// </summary>
            public void Dispose()
            {
                Invalidate();
            }
        }

        /// <summary>
        /// Live view over one program's cache rather than a snapshot: Items and IsFullList reflect
        /// the cache each time they are read, so results can grow while a fetch runs.
        /// </summary>
        public class ListResultAsync : ListResultBase<VariableEntry>, IDisposable
        {
            private CacheEdprogItem _cacheEdprog;

            internal ListResultAsync(CacheEdprogItem cacheEdprog)
            {
                _cacheEdprog = cacheEdprog;
            }

            public override bool IsFullList => _cacheEdprog.State == CacheState.Valid;

            public override IEnumerable<VariableEntry> Items
            {
                get
                {
                    return _cacheEdprog.Variables;
                }
            }

            /// <summary>
            /// Polls the fetch task in 5 ms waits until it has finished, no task is set, or the
            /// caller's context is cancelled; returns whether the list ended complete. A failed
            /// fetch leaves the cache NotValid, so the result is then false.
            /// </summary>
            public bool WaitForAllItems(ICommunicationsContext context)
            {
                // this needs to wait for the fetch to complete or an error occur or be cancelled
                while (!context.Cancel)
                {
                    var task = _cacheEdprog?.ActiveTask;
                    if (task == null || task.IsCompleted)
                    {
                        break;
                    }
                    task.Wait(5);
                }

                return IsFullList;
            }

            public void Dispose()
            {
                // Only drops the reference; the shared cache item and its fetch stay alive for
                // other callers.
                _cacheEdprog = null;
            }


        }

        /// <summary>
        /// One entry per program name, created on the first ListVariables. Lock this dictionary
        /// before reading or replacing entries; item methods take their own lock inside it.
        /// </summary>
        private readonly Dictionary<string, CacheEdprogItem> _programsVariables = new Dictionary<string, CacheEdprogItem>();

        /// <summary>
        /// Callback for fetched batches: operationCompleted marks the last batch and hasError
        /// reports a failed request.
        /// </summary>
        private delegate void VariablesFetched(IEnumerable<VariableEntry> vars, ICommunicationsContext context, bool operationCompleted, bool hasError );
        internal enum CacheState
        {
            NotValid,
            Fetching,
            Valid
        }

        /// <summary>
        /// Returns at once with either a cache already filling or valid, or a new background fetch
        /// under its own SimpleCommunicationsContext, so cancelling the caller's context never
        /// stops a fetch other callers share. A cancelled caller context only prevents starting
        /// one.
        /// </summary>
        public ListResultAsync ListVariables(string programName, ICommunicationsContext context)
        {
            CacheEdprogItem cacheItem;
            lock (_programsVariables)
            {
                if (_programsVariables.TryGetValue(programName, out CacheEdprogItem item))
                {
                    cacheItem = item;
                }
                else
                {
                    cacheItem = _programsVariables[programName] = new CacheEdprogItem();
                }

                // A fetch starts only when none is active and nothing is cached; a cache in
                // Fetching or Valid state is just wrapped.
                if (cacheItem.ActiveContext == null && cacheItem.State == CacheState.NotValid && ! context.Cancel)
                {
                    cacheItem.ActiveContext = new SimpleCommunicationsContext();
                    cacheItem.ActiveTask = Task.Run(() => FetchListVariables(programName, cacheItem.ActiveContext, cacheItem.UpdateVariables)
                                                    );
                }

                //  now create the async object
                return new ListResultAsync(cacheItem);
            }
        }

        /// <summary>
        /// Applies a batch under the dictionary lock, and only if the program still has an entry
        /// whose active context is the one given; called for the controller-state failure before
        /// any request is sent.
        /// </summary>
        private void UpdateCacheItems(string programName, IEnumerable<VariableEntry> vars, ICommunicationsContext context, bool completed, bool hasError)
        {
            lock (_programsVariables)
            {
                if (_programsVariables.TryGetValue(programName, out CacheEdprogItem cacheItem) && cacheItem.ActiveContext == context)
                {
                    if (!hasError)
                    {
                        cacheItem.AddVariables(vars, context, completed);
                    }
                    else
                    {

                        cacheItem.Invalidate();
                    }
                }
            }
        }
        /// <summary>
        /// Runs on the task started by ListVariables. Batches reach the cache through
        /// variablesFetchedHandler; the U path is used when the controller supports it, otherwise
        /// the V path.
        /// </summary>
        private void FetchListVariables(string programName, ICommunicationsContext context, VariablesFetched variablesFetchedHandler)
        {
            if (!ValidateControllerState(context))
            {
                // Reported as a completed error, so the cache is invalidated and the next
                // ListVariables retries.
                UpdateCacheItems(programName, null, context, true, true);
                return;
            }

            if (Controller.SupportsFeature(EDPROG_U_FUCTION_SUPPORT))
            {
                FetchListVariablesU(programName, context, variablesFetchedHandler);
            }
            else
            {
                FetchListVariablesV(programName, context, variablesFetchedHandler);
            }

            // mark our cache buckets to say we are done
            lock (_programsVariables)
            {
                // Releases the context even when no batch was marked completed, as after a cancel;
                // a context already released by completion, or replaced after invalidation, is
                // left alone.
                if (_programsVariables.TryGetValue(programName, out CacheEdprogItem cacheItem) && cacheItem.ActiveContext == context)
                {
                    cacheItem.ActiveContext = null;
                }
            }
        }

        /// <summary>
        /// Also used by FetchListVariablesU with its own callback to collect variables from the
        /// older command.
        /// </summary>
        private void FetchListVariablesV(string programName, ICommunicationsContext context, VariablesFetched variablesFetchedHandler)
        {
            if (Controller.SupportsFeature(EDPROG_VARIABLE_RANGE))
            {
                // detect the size of the task to list
                if (!EDPROG.ExecuteGetProgramLineCount(Controller.CommandQueue, programName, out int numberOfItems, context))
                {
                    // Error
                    variablesFetchedHandler(Enumerable.Empty<VariableEntry>(), context, false, true);
                    return;
                }
                var from = 1;
                // For 45 lines, to starts at 20, giving requests 1-20, 21-40 and 41-45; the last
                // is flagged completed because to reaches 45.
                var to = Math.Min(from + (EDPROG_ITEMS_PER_COMMAND - 1), numberOfItems);

                IEnumerable<VariableEntry> variableEntries = null;
                while (to <= numberOfItems && !context.Cancel)
                {
                    var result = EDPROG.ExecuteListVariables(Controller.CommandQueue, programName, from, to, out variableEntries, context);
                    // Changes here must also be done ExecuteListVariables U. Until we integrat this file,
                    // it is easier not send this code to another function.
                    // Note that even when result is false, variableEntries might not be null.
                    variablesFetchedHandler(variableEntries, context, (!result) || to >= numberOfItems, (!result));

                    // Advances by a whole chunk. The loop ends after the last chunk because from
                    // passes numberOfItems, or as soon as a request fails, in which case the
                    // callback already reported the error.
                    from += EDPROG_ITEMS_PER_COMMAND;
                    
                    if (context.Cancel || !result || from > numberOfItems)
                    {
                        break;
                    }
                    to = Math.Min(from + (EDPROG_ITEMS_PER_COMMAND - 1), numberOfItems);
                    Thread.Sleep(20);
                }
            }
            else
            {
                // Without range support the whole list comes from one command, so its single batch
                // is marked completed.
                var result = EDPROG.ExecuteListVariables(Controller.CommandQueue, programName, out IEnumerable<VariableEntry> variableEntries, context);

                // Changes here must also be done ExecuteListVariables U. Until we integrat this file,
                // it is easier not send this code to another function.
                // Note that even when result is false, variableEntries might not be null.
                variablesFetchedHandler(variableEntries, context, true, (!result));
            }
        }

        /// <summary>
        /// Reads variables with the V2 command in chunks of 20, stopping at the first chunk that is
        /// not full. Unless the fixed variant is supported, the older command runs in parallel and
        /// its variables whose names V2 did not return are sent as a final completed batch.
        /// </summary>
        private void FetchListVariablesU(string programName, ICommunicationsContext context, VariablesFetched variablesFetchedHandler)
        {
            var listVariablesV = new List<VariableEntry>();
            var listVariablesU = new List<VariableEntry>();
            Task listVariablesVTask = null;
            var isVariableRange_UFixedSupported = Controller.SupportsFeature(EDPROG_U_FIXED_FUCTION_SUPPORT);
            if (!isVariableRange_UFixedSupported)
            {
                // Uses the same context as the main loop, so cancelling the fetch stops both; an
                // error from the older command empties its list, so it contributes nothing to the
                // merge.
                listVariablesVTask = Task.Run(() => FetchListVariablesV(programName, context, (vars, varFetchedContext, operationCompleted, hasError) => {
                    if(hasError)
                    {
                        listVariablesV.Clear();
                    }
                    else if (vars != null)
                    {
                        listVariablesV.AddRange(vars);
                    }
                }));
            }


            var isNextRangeNedeed = true;
            var from = 1;

            while (isNextRangeNedeed && !context.Cancel)
            {
                // A full chunk means more may follow: for 45 variables, 1-20 and 21-40 return 20
                // each, and 41-60 returns 5 and ends the loop.
                var result = EDPROG.ExecuteListVariablesV2(Controller.CommandQueue, programName, from, from + EDPROG_ITEMS_PER_COMMAND - 1, out var variableEntries, out var numberOfItemsAvailableOnController, context);
                if (result)
                {
                    listVariablesU.AddRange(variableEntries);

                    // Completion is flagged in this loop only with the fixed variant; otherwise
                    // the cache stays in Fetching until the merged batch below.
                    isNextRangeNedeed = numberOfItemsAvailableOnController == EDPROG_ITEMS_PER_COMMAND;
                    // Changes here must also be done ExecuteListVariables U. Until we integrat this file,
                    // it is easier not send this code to another function.
                    // Note that even when result is false, variableEntries might not be null.
                    variablesFetchedHandler(variableEntries, context, (isVariableRange_UFixedSupported && !isNextRangeNedeed), false);

                    if (!isVariableRange_UFixedSupported)
                    {
                        listVariablesU.AddRange(variableEntries);
                    }

                    if (isNextRangeNedeed)
                    {
                        Thread.Sleep(20);
                    }
                    from += EDPROG_ITEMS_PER_COMMAND;
                }
                else
                {
                    // A failed request reports a completed error, which invalidates the cache; the
                    // merge below still runs, but its batch carries the released context and is
                    // dropped.
                    variablesFetchedHandler(null, context, true, true);
                    break;
                }
            }

            if (!isVariableRange_UFixedSupported)
            {
                // The merge needs the older command's full result, so this blocks until that task
                // finishes.
                listVariablesVTask?.Wait();

                var listVariablesVNotFoundU = new List<VariableEntry>();
                foreach (var itemV in listVariablesV)
                {
                    // Matches by name only, with a linear search per entry, so an entry from the
                    // older command is added only if V2 returned no variable of that name.
                    if (listVariablesU.Find(itemU => itemU.name == itemV.name) == null)
                    {
                        listVariablesVNotFoundU.Add(itemV);
                    }
                }

                variablesFetchedHandler(listVariablesVNotFoundU, context, true, false);
            }
        }

        /// <summary>
        /// Finds one variable by name. A valid cache is searched first; otherwise a controller with
        /// single-variable support is asked directly, and any other controller has its full list
        /// fetched or joined. Returns true when the answer came from a complete source, even if the
        /// variable was not found; variableList holds zero or one entry.
        /// </summary>
        public bool ListVariable(string variableName, string programName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                variableList = Enumerable.Empty<VariableEntry>();
                return false;
            }

            IEnumerable<VariableEntry> collection = null;
            lock (_programsVariables)
            {
                if (_programsVariables.TryGetValue(programName, out CacheEdprogItem cacheItem) && cacheItem.State == CacheState.Valid)
                {
                    collection = cacheItem.Variables;
                }
            }

            var hasSucceeded = true;
            if (collection == null)
            {

                // single variable support
                if (Controller.SupportsFeature(EDPROG_SINGLE_VARIABLE))
                {
                    hasSucceeded = ListVariableBase(variableName, programName, out IEnumerable<VariableEntry> col, context);
                    if (hasSucceeded)
                    {
                        collection = col;
                    }
                }
                else
                {
                    // it is not currently in the cache
                    var op = ListVariables(programName, context);
                    // Only a TimeoutCommunicationsContext waits for the fetch; other contexts get
                    // whatever has arrived, with a false result if the list is incomplete.
                    if (!op.IsFullList && context is TimeoutCommunicationsContext)
                    {
                        // now see if there is anything active and wait for it to complete
                        op.WaitForAllItems(context);

                    }
                    collection = op.Items;
                    hasSucceeded = op.IsFullList;
                }
            }

            // Takes the first entry with that name; a null collection, as after a failed direct
            // request, gives an empty list.
            var item = collection?.FirstOrDefault(entry => entry.name == variableName);
            if (item != null)
            {
                variableList = new[] { item };
            }
            else
            {
                variableList = Enumerable.Empty<VariableEntry>();
            }

            return hasSucceeded;
        }

        /// <summary>
        /// Direct single-variable request, using the V2 command when the U feature is supported;
        /// variableList stays null when the request fails.
        /// </summary>
        private bool ListVariableBase(string variableName, string programName, out IEnumerable<VariableEntry> variableList, ICommunicationsContext context)
        {
            variableList = null;

            bool result;
            if (Controller.SupportsFeature(EDPROG_U_FUCTION_SUPPORT))
            {
                result = EDPROG.ExecuteListVariableV2(Controller.CommandQueue, variableName, programName, out var variableEntries, context);
                if (result)
                {
                    variableList = variableEntries;
                }
            }
            else
            {
                result = EDPROG.ExecuteListVariable(Controller.CommandQueue, variableName, programName, out var variableEntries, context);
                if (result)
                {
                    variableList = variableEntries;
                }
            }

            return result;
        }
        /// <summary>
        /// Moves the existing cache object to the new key, so a fetch still writing through the
        /// item keeps working; an entry already under newName is overwritten.
        /// </summary>
        private void EdprogCachedItemRename(string oldName, string newName)
        {
            lock (_programsVariables)
            {
                if (_programsVariables.TryGetValue(oldName, out CacheEdprogItem cache))
                {
                    _programsVariables.Remove(oldName);
                    _programsVariables[newName] = cache;
                }
            }
        }

        // **************************** IDE FUNCTIONS - Function List ****************************
        internal class FunctionListCache
        {
            /// <summary>
            /// Library name to a copied array of its functions. State becomes Valid only when a
            /// full list replaces everything; per-library adds and removals leave it Fetching.
            /// </summary>
            private readonly IDictionary<string, IEnumerable<FunctionInfo>> _libraryFunctions = new Dictionary<string, IEnumerable<FunctionInfo>>();
            internal CacheState State { get; private set; }

            /// <summary>
            /// Adds or replaces one library; a cache already Valid stays Valid, otherwise it
            /// becomes Fetching, so a whole-list request still goes to the controller.
            /// </summary>
            internal void AddItems(string libraryName, IEnumerable<FunctionInfo> functionInfos)
            {
                lock (_libraryFunctions)
                {
                    _libraryFunctions[libraryName] = functionInfos.ToArray();

                    if (State != CacheState.Valid)
                    {
                        State = CacheState.Fetching;
                    }
                }
            }

            /// <summary>
            /// Replaces the whole cache with a full list grouped by LibraryName and marks it Valid;
            /// libraries absent from that list are dropped.
            /// </summary>
            internal void AddItems(IEnumerable<FunctionInfo> functionInfos)
            {
                var groupings = functionInfos.GroupBy(item => item.LibraryName);
                lock (_libraryFunctions)
                {
                    _libraryFunctions.Clear();
                    foreach (var grp in groupings)
                    {
                        _libraryFunctions.Add(grp.Key, grp.ToArray());
                    }
                    State = CacheState.Valid;
                }
            }

            internal IEnumerable<FunctionInfo> GetFunctions()
            {
                lock (_libraryFunctions)
                {
                    return _libraryFunctions.Values.SelectMany(item => item).ToArray();
                }
            }

            /// <summary>
            /// Returns a copy, or null when the library is not cached; callers treat null as the
            /// cue to fetch.
            /// </summary>
            internal IEnumerable<FunctionInfo> GetFunctions(string libraryName)
            {
                lock (_libraryFunctions)
                {
                    if (_libraryFunctions.TryGetValue(libraryName, out IEnumerable<FunctionInfo> cache))
                    {
                        return cache.ToArray();
                    }
                }

                return null;

            }

            internal void Reset()
            {
                lock (_libraryFunctions)
                {
                    State = CacheState.NotValid;
                    _libraryFunctions.Clear();
                }
            }

            internal void ClearCacheFor(IEnumerable<string> libraries)
            {
                lock (_libraryFunctions)
                {
                    foreach (var library in libraries)
                    {
                        _libraryFunctions.Remove(library);
                    }

                    // Removing even one library from a Valid cache drops it to Fetching, so the
                    // next whole-list request goes back to the controller; an emptied cache
                    // becomes NotValid.
                    State = _libraryFunctions.Count == 0 ? CacheState.NotValid : CacheState.Fetching;
                }
            }

            internal void CachedItemRename(string oldName, string newName)
            {
                lock (_libraryFunctions)
                {
                    if (_libraryFunctions.TryGetValue(oldName, out IEnumerable<FunctionInfo> cache))
                    {
                        _libraryFunctions.Remove(oldName);
                        _libraryFunctions[newName] = cache;
                    }
                }
            }
        }

        /// <summary>
        /// Locking this object serializes the public function-list methods; the cache also locks
        /// its dictionary internally, so the background task in FillAllFunctions can add items
        /// while a caller holds this lock.
        /// </summary>
        private readonly FunctionListCache _functions = new FunctionListCache();

        private void ClearFunctionListCacheFor(IEnumerable<string> libraries)
        {
            lock (_functions)
            {
                _functions.ClearCacheFor(libraries);
            }
        }

        /// <summary>
        /// Returns the cached full list when Valid, otherwise fetches it in ranged chunks or with
        /// the single long command. The second ListResult argument tells whether the list is
        /// complete; after a failed ranged fetch it returns what is cached, flagged by the cache
        /// state.
        /// </summary>
        public ListResult<FunctionInfo> GetFunctions(ICommunicationsContext context)
        {
            lock (_functions)
            {
                if (_functions.State == CacheState.Valid)
                {
                    return new ListResult<FunctionInfo>(_functions.GetFunctions(), true);
                }
                IEnumerable<FunctionInfo> result = null;
                if (Controller.SupportsFeature(FUNCTION_LIST_RANGE))
                {
                    // Blocks on the ranged fetch; a null result means a request failed or the
                    // caller cancelled, and the cache is left as it was.
                    result = Task.Run(() => LoadFunctions(null, context)).Result;
                    if (result != null)
                    {
                        _functions.AddItems(result);
                        return new ListResult<FunctionInfo>(result, true);
                    }
                }
                else
                {
                    FillAllFunctions(context);
                }

                return new ListResult<FunctionInfo>(_functions.GetFunctions(), _functions.State == CacheState.Valid);
            }
        }

        /// <summary>
        /// Returns one library's functions from the cache, else fetches them; returns null when the
        /// fetch failed or the full list contains no such library.
        /// </summary>
        public ListResult<FunctionInfo> GetFunctions(string library, ICommunicationsContext context)
        {
            lock (_functions)
            {
                if (_functions.GetFunctions(library) != null)
                {
                    return new ListResult<FunctionInfo>(_functions.GetFunctions(library), true);
                }
                if (Controller.SupportsFeature(FUNCTION_LIST_RANGE))
                {
                    var functions = LoadFunctions(library, context);
                    if (functions != null)
                    {
                        _functions.AddItems(library, functions);
                    }
                }
                else
                {
                    // Without range support the whole list is loaded, which also fills this
                    // library if it exists.
                    FillAllFunctions(context);
                }

                if (_functions.GetFunctions(library) != null)
                {
                    return new ListResult<FunctionInfo>(_functions.GetFunctions(library), true);
                }

                return null;
            }
        }
        /// <summary>
        /// Loads the whole function list with one command under its own timeout context of 5 * 60 *
        /// 1000 = 300000 ms. Only one such load runs at a time; a second caller waits for the
        /// running one. The caller's context only limits how long this method waits, while the load
        /// keeps running and still fills the cache.
        /// </summary>
        private void FillAllFunctions(ICommunicationsContext context)
        {
            if (_longRunningContext != null)
            {
                // wait for existing / parallel request
                var waitTask = Task.Run(()=> {
                    // Polls the shared field every 10 ms; the field is cleared in the load's
                    // finally block or by Dispose.
                    while (_longRunningContext != null)
                    {
                        Thread.Sleep(10);
                    }
                });

                // Waits in 20 ms steps so a cancelled caller returns promptly; the wait task keeps
                // polling on its own.
                while (!context.Cancel && !waitTask.Wait(20))
                {

                }
            }
            else
            {
                var newContext = new TimeoutCommunicationsContext(5 * 60 * 1000);
                // Set before the task starts, so a concurrent or later caller sees the load as
                // running.
                _longRunningContext = newContext;

                // this command may take some time. We will do it with its own timeout context
                // that will timeout after 5 minutes (but can be cancelled by the caller)
                var task = Task.Run(() => {
                    try {
                        if (FUNCTION_LIST.Execute(Controller.CommandQueue, out var newFunctions, newContext))
                        {
                            _functions.AddItems(newFunctions);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Exceptions for which IsCancel returns true end the load quietly; any
                        // other exception faults the task, and task.Wait below rethrows it to a
                        // caller still waiting.
                        if (!ex.IsCancel())
                        {
                            throw;
                        }
                    }
                    finally
                    {
                        // Cleared whether the load succeeded, failed or was cancelled, which
                        // releases callers waiting above.
                        _longRunningContext = null;
                    }
                });

                while (!context.Cancel && !task.Wait(20))
                {

                }
            }
        }

        /// <summary>
        /// Reads functions in 0-based chunks of 20, for one library or for all when libName is null
        /// or empty, until a chunk returns fewer than 20. For 45 functions, 0-19 and 20-39 return
        /// 20 each and 40-59 returns 5. A failed request, or a cancel noticed right after a
        /// request, returns null.
        /// </summary>
        private IEnumerable<FunctionInfo> LoadFunctions(string libName, ICommunicationsContext context)
        {
            var libNameIsEmty = string.IsNullOrEmpty(libName);

            var from = 0;
            var to = @from + (FUNCTION_LIST_ITEMS_PER_COMMAND - 1);
            var result = false;
            var functions = new List<FunctionInfo>();
            IEnumerable<FunctionInfo> functionsOfRange = null;
            var isNextRangeNedeed = false;
            do
            {
                if (libNameIsEmty)
                {
                    result = FUNCTION_LIST.Execute(Controller.CommandQueue, from, to, out functionsOfRange, context);
                }
                else
                {
                    result = FUNCTION_LIST.Execute(Controller.CommandQueue, libName, from, to, out functionsOfRange, context);

                }
                if ((! result) || context.Cancel)
                {
                    return null;
                }

                functions.AddRange(functionsOfRange);
                isNextRangeNedeed = functionsOfRange?.Count() == FUNCTION_LIST_ITEMS_PER_COMMAND;
                if (isNextRangeNedeed)
                {
                    Thread.Sleep(20);
                    from += FUNCTION_LIST_ITEMS_PER_COMMAND;
                    to += FUNCTION_LIST_ITEMS_PER_COMMAND;
                }
            }
            while (isNextRangeNedeed && (!context.Cancel));

            return functions;
        }

        /// <summary>
        /// Preloads function lists for programs that are encrypted and compiled, using each program
        /// name as a library name. The names are read once here; the loop then runs on the thread
        /// pool and waits while more than two commands are queued.
        /// </summary>
        private void FillCacheWithFunctionsFromEncryptedItems()
        {
            var encryptedItems = Controller.RemoteStates
                                           .Where(item => (item.Type == ProgramType_t.TPROG_FILE_ENCRYPT) &&
                                                          (((item as IRunnableItem)?.IsCompiled) ?? false))
                                           .Select(item => item.ItemName)
                                           .ToArray();

            // context used to cancel the background cache fill
            _cacheContext = new SimpleCommunicationsContext();

            if (!ThreadPool.QueueUserWorkItem((state) =>
            {
                try
                {
                    foreach (var progName in encryptedItems)
                    {
                        // Also stops waiting once _cacheContext is cancelled or cleared, since the
                        // null-conditional comparison is then false.
                        while (Controller?.CommandQueue?.CommandQueueCount > 2 && _cacheContext?.Cancel == false)
                        {
                            Thread.Sleep(50);
                        }
                        if (_cacheContext == null || _cacheContext.Cancel)
                        {
                            break;
                        }
                        // Goes through the public GetFunctions, so it takes the same lock as IDE
                        // requests and skips libraries already cached.
                        GetFunctions(progName, _cacheContext);
                        Thread.Sleep(50);
                        if (_cacheContext == null || _cacheContext.Cancel)
                        {
                            break;
                        }
                    }
                }
                catch(Exception ex)
                {
                    // Any exception ends the preload and is only logged at Debug level.
                    Logger.LogMessage(LogMessageType.Debug, ex.Message, ex, LogMessageSystemInfo.None);
                }
                finally
                {
                    // Clearing the field leaves Dispose nothing to cancel.
                    _cacheContext = null;
                }
            }
            ))
            {
                // QueueUserWorkItem returned false, so no work was queued and the context is
                // dropped.
                _cacheContext = null;
            }
        }

        /// <summary>
        /// Acts only for the token this service was created with; base.Dispose is called in every
        /// case.
        /// </summary>
        public override void Dispose(Guid token)
        {
            if (token == Token)
            {
                Controller.CompileStateChanged -= Controller_CompileStateChanged;
                Controller.OnItemRemoved -= Controller_OnItemRemoved;
                Controller.OnItemRenamed -= Controller_OnItemRenamed;
                List<CacheEdprogItem> lstToDispose = null;
                // dispose all cached variables
                lock (_programsVariables)
                {
                    // Items are collected and the dictionary cleared under the lock, then disposed
                    // outside it; each Dispose invalidates its item and cancels that program's
                    // running fetch.
                    lstToDispose = _programsVariables.Values.ToList();
                    _programsVariables.Clear();
                }

                lstToDispose.ForEach(item => item.Dispose());
                // Each field is set to null before its context is cancelled, so the wait loop in
                // FillAllFunctions and the preload loop both see no running operation and exit.
                var context = _longRunningContext;
                _longRunningContext = null;
                if (context != null)
                {
                    context.Cancel = true;
                }

                context = _cacheContext;
                _cacheContext = null;
                if (context != null)
                {
                    context.Cancel = true;
                }

            }
            base.Dispose(token);
        }

        /// <summary>
        /// Does nothing; cleanup happens only through Dispose(Guid).
        /// </summary>
        public override void Dispose()
        {

        }
    }
}
