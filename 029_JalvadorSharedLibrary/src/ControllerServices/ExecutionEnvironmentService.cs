/*
 * Keeps a cached list of the controller's global variables and passes variable lookups, reads and
 * writes through to the controller's command queue. The cache is filled on a thread-pool work
 * item, either in chunks or with a single request, depending on whether the controller supports
 * range listing. _fillGlobalsContext holds the one communications context whose fill may write
 * results, so clearing or replacing it stops an older fill. When a program starts running, the
 * cache is emptied and marked not valid, and a one-shot timer asks for a refill five seconds
 * later. GetGlobals returns a snapshot of the cache with a completeness flag and starts a fill
 * when the cache is not valid.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using static Jalvador.CommunicationsLibrary.GLOBAL_LIST;
using Jalvador.CommunicationsLibrary;
using System.Linq;

#pragma warning disable CA1303 // Library Code No Localization

namespace Jalvador.SharedLibrary.ControllerServices
{
    public class ExecutionEnvironmentService : ControllerServiceBase
    {
        /// <summary>
        /// NotValid means the cache is empty or stale and the next GetGlobals starts a fill.
        /// Fetching means a chunked fill has stored some chunks and more remain. Valid means a fill
        /// completed.
        /// </summary>
        internal enum CacheState
        {
            NotValid,
            Fetching,
            Valid
        }
        
        private const string LIST_GLOBAL_RANGE = "LIST_GLOBAL_Range";
        /// <summary>
        /// A chunk of exactly 20 entries means another request follows. For example, 45 globals are
        /// read at offsets 0, 20 and 40, and the last chunk of 5 ends the loop. With exactly 40
        /// globals, offset 40 returns 0 entries, which also ends it.
        /// </summary>
        private const int LIST_GLOBAL_CHUNK_SIZE = 20;

        /// <summary>
        /// Written under the _globalInfos lock. It starts as NotValid, so the first GetGlobals call
        /// starts a fill.
        /// </summary>
        private CacheState _globalsListCacheState;

        /// <summary>
        /// Null when no fill is queued. It is read and replaced under _fillGlobalsLock, and a fill
        /// stores results only while its own context is still this one.
        /// </summary>
        private ICommunicationsContext _fillGlobalsContext;

        /// <summary>
        /// Non-null while a refill is scheduled, so repeated invalidations do not stack timers.
        /// </summary>
        private Timer _refreshGlobalsListCacheTimer;

        private const string LOOKUP_GET_STRING_VALUE_FIXED = "LOOKUP_GetStringValue_Fixed";

        /// <summary>
        /// Guards _fillGlobalsContext so that at most one fill is queued at a time.
        /// </summary>
        private readonly object _fillGlobalsLock = new object();

        public ExecutionEnvironmentService(IController controller, Guid token)
            : base(controller, token)
        {
            Controller.ProgramStateChanged += Controller_ProgramStateChanged;

            // Only controllers with the range feature get this request, made on the constructing
            // thread. Any exception is swallowed so that construction still succeeds.
            if (controller.SupportsFeature(LIST_GLOBAL_RANGE))
            {
                // Fire off a request to get the global list
                try
                {
                    FillGlobalsList(new SimpleCommunicationsContext());
                }
                catch (Exception) {}
            }
        }

        private void Controller_ProgramStateChanged(ProgramStateEvent e)
        {
            // Only a change to Running discards the list. Other program state changes keep the
            // cached globals.
            if (e._programState == ProgramStateEvent.State.Running)
                UnvalidateGlobalsListCache();
        }
        
        public ListResult<GlobalInfo> GetGlobals()
        {
            // When the controller state check fails, an empty list flagged incomplete is returned
            // and the cache is left untouched.
            if (!ValidateControllerState())
                return new ListResult<GlobalInfo>(Enumerable.Empty<GlobalInfo>(), false);

            lock (_globalInfos)
            {
                // Fetching means a fill is already running, so only NotValid starts one.
                // FillGlobals returns right after queueing, so the first call usually gets an
                // empty list with the flag false.
                if (_globalsListCacheState == CacheState.NotValid)
                    FillGlobals();

                // The array copy keeps the caller's result stable while later chunks are appended.
                // The flag is true only once the cache is Valid.
                return new ListResult<GlobalInfo>(_globalInfos.ToArray(), _globalsListCacheState == CacheState.Valid);
            }
        }

        private void UnvalidateGlobalsListCache()
        {
            // The locks are taken in the order _globalInfos, then _fillGlobalsLock, the same order
            // as GetGlobals calling FillGlobals.
            lock (_globalInfos)
            {
                _globalsListCacheState = CacheState.NotValid;
                _globalInfos.Clear();

                lock (_fillGlobalsLock)
                {
                    // The context is cleared before it is cancelled. The running fill then fails
                    // its identity check as well as seeing Cancel, so it stops both requesting and
                    // writing.
                    var context = _fillGlobalsContext;

                    _fillGlobalsContext = null;
                    if (context != null)
                        context.Cancel = true;
                }
            }

            if (_refreshGlobalsListCacheTimer == null)
            {
                // Created without a due time, so the timer does not fire until Change is called
                // below.
                _refreshGlobalsListCacheTimer = new Timer(
                    state =>
                    {
                        try
                        {
                            // Only queues a fill; the timer callback does not wait for it to
                            // finish.
                            FillGlobals();
                        }
                        catch (Exception) {}

                        // The timer disposes of itself after firing, so a later invalidation can
                        // schedule another refill.
                        _refreshGlobalsListCacheTimer?.Dispose();
                        _refreshGlobalsListCacheTimer = null;
                    }
                    );
                // A period of 0 makes the callback run once, 5000 ms after this call.
                _refreshGlobalsListCacheTimer.Change(5000, 0);
            }
        }

        private void FillGlobals()
        {
            lock (_fillGlobalsLock)
            {
                // If a fill is already in progress, nothing is queued and that fill supplies the
                // list.
                if (_fillGlobalsContext == null)
                {
                    var newContext = new SimpleCommunicationsContext();

                    _fillGlobalsContext = newContext;

                    ThreadPool.QueueUserWorkItem(
                        state =>
                        {
                            if (Controller.SupportsFeature(LIST_GLOBAL_RANGE))
                                FillGlobalsOnChunks(newContext);
                            else
                                FillGlobalsList(newContext);

                            // The context is cleared only if it is still this fill's own, so a
                            // newer fill started after an invalidation keeps its context.
                            lock (_fillGlobalsLock)
                                if (_fillGlobalsContext == newContext)
                                    _fillGlobalsContext = null;
                        });
                }
            }
        }

        private void FillGlobalsOnChunks(ICommunicationsContext context)
        {
            try
            {
                IEnumerable<GlobalInfo> globalInfos;
                bool moreGlobals = true;
                var offset = 0;

                // The loop ends on a short chunk, on cancellation, or when another fill's context
                // or null has replaced this one.
                while (moreGlobals && context == _fillGlobalsContext && !context.Cancel)
                {
                    // A failed request that was not cancelled ends the fill through the catch
                    // below, which schedules a retry through the refresh timer.
                    if (GLOBAL_LIST.Execute(Controller.CommandQueue, offset, LIST_GLOBAL_CHUNK_SIZE, out globalInfos, context))
                    {
                        // Count enumerates the result, and any count below 20 marks the last
                        // chunk.
                        moreGlobals = globalInfos.Count() == LIST_GLOBAL_CHUNK_SIZE;

                        // An empty last chunk adds nothing but still marks the cache Valid.
                        if (globalInfos != null && !context.Cancel)
                        {
                            lock (_globalInfos)
                            {
                                if (context == _fillGlobalsContext)
                                {
                                    // The first chunk after an invalidation drops leftovers; later
                                    // chunks, made while the state is Fetching, append.
                                    if (_globalsListCacheState == CacheState.NotValid)
                                        _globalInfos.Clear();

                                    _globalInfos.AddRange(globalInfos);
                                    // Fetching stops GetGlobals from starting a second fill and
                                    // makes it report an incomplete list.
                                    _globalsListCacheState = moreGlobals ? CacheState.Fetching : CacheState.Valid;
                                }
                            }
                        }

                        // The offset advances even when a chunk was dropped because of
                        // cancellation; the loop condition then ends the fill.
                        offset += LIST_GLOBAL_CHUNK_SIZE;
                    }
                    else if (!context.Cancel)
                        throw new ApplicationException(context.Error.ErrorString);
                }
            }
            catch (Exception)
            {
                UnvalidateGlobalsListCache();
            }
        }

        private void FillGlobalsList(ICommunicationsContext context)
        {
            try
            {
                if (!GLOBAL_LIST.Execute(Controller.CommandQueue, out IEnumerable<GlobalInfo> globalInfos, context))
                {
                    // Both failure paths end in the empty catch below, so no retry is scheduled.
                    // The state stays NotValid, so the next GetGlobals starts another fill.
                    if (context.Cancel)
                        throw new OperationCanceledException();
                    else
                        throw new ApplicationException(context.Error.ErrorString);
                }

                // An empty result stores nothing and leaves the state unchanged, unlike the
                // chunked path.
                if (globalInfos != null && globalInfos.Any() && !context.Cancel)
                {
                    lock (_globalInfos)
                    {
                        if (context == _fillGlobalsContext)
                        {
                            // The whole list is replaced in one step under the lock, so readers
                            // never see a partial list.
                            _globalInfos.Clear();
                            _globalInfos.AddRange(globalInfos);
                            _globalsListCacheState = CacheState.Valid;
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool GetVariableList(string program, int start, int count, out string[] variable,
            ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                // When the state check fails, nothing is sent and an empty array is returned with
                // false.
                variable = new string[] { };
                return false;
            }

            return LOOKUP.ExecuteGetVariableList(Controller.CommandQueue, program, start, count, out variable, context);
        }

        public bool GetVariableData(string program, string variable, out int offset,
            out LOOKUP.SymbolType_t symbol_type, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                offset = -1;
                // Negative values signal failure. A -1 offset later steers the string read toward
                // lookup by name.
                symbol_type = (LOOKUP.SymbolType_t)(-1);
                return false;
            }
            return LOOKUP.ExecuteGetVariableData(Controller.CommandQueue, program, variable, out offset, out symbol_type, context);
        }

        public bool GetProcessVariable(int offset, int process, out double value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = 0;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, offset, process, out value, context);
        }

        public bool SetProcessVariable(int offset, int process, double value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
                return false;

            return LOOKUP.ExecuteSetProcessVariable(Controller.CommandQueue, offset, process, value, context);
        }

        public bool GetProcessVariable(int offset, int process, out long value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = 0;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, offset, process, out value, context);
        }

        public bool SetProcessVariable(int offset, int process, int value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
                return false;

            return LOOKUP.ExecuteSetProcessVariable(Controller.CommandQueue, offset, process, value, context);
        }

        public bool GetProcessVariable(int offset, int process, out bool value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = false;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, offset, process, out value, context);
        }

        public bool SetProcessVariable(CommandQueue commandQueue, int offset, int process, bool value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
                return false;

            return LOOKUP.ExecuteSetProcessVariable(Controller.CommandQueue, offset, process, value, context);
        }

        public bool GetProcessVariable(int offset, int process, string program, string variable, out string value,
            ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = null;
                return false;
            }

            // Note: Offsets for certain data types (string) cannot be reported in versions
            // of the controller firmware before the change was made in 5.4.9.17, so if that change
            // is missing, it's necessary to use the original address for the string variable.
            if (Controller.SupportsFeature(LOOKUP_GET_STRING_VALUE_FIXED) && offset >= 0)
                return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, offset, process, out value, context);
            else
                return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, program, variable, process, out value, context);
        }

        public bool SetProcessVariable(int offset, int process, string value, ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
                return false;

            return LOOKUP.ExecuteSetProcessVariable(Controller.CommandQueue, offset, process, value, context);
        }

        public bool GetProcessVariable(string program, string variable, int process, out bool value,
            ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = false;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, program, variable, process, out value, context);
        }

        public bool GetProcessVariable(string program, string variable, int process, out double value,
            ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = 0;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, program, variable, process, out value, context);
        }

        public bool GetProcessVariable(string program, string variable, int process, out long value,
            ICommunicationsContext context)
        {
            if (!ValidateControllerState(context))
            {
                value = 0;
                return false;
            }

            return LOOKUP.ExecuteGetProcessVariable(Controller.CommandQueue, program, variable, process, out value, context);
        }

        public override void Dispose(Guid token)
        {
            // Teardown runs only for the matching token: unsubscribe, stop any pending refill, and
            // cancel a running fill.
            if (token == Token)
            {
                Controller.ProgramStateChanged -= Controller_ProgramStateChanged;

                _refreshGlobalsListCacheTimer?.Dispose();
                _refreshGlobalsListCacheTimer = null;

                // Cancelling here works as in UnvalidateGlobalsListCache, so a queued fill stops
                // writing into the list.
                var context = _fillGlobalsContext;
                _fillGlobalsContext = null;
                if (context != null)
                    context.Cancel = true;
                
                base.Dispose();
            }

            // Reached for every token, matching or not.
            base.Dispose(token);
        }

        /// <summary>
        /// Empty, so teardown happens only through the token overload.
        /// </summary>
        public override void Dispose() {}
        
        /// <summary>
        /// Temporary storage for the globals list.
        /// </summary>
        private List<GlobalInfo> _globalInfos = new List<GlobalInfo>();
    }
}
