/*
 * Keeps controller parameter values current on a background thread. Entries from the active
 * PollRegistry are grouped into numbered parameter blocks of at most 32 entries, and each block is
 * defined on the controller through TECPClient. Every poll period the block values are read back
 * and written into the entries. StartPolling launches Poll, SetCurrentPollRegistry swaps the
 * registry and wakes the thread, and StopPolling signals the thread to end. Two Win32 events drive
 * the loop: one stops it and the other cuts a wait short, while a shared cancel flag lets long
 * passes over the blocks stop early.
 */
namespace Jalvador.TECP
{
    using Jalvador.HMI.Support;
    using Jalvador.HMIClient;
    using Jalvador.HMIClient.Inspector;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;

    /// <summary>
    /// Blocks are built, bound and read only on the poll thread. Other threads reach the block list
    /// only through SpyGetBlocks, which copies it under the list's lock.
    /// </summary>
    internal class TECPParamBlockPoller
    {
        /// <summary>
        /// Response buffer shared by every block read and sized to MAX_PARAM_BLOCK_SIZE. Each
        /// ParamBlockP3/P4 call refills it, and only the first count items it reports are examined.
        /// </summary>
        private TECPParamBlockValue[] _responseBuffer = new TECPParamBlockValue[0x20];
        public const int DEFAULT_POLL_TIME = 500;
        /// <summary>
        /// Set by CancelWait and StopPolling and cleared at the start of each pass. Loops over
        /// blocks check it to stop early, and it is passed by reference into the binding
        /// notification.
        /// </summary>
        private bool m_cancelFlag;
        private TECPClient m_Client;
        /// <summary>
        /// Volatile because StartPolling and StopPolling read it from other threads. It is set
        /// before the thread starts and cleared in Poll's finally block.
        /// </summary>
        private volatile bool m_isRunning;
        public const int MAX_PARAM_BLOCK_SIZE = 0x20;
        private PollRegistry m_PollRegistry;
        /// <summary>
        /// Milliseconds between the starts of two passes, copied from each new registry when it is
        /// adopted.
        /// </summary>
        private int m_PollPeriod = 500;
        /// <summary>
        /// Blocks built for the current registry, in creation order. It is null until the first
        /// entry is placed, and null again after the blocks are released.
        /// </summary>
        private List<ParamBlockPollStructure> m_prmblk;
        /// <summary>
        /// Generation stamp. Each entry stores the ID of the build it was placed in, so raising
        /// this ID makes every entry count as unplaced. As a ushort it wraps from 65535 to 0.
        /// </summary>
        private ushort m_prmblkBuildID;
        /// <summary>
        /// Counts wake-ups of the poll loop, whether from a timeout or a cancel signal.
        /// </summary>
        private int m_SessionNumber;
        /// <summary>
        /// Index SIGNAL_STOP_POLL is a manual-reset event that stays set once stopped. Index
        /// SIGNAL_STOP_WAIT is auto-reset, so each set wakes one wait and then clears itself.
        /// </summary>
        private nint[] m_Signals;
        private ulong m_Timeout;
        /// <summary>
        /// Counts entries placed into blocks, across all builds.
        /// </summary>
        internal int m_SpyPrmblkChange;
        private Thread m_Thread;
        private const int SIGNAL_STOP_POLL = 0;
        private const int SIGNAL_STOP_WAIT = 1;
        private const int VOID_INDEX = -1;

        public TECPParamBlockPoller(ulong z_Timeout)
        {
            this.m_Client = SharedEnvironment.Instance.Dynamic.TECPClient;
            this.m_isRunning = false;
            this.m_Timeout = z_Timeout;
            this.m_SessionNumber = 0;
            this.m_Signals = new nint[2];
            // Manual reset, initially unset: once set it keeps every later wait returning 0 until
            // StartPolling resets it.
            this.m_Signals[0] = Win32.CreateEvent(IntPtr.Zero, true, false, null);
            // Auto reset, initially unset: a wait that returns on it consumes the signal.
            this.m_Signals[1] = Win32.CreateEvent(IntPtr.Zero, false, false, null);
            this.m_cancelFlag = false;
        }

        /// <summary>
        /// Attached as the registry's CancelWait handler. Raising the flag stops loops over blocks
        /// mid-pass, and setting the wait event ends the current sleep, so the next pass begins at
        /// once.
        /// </summary>
        private void CancelWait(object sender, EventArgs e)
        {
            this.m_cancelFlag = true;
            this.SetSignal(1);
        }

        /// <summary>
        /// Each handle is zeroed after closing, so a second call does not close it again.
        /// </summary>
        private void DestroyHandles()
        {
            for (int i = 0; i < this.m_Signals.Length; i++)
            {
                if (this.m_Signals[i] != IntPtr.Zero)
                {
                    Win32.CloseHandle(this.m_Signals[i]);
                    this.m_Signals[i] = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// The event handles are closed only here, when the object is finalized.
        /// </summary>
        ~TECPParamBlockPoller()
        {
            this.DestroyHandles();
        }

        /// <summary>
        /// Copies the block list into the caller's list, reusing it when one is given and growing
        /// its capacity before AddRange. With no blocks, a supplied list is emptied and a null one
        /// stays null. The lock matches the one UpdatePollList1 takes when it adds blocks.
        /// </summary>
        internal void SpyGetBlocks(ref List<ParamBlockPollStructure> blocks)
        {
            if (this.m_prmblk == null)
            {
                if (blocks != null)
                {
                    blocks.Clear();
                }
            }
            else
            {
                lock (this.m_prmblk)
                {
                    int capacity = this.m_prmblk.Count;
                    if (blocks == null)
                    {
                        blocks = new List<ParamBlockPollStructure>(capacity);
                    }
                    else if (blocks.Capacity < capacity)
                    {
                        blocks.Capacity = capacity;
                    }
                    blocks.Clear();
                    blocks.AddRange(this.m_prmblk);
                }
            }
        }

        /// <summary>
        /// Moves the CancelWait hookup from the old registry to the new one, then cancels the
        /// current wait. The poll thread wakes, sees the changed registry and rebuilds its blocks.
        /// With null, Poll releases its blocks and reads none.
        /// </summary>
        public void SetCurrentPollRegistry(PollRegistry pr)
        {
            if (this.m_PollRegistry != null)
            {
                this.m_PollRegistry.CancelWait = null;
            }
            this.m_PollRegistry = pr;
            if (this.m_PollRegistry != null)
            {
                this.m_PollRegistry.CancelWait = new EventHandler(this.CancelWait);
            }
            this.CancelWait(this, EventArgs.Empty);
        }

        private void SetSignal(int signal)
        {
            Win32.SetEvent(this.m_Signals[signal]);
        }

        private void ResetSignal(int signal)
        {
            Win32.ResetEvent(this.m_Signals[signal]);
        }

        /// <summary>
        /// Thread body. Each pass waits up to delta ms for a signal, rebuilds if the registry
        /// changed, and places new entries and binds unbound blocks if ChangeID moved. It then
        /// reads every block with no stored error and notifies bindings. Only the stop event ends
        /// the loop.
        /// </summary>
        private void Poll()
        {
            int tick;
            int wait;
            int pollCount = 0;
            int pollChange = 0;
            // Zero, so the first wait returns at once.
            int delta = 0;
            string resultString = null;
            PollRegistry activeRegistry = null;
            // Held for the thread's lifetime and disposed when Poll returns.
            using (InspectorForm.IndicatorState state = new InspectorForm.IndicatorState(InspectorForm.Indicator.VarPollerThread))
            {
                try
                {
                    PollRegistry registry;
                    this.m_isRunning = true;
                    TelteRix.WriteLine("Poll Thread Started", new object[0]);
                    while (true)
                    {
                        // Returns the index of the signaled event or a timeout code. Only index 0
                        // (stop) ends the loop; a cancel signal and a timeout both start a new
                        // pass.
                        int ret = Win32.WaitForMultipleObjects(2, this.m_Signals, false, (uint) delta);
                        if (ret == 0)
                        {
                            break;
                        }
                        // Cleared here, so a cancel raised during this pass stops only the rest of
                        // this pass's work.
                        this.m_cancelFlag = false;
                        this.m_SessionNumber++;
                        tick = Environment.TickCount;
                        TelteRix.IsLogging(0x10);
                        // Read once, so a concurrent SetCurrentPollRegistry cannot change the
                        // registry partway through this comparison.
                        registry = this.m_PollRegistry;
                        if (!ReferenceEquals(activeRegistry, registry))
                        {
                            // On a registry switch every held block is released with ParamBlockP8,
                            // and failures are only logged. A cancel stops further releases, but
                            // the list is dropped either way.
                            if (this.m_prmblk != null)
                            {
                                foreach (ParamBlockPollStructure block in this.m_prmblk)
                                {
                                    if (this.m_cancelFlag)
                                    {
                                        break;
                                    }
                                    TECPErrorCode error = this.m_Client.ParamBlockP8(block.m_BlockNo, TECPClient.SyncMode.SYNC_TIMEOUT, this.m_Timeout, out resultString);
                                    if (error != 0)
                                    {
                                        TelteRix.WriteLine("Releasing parameter block {0} failed: {1} {2}", new object[] { block.m_BlockNo, error, resultString });
                                    }
                                }
                                this.m_prmblk = null;
                            }
                            activeRegistry = registry;
                            // With a new build ID, every entry of the new registry differs from
                            // it, so UpdatePollList1 places all of them again. For example, ID 7
                            // becomes 8, and an entry stamped 7 in an earlier build is re-added.
                            this.m_prmblkBuildID = (ushort) (this.m_prmblkBuildID + ((ushort) 1));
                            GC.Collect();
                            if (registry != null)
                            {
                                // With a null registry, the previous poll period stays in effect.
                                this.m_PollPeriod = activeRegistry.m_PollPeriod;
                                pollChange = activeRegistry.GetDifferentChanged();
                            }
                        }
                        // Entries are regrouped only when the registry's ChangeID differs from the
                        // last value handled.
                        if ((activeRegistry != null) && (pollChange != activeRegistry.ChangeID))
                        {
                            pollChange = activeRegistry.ChangeID;
                            // Binding also runs when no entry was placed but blocks exist, so
                            // blocks left unbound by a cancel or a failed bind are tried again.
                            // The null check keeps the loop off a missing list.
                            if (this.UpdatePollList1(activeRegistry.Entries) || (this.m_prmblk != null))
                            {
                                foreach (ParamBlockPollStructure block in this.m_prmblk)
                                {
                                    if (this.m_cancelFlag)
                                    {
                                        break;
                                    }
                                    if (!block.m_isBoundToController)
                                    {
                                        block.BindToController(this.m_Client, this.m_Timeout);
                                    }
                                }
                                // After a cancel mid-bind, pollChange is replaced with
                                // GetDifferentChanged() instead of keeping this ChangeID as
                                // handled.
                                if (this.m_cancelFlag)
                                {
                                    pollChange = activeRegistry.GetDifferentChanged();
                                }
                            }
                        }
                        if (TelteRix.IsLogging(0x10))
                        {
                            TelteRix.WriteLine("poll.. {0}", new object[] { pollCount });
                        }
                        pollCount++;
                        List<ParamBlockPollStructure> blocks = this.m_prmblk;
                        if ((blocks != null) && (blocks.Count > 0))
                        {
                            foreach (ParamBlockPollStructure block in blocks)
                            {
                                if (this.m_cancelFlag)
                                {
                                    break;
                                }
                                // A block whose last bind stored a nonzero m_Error is skipped
                                // until a later bind clears it.
                                if (block.m_Error == 0)
                                {
                                    block.ReadDataFromController(this);
                                }
                            }
                        }
                        // Bindings are notified only if the pass was not cancelled. An exception
                        // from the notification is logged, and the loop goes on.
                        if (!this.m_cancelFlag)
                        {
                            try
                            {
                                SharedEnvironment.Instance.Dynamic.NotifyBindingSourceToControl(activeRegistry, ref this.m_cancelFlag);
                            }
                            catch (Exception exc)
                            {
                                ProblemReport.AddMsgAndLog(null, exc.Message, new object[0]);
                            }
                        }
                        // Work time is subtracted from the period so that passes start about
                        // m_PollPeriod apart. With a 500 ms period and a 120 ms pass, the next
                        // wait is 380 ms; a 600 ms pass gives 0.
                        wait = Environment.TickCount - tick;
                        delta = (wait > this.m_PollPeriod) ? 0 : (this.m_PollPeriod - wait);
                    }
                    if (this.m_prmblk != null)
                    {
                        // On stop, only blocks marked bound are released, unlike the
                        // registry-switch path, which releases every block.
                        foreach (ParamBlockPollStructure block in this.m_prmblk)
                        {
                            if (block.m_isBoundToController)
                            {
                                TECPErrorCode error = this.m_Client.ParamBlockP8(block.m_BlockNo, TECPClient.SyncMode.SYNC_TIMEOUT, this.m_Timeout, out resultString);
                                if (error != 0)
                                {
                                    TelteRix.WriteLine("Releasing parameter block {0} failed: {1} {2}", new object[] { block.m_BlockNo, error, resultString });
                                }
                            }
                        }
                        this.m_prmblk = null;
                    }
                }
                catch (Exception exception2)
                {
                    // Any exception ends the thread after it is reported. The finally block still
                    // clears m_isRunning, so StartPolling can launch a new thread.
                    ProblemReport.AddMsgAndLog(null, "Poll exception occured: " + exception2.Message, new object[0]);
                }
                finally
                {
                    this.m_isRunning = false;
                    TelteRix.WriteLine("Poll Thread Stopped", new object[0]);
                }
            }
        }

        /// <summary>
        /// Does nothing if a poll thread is running, and the lock keeps it from interleaving with
        /// StopPolling. Setting the registry also sets the wait event, so the first pass starts
        /// without delay.
        /// </summary>
        public void StartPolling(PollRegistry pollData)
        {
            lock (this)
            {
                if (!this.m_isRunning)
                {
                    // The stop event is manual-reset, so without this reset a restarted thread
                    // would exit on its first wait.
                    this.ResetSignal(0);
                    this.m_cancelFlag = false;
                    this.SetCurrentPollRegistry(pollData);
                    // Set before the thread starts, so a second call made before Poll runs does
                    // not start another thread.
                    this.m_isRunning = true;
                    this.m_Thread = new Thread(new ThreadStart(this.Poll));
                    this.m_Thread.IsBackground = true;
                    this.m_Thread.Start();
                    TelteRix.WriteLine("Polling Started", new object[0]);
                }
            }
        }

        /// <summary>
        /// Sets the stop event and the cancel flag, so the current pass ends early and the next
        /// wait exits the loop. The call then waits for the thread to finish.
        /// </summary>
        public void StopPolling()
        {
            lock (this)
            {
                if (this.m_isRunning)
                {
                    TelteRix.WriteLine("Stopping the polling...", new object[0]);
                    this.SetSignal(0);
                    this.m_cancelFlag = true;
                    // The join waits m_Timeout × 10 ms; with m_Timeout 300 it waits 3000 ms before
                    // aborting the thread.
                    if (!this.m_Thread.Join(((int) this.m_Timeout) * 10))
                    {
                        TelteRix.WriteLine("Didn't stop in {0} sec - Aborting...", new object[] { this.m_Timeout / 100UL });
                        this.m_Thread.Abort();
                    }
                    TelteRix.WriteLine("Polling Stoped.", new object[0]);
                }
            }
        }

        internal ushort SpyPrmblkBuildID =>
            this.m_prmblkBuildID;

        internal PollRegistry SpyPollRegistry =>
            this.m_PollRegistry;

        public bool IsRunning =>
            this.m_isRunning;

        /// <summary>
        /// Places every entry not stamped with the current build ID into a block, stamps it, and
        /// returns true if any entry was placed. Per type, one block is filled per call. When that
        /// block fills, or a program block's program or procedure differs, an existing block with
        /// room is reused, or else a new one is created.
        /// </summary>
        private bool UpdatePollList1(IEnumerable<PollEntry> entries)
        {
            ParamBlockPollStructure[] buildBlock = null;
            // New block numbers continue after the existing blocks: with 3 blocks in the list, the
            // next new block gets number 3. The list restarts from null after a registry switch,
            // so numbering restarts at 0.
            uint blockNo = (uint) (this.m_prmblk?.Count ?? 0);
            bool change = false;
            foreach (PollEntry entry in entries)
            {
                if (this.m_prmblkBuildID != entry.m_prmblkBuildID)
                {
                    if (buildBlock == null)
                    {
                        // One slot per ParamBlockType, indexed by its integer value, holding the
                        // block this call is filling. Type values must lie in 0 to 5.
                        buildBlock = new ParamBlockPollStructure[6];
                    }
                    ParamBlockType t = entry.m_Type;
                    int idx = (int) t;
                    ParamBlockPollStructure pbs = buildBlock[idx];
                    // A program block holds entries for one program name and procedure number
                    // only, so a cached block for another program or procedure is not reused.
                    if ((pbs != null) && (t == ParamBlockType.PB_PROG))
                    {
                        if (pbs.m_ProgName != entry.m_ProgName)
                        {
                            pbs = null;
                        }
                        else if (pbs.m_ProcNo != entry.m_Index1)
                        {
                            pbs = null;
                        }
                    }
                    if (pbs == null)
                    {
                        List<ParamBlockPollStructure> blocks = this.m_prmblk;
                        if (blocks != null)
                        {
                            foreach (ParamBlockPollStructure p in blocks)
                            {
                                if (p.m_ParamBlockType == t)
                                {
                                    // Fullness is judged by the first entry list, which for axis
                                    // blocks has one slot per parameter name.
                                    if ((t != ParamBlockType.PB_PROG) || ((p.m_ProgName == entry.m_ProgName) && (p.m_ProcNo == entry.m_Index1)))
                                    {
                                        KeyValuePair<int, List<PollEntry>> firstList = p.m_PollEntryList[0];
                                        if (firstList.Value.Count < 0x20)
                                        {
                                            buildBlock[idx] = pbs = p;
                                            // A reused block must be defined again on the
                                            // controller with the added item, so it is marked
                                            // unbound.
                                            pbs.m_isBoundToController = false;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // A new block is needed when no candidate was found or the cached one already
                    // holds 32 entries. For example, the 33rd system entry in one call opens a
                    // second system block.
                    if ((pbs == null) || (pbs.m_PollEntryList[0].Value.Count == 0x20))
                    {
                        buildBlock[idx] = pbs = new ParamBlockPollStructure(blockNo++, this.m_PollPeriod, entry.m_Type, entry.m_ProgName, entry.m_Index1);
                        if (this.m_prmblk == null)
                        {
                            this.m_prmblk = new List<ParamBlockPollStructure>();
                        }
                        // Same lock as SpyGetBlocks, so a copy never sees a half-done Add.
                        lock (this.m_prmblk)
                        {
                            this.m_prmblk.Add(pbs);
                        }
                    }
                    // For axis entries, AddEntryToBlock swaps this hint for the axis's own list;
                    // the swapped value is dropped after this entry.
                    KeyValuePair<int, List<PollEntry>> targetList = pbs.m_PollEntryList[0];
                    pbs.AddEntryToBlock(entry, ref targetList);
                    // Stamping the entry keeps later calls from placing it twice within the same
                    // build.
                    entry.m_prmblkBuildID = this.m_prmblkBuildID;
                    change = true;
                    this.m_SpyPrmblkChange++;
                }
            }
            return change;
        }

        /// <summary>
        /// One block of entries defined on the controller under m_BlockNo. Non-axis blocks keep a
        /// single list under key -1. Axis blocks keep one list per axis number, all the same length
        /// and aligned with m_AxisParamNames, with null where an axis lacks a name. Read responses
        /// index into these lists.
        /// </summary>
        internal class ParamBlockPollStructure
        {
            public uint m_BlockNo;
            public int m_PollTime;
            public List<KeyValuePair<int, List<PollEntry>>> m_PollEntryList;
            public List<string> m_AxisParamNames;
            public ParamBlockType m_ParamBlockType;
            public string m_ProgName;
            public int m_ProcNo;
            public TECPErrorCode m_Error;
            /// <summary>
            /// True after construction or a bind, which makes the next read use ParamBlockP3. It is
            /// cleared after a successful read, so later reads use ParamBlockP4.
            /// </summary>
            public bool m_GetAllValues;
            public bool m_isBoundToController;
            /// <summary>
            /// Raised on each added entry, each new axis list and each bind attempt with a
            /// non-empty list.
            /// </summary>
            public int m_changeID;

            public ParamBlockPollStructure(uint z_BlockNo, int z_PollTime, ParamBlockType z_ParamBlockType, string z_ProgName, int z_ProcNo)
            {
                this.m_BlockNo = z_BlockNo;
                this.m_PollTime = z_PollTime;
                this.m_ParamBlockType = z_ParamBlockType;
                this.m_ProcNo = z_ProcNo;
                this.m_ProgName = z_ProgName;
                this.m_GetAllValues = true;
                this.m_PollEntryList = new List<KeyValuePair<int, List<PollEntry>>> { 
                    new KeyValuePair<int, List<PollEntry>>(-1, new List<PollEntry>(4))
                 };
                if (z_ParamBlockType == ParamBlockType.PB_AXIS)
                {
                    // Only axis blocks get a name list; for other types it stays null.
                    this.m_AxisParamNames = new List<string>(4);
                }
            }

            /// <summary>
            /// Example: A for axis 1 gives axis1 [A1] and names [A]. A for axis 2 adds axis2
            /// [null], then fills it to [A2]. B for axis 2 gives axis2 [A2,B2] and pads axis1 to
            /// [A1,null].
            /// </summary>
            public void AddEntryToBlock(PollEntry entry, ref KeyValuePair<int, List<PollEntry>> targetListHint)
            {
                if (entry.m_Type == ParamBlockType.PB_AXIS)
                {
                    int idx = this.m_AxisParamNames.IndexOf(entry.m_VarName);
                    int axis = entry.m_Index1;
                    if (axis < 0)
                    {
                        // An entry with a negative axis is dropped without counting a change.
                        return;
                    }
                    if (targetListHint.Key != axis)
                    {
                        targetListHint = this.GetOrCreateListFor(axis);
                    }
                    // A new name appends the entry to this axis and null to every other axis, so
                    // all lists keep one slot per name.
                    if (idx < 0)
                    {
                        targetListHint.Value.Add(entry);
                        foreach (KeyValuePair<int, List<PollEntry>> pair in this.m_PollEntryList)
                        {
                            if (pair.Key != axis)
                            {
                                pair.Value.Add(null);
                            }
                        }
                        this.m_AxisParamNames.Add(entry.m_VarName);
                    }
                    else
                    {
                        // A known name replaces whatever sits in that name's slot for this axis,
                        // whether a null placeholder or an earlier entry.
                        targetListHint.Value[idx] = entry;
                    }
                }
                else
                {
                    targetListHint.Value.Add(entry);
                }
                this.m_changeID++;
            }

            /// <summary>
            /// Defines the block on the controller from its current contents. A block with an empty
            /// first list sends nothing and keeps its state.
            /// </summary>
            public void BindToController(TECPClient client, ulong timeout)
            {
                KeyValuePair<int, List<PollEntry>> firstList = this.m_PollEntryList[0];
                if (firstList.Value.Count > 0)
                {
                    ArrayList items = new ArrayList();
                    // Axis blocks send parameter names, system and program blocks send variable
                    // names, and VR and table blocks send m_Index1 values. Other types send an
                    // empty item list.
                    switch (this.m_ParamBlockType)
                    {
                        case ParamBlockType.PB_AXIS:
                            foreach (string name in this.m_AxisParamNames)
                            {
                                items.Add(name);
                            }
                            break;

                        case ParamBlockType.PB_SYS:
                        case ParamBlockType.PB_PROG:
                        {
                            KeyValuePair<int, List<PollEntry>> nameList = this.m_PollEntryList[0];
                            foreach (PollEntry entry in nameList.Value)
                            {
                                items.Add(entry.m_VarName);
                            }
                            break;
                        }
                        case ParamBlockType.PB_VR:
                        case ParamBlockType.PB_TABLE:
                        {
                            KeyValuePair<int, List<PollEntry>> indexList = this.m_PollEntryList[0];
                            foreach (PollEntry entry in indexList.Value)
                            {
                                items.Add(entry.m_Index1);
                            }
                            break;
                        }
                    }
                    this.m_Error = client.ParamBlockP0(this.m_BlockNo, (uint) this.m_ParamBlockType, this.m_ProgName, this.m_ProcNo, items, TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out string message);
                    // Only NO_ERROR counts as bound. The error is kept in m_Error, which Poll
                    // checks before reading this block.
                    this.m_isBoundToController = this.m_Error == TECPErrorCode.NO_ERROR;
                    // Forces the next read to fetch all values through ParamBlockP3.
                    this.m_GetAllValues = true;
                    if (this.m_isBoundToController)
                    {
                        TelteRix.WriteLine(0x10, "Successfully defining system param block:", new object[0]);
                        TelteRix.WriteLine(0x10, "-->blockNo: {0}", new object[] { this.m_BlockNo });
                        TelteRix.WriteLine(0x10, "-->blockType: {0}", new object[] { this.m_ParamBlockType });
                        TelteRix.WriteLine(0x10, "-->blockProgName: {0}", new object[] { this.m_ProgName });
                        TelteRix.WriteLine(0x10, "-->blockProcNo: {0}", new object[] { this.m_ProcNo });
                        TelteRix.WriteLine(0x10, "-->blockItems: {0}", new object[] { items.Count });
                        for (int i = 0; i < items.Count; i++)
                        {
                            TelteRix.WriteLine(0x10, "-->blockItem{0}: {1}", new object[] { i, items[i] });
                        }
                    }
                    else
                    {
                        ProblemReport.AddMsgAndLog(null, "Defining system param block failed: {0}", new object[] { message });
                        TelteRix.WriteLine("-->blockNo: {0}", new object[] { this.m_BlockNo });
                        TelteRix.WriteLine("-->blockType: {0}", new object[] { this.m_ParamBlockType });
                        TelteRix.WriteLine("-->blockProgName: {0}", new object[] { this.m_ProgName });
                        TelteRix.WriteLine("-->blockProcNo: {0}", new object[] { this.m_ProcNo });
                        TelteRix.WriteLine("-->blockItems: {0}", new object[] { items.Count });
                        for (int j = 0; j < items.Count; j++)
                        {
                            TelteRix.WriteLine("-->blockItem{0}: {1}", new object[] { j, items[j] });
                        }
                        // Outside design developer mode, a failed definition is also reported as
                        // an error to the shared environment.
                        if (!this.m_isBoundToController && !Jalvador.HMIClient.Program.config.DesignDeveloperMode)
                        {
                            SharedEnvironment.Instance.Dynamic.ErrorOccurred(this.m_Error, "Defining system param block failed - " + message);
                        }
                    }
                    this.m_changeID++;
                }
            }

            /// <summary>
            /// Returns the list for this axis, creating one if needed. Before the first axis list
            /// is created, the -1 placeholder is removed. For example, with names [A,B] and an
            /// existing axis 1 list of two slots, axis 3 gets a new list of two nulls.
            /// </summary>
            private KeyValuePair<int, List<PollEntry>> GetOrCreateListFor(int axis)
            {
                foreach (KeyValuePair<int, List<PollEntry>> pair in this.m_PollEntryList)
                {
                    if (pair.Key == axis)
                    {
                        return pair;
                    }
                }
                KeyValuePair<int, List<PollEntry>> firstList = this.m_PollEntryList[0];
                if (firstList.Key == -1)
                {
                    this.m_PollEntryList.RemoveAt(0);
                }
                int defCapacity = 4;
                int count = 0;
                if (this.m_PollEntryList.Count > 0)
                {
                    KeyValuePair<int, List<PollEntry>> templateList = this.m_PollEntryList[0];
                    defCapacity = templateList.Value.Capacity;
                    count = this.m_PollEntryList[0].Value.Count;
                }
                // Padding to the larger of the existing list length and the name count keeps the
                // new list aligned with m_AxisParamNames. Its capacity is at least that count.
                count = Math.Max(count, this.m_AxisParamNames.Count);
                defCapacity = Math.Max(count, defCapacity);
                KeyValuePair<int, List<PollEntry>> item = new KeyValuePair<int, List<PollEntry>>(axis, new List<PollEntry>(defCapacity));
                for (int i = 0; i < count; i++)
                {
                    item.Value.Add(null);
                }
                this.m_PollEntryList.Add(item);
                this.m_changeID++;
                return item;
            }

            /// <summary>
            /// Reads each list of the block into the shared buffer and writes changed values into
            /// the matching entries. A failed read is only logged and leaves m_Error unchanged, so
            /// the block is read again on the next pass.
            /// </summary>
            public void ReadDataFromController(TECPParamBlockPoller poller)
            {
                // Taken once, so every list in this call uses the same request type even though a
                // success clears the field.
                bool getAllValues = this.m_GetAllValues;
                foreach (KeyValuePair<int, List<PollEntry>> pair in this.m_PollEntryList)
                {
                    TECPErrorCode error = TECPErrorCode.NO_ERROR;
                    int count;
                    string message;
                    if (getAllValues)
                    {
                        // pair.Key selects the axis for axis blocks, and is -1 for other blocks.
                        error = poller.m_Client.ParamBlockP3((int) this.m_BlockNo, pair.Key, ref poller._responseBuffer, out count, TECPClient.SyncMode.SYNC_TIMEOUT, poller.m_Timeout, out message);
                    }
                    else
                    {
                        error = poller.m_Client.ParamBlockP4((int) this.m_BlockNo, pair.Key, ref poller._responseBuffer, out count, TECPClient.SyncMode.SYNC_TIMEOUT, poller.m_Timeout, out message);
                    }
                    if (error == TECPErrorCode.NO_ERROR)
                    {
                        this.m_GetAllValues = false;
                        for (int i = 0; i < count; i++)
                        {
                            TECPParamBlockValue value = poller._responseBuffer[i];
                            // m_Idx is a position in this pair's list. Out-of-range indices and
                            // null placeholders are ignored.
                            if ((value.m_Idx >= 0) && (value.m_Idx < pair.Value.Count))
                            {
                                PollEntry entry = pair.Value[value.m_Idx];
                                // An axis entry is updated only from the read for its own axis.
                                if ((entry != null) && ((entry.m_Type != ParamBlockType.PB_AXIS) || (entry.m_Index1 == pair.Key)))
                                {
                                    // Only values that CompareValue reports as different are
                                    // logged and set.
                                    if (!entry.CompareValue(value.m_Data.m_Value))
                                    {
                                        TelteRix.WriteLine(0x10, "{0}: old={1}, new={2}", new object[] { entry.DescriptionString, entry.GetValue(), value.m_Data.m_Value });
                                        entry.SetValue(value.m_Data.m_Value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        TelteRix.WriteLine("Getting parameter block {0} failed: ({1}) {2}", new object[] { this.m_BlockNo, error, message });
                    }
                }
            }

            /// <summary>
            /// Yields every slot of every list in order, including the null placeholders of axis
            /// blocks.
            /// </summary>
            public IEnumerable<PollEntry> Entries
            {
                get
                {
                    foreach (KeyValuePair<int, List<PollEntry>> pair in this.m_PollEntryList)
                    {
                        foreach (PollEntry entry in pair.Value)
                        {
                            yield return entry;
                        }
                    }
                }
            }

            /// <summary>
            /// Counts slots, not entries. For example, 3 axis lists of 4 names give 12, even if
            /// some slots are null.
            /// </summary>
            public int EntryCount =>
                (this.m_PollEntryList.Count != 0) ? (this.m_PollEntryList.Count * this.m_PollEntryList[0].Value.Count) : 0;
        }
    }
}
