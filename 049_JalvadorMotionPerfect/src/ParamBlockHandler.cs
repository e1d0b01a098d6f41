/*
 * Manages a fixed pool of controller-side parameter blocks and hands out block objects that fetch
 * and write groups of parameter values through a communications context. Initialise asks the
 * controller how many blocks it has and how many items each can hold, sizes the slot array to
 * match and records whether multi-axis fetch is supported. Reset releases every allocated block,
 * deletes all blocks on the controller and returns the handler to its uninitialised state.
 * AllocateBlock takes the first free slot for a ParamBlock driven by PRMBLK block commands, or
 * builds a LegacyBlock that sends plain text queries when every slot is taken. Both block kinds
 * derive from ParamBlockBase, which holds the parameter names and per-axis ParamInfo arrays and
 * raises the update and reset events. A slot is freed when its block raises BlockReset, and the
 * handler's lock guards the slot array while each block has its own lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using static Jalvador.CommunicationsLibrary.PRMBLK;

using Jalvador.MotionPerfect.LocalResources;

using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Must be initialised before AllocateBlock will succeed; the slot array is null both before
    /// Initialise and after Reset, and the NotInitialised property reports that state.
    /// </summary>
    public class ParamBlockHandler : NotifyPropertyChangedBase, IParamBlockHandler
    {
        #region ParamInfoInt internal class

        /// <summary>
        /// ParamInfo subclass that lets the blocks in this class update values in place, so a
        /// ParamInfo a caller already holds sees later fetches without being looked up again.
        /// </summary>
        private class ParamInfoInt : ParamInfo
        {
            internal ParamInfoInt(string alias, int axisIndex)
            :base(alias, axisIndex)
            {
            }

            /// <summary>
            /// Copies the value and type from a response item and marks the info as changed. The
            /// item's parameter and axis indices are not stored here, because the caller has
            /// already used them to pick this info.
            /// </summary>
            internal void ChangeValue(ItemValue_t value)
            {
                Value = value.value;
                ValueType = value.type;
                Changed = true;
            }

            /// <summary>
            /// Called at the start of each fetch through ResetParamInfos, so that afterwards only
            /// the parameters present in the latest response read as changed.
            /// </summary>
            internal void ResetChangeFlag()
            {
                Changed = false;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Guards _blocks, MaxBlocks, MaxParams and _supportsMultiAxesFetch, and is exposed as
        /// SyncRoot. Monitor locks are re-entrant, so OnBlockReset can take this lock while Reset
        /// already holds it on the same thread.
        /// </summary>
        private readonly object _instanceLock = new object();

        /// <summary>
        /// Copied into each ParamBlock when it is constructed, so clearing it in Reset does not
        /// change blocks that already exist.
        /// </summary>
        private bool _supportsMultiAxesFetch;

        /// <summary>
        /// One entry per controller block index, where a null entry marks a free slot. The array
        /// length equals MaxBlocks, and a null array means the handler is not initialised.
        /// </summary>
        private IParamBlock[] _blocks;

        #endregion

        #region Public propertoes

        /// <summary>
        /// Read from the controller by Initialise, and zero before that and after Reset.
        /// </summary>
        public int MaxBlocks { get; private set; }

        /// <summary>
        /// Maximum number of items in one block, read from the controller. Each block copies it
        /// when it is constructed and uses it to size its value buffer and ParamInfo arrays.
        /// </summary>
        public int MaxParams { get; private set; }

        /// <summary>
        /// Counts the null slots, and is 0 when uninitialised. For example, with MaxBlocks 4 and
        /// blocks allocated in slots 0 and 2, it returns 2. Legacy blocks never occupy a slot, so
        /// they do not lower this count.
        /// </summary>
        public int FreeBlocks
        {
            get
            {
                if (_blocks != null)
                {
                    return _blocks.Count(block => block == null);
                }
                return 0;
            }
        }

        public bool NotInitialised { get => _blocks == null;  }

        #endregion

        #region Constructor/Destructor

        public ParamBlockHandler()
        {
        }

        #endregion

        #region Private methods

        /// <summary>
        /// The null check on context runs before the lock is taken. Everything after Reset runs in
        /// a try block whose catch swallows every exception, so a failed query leaves the handler
        /// uninitialised without telling the caller; the caller only finds out through
        /// NotInitialised, or when AllocateBlock throws.
        /// </summary>
        internal void Initialise(Controller controller, ICommunicationsContext context)
        {
            if (context == null)
            {
                throw new ArgumentNullException("context");
            }

            lock (_instanceLock)
            {
                // Releases any blocks from an earlier initialisation and deletes them on the
                // controller before the limits are queried again. This takes the same lock again
                // on the same thread.
                Reset(context);
                try
                {
                    CommandQueue cq = MPSingletons.CommandQueue;

                    int maxBlocks;
                    // Each query returns false on failure. The ApplicationException thrown here is
                    // caught by the catch below, so the message is never seen by the caller.
                    if (!PRMBLK.ExecuteGetMaxDataBlocks(cq, out maxBlocks, context))
                    {
                        throw new ApplicationException(StringTable.ErrBlockGetMaxNum);
                    }

                    int maxParams;
                    if (!PRMBLK.ExecuteGetMaxItemsPerBlock(cq, out maxParams, context))
                    {
                        throw new ApplicationException(StringTable.ErrBlockGetMaxParams);
                    }

                    MaxBlocks = maxBlocks;
                    MaxParams = maxParams;

                    // A fresh array holds only nulls, so every block index starts out free.
                    _blocks = new IParamBlock[MaxBlocks];

                    _supportsMultiAxesFetch = controller.SupportsFeature("Prmblk_MultiAxisFetch");
                }
                catch (Exception)
                {
                    // Any failure, including one after _blocks was already assigned, leaves the
                    // slot array null, so NotInitialised is true. MaxBlocks and MaxParams may keep
                    // the values just read.
                    _blocks = null;
                }
            }
        }

        /// <summary>
        /// Does nothing when the handler is not initialised. Otherwise it releases each allocated
        /// block and then deletes all blocks on the controller. ApplicationExceptions from either
        /// step are swallowed; other exceptions propagate, but the finally block still clears all
        /// state in both cases.
        /// </summary>
        internal void Reset(ICommunicationsContext context)
        {
            lock (_instanceLock)
            {
                if (!NotInitialised)
                {
                    try
                    {
                        // Each ReleaseBlock raises BlockReset, and OnBlockReset then sets this
                        // same array entry to null during the loop. Writing an element does not
                        // invalidate a foreach over an array, so the loop carries on.
                        foreach (IParamBlock block in _blocks)
                        {
                            if (block != null)
                            {
                                // ReleaseBlockCore deletes the block on the controller. BlockReset
                                // is raised even if that step throws, so the slot is cleared
                                // either way.
                                block.ReleaseBlock(context);
                            }
                        }
                        // Run after the per-block releases, so any controller blocks still left
                        // over are removed as well.
                        if (!PRMBLK.ExecuteDeleteAllBlocks(MPSingletons.CommandQueue, context))
                        {
                            throw new ApplicationException(StringTable.ErrBlockDeleteAll);
                        }
                    }
                    catch (ApplicationException)
                    {
                    }
                    finally
                    {
                        // Existing block objects keep their own copy of the maximum parameter
                        // count, so zeroing MaxParams does not affect them.
                        MaxParams = MaxBlocks = 0;
                        _blocks = null;
                        _supportsMultiAxesFetch = false;
                    }
                }
            }
        }

        #endregion

        #region IParamBlockHandler members

        /// <summary>
        /// Throws when the handler is not initialised. It fills the new block with items, replacing
        /// any names, and returns it. If AddBlockParams throws, the exception propagates and the
        /// ParamBlock stays in its slot, still subscribed to BlockReset.
        /// </summary>
        public IParamBlock AllocateBlock(ItemsList_t items, ICommunicationsContext context)
        {
            lock (_instanceLock)
            {
                if (NotInitialised)
                {
                    throw new ApplicationException(StringTable.ErrBlockHandlerNotInitialised);
                }

                IParamBlock newBlock = null;

                // Picks the lowest free index. For example, with slots [A, null, B, null] it
                // chooses 1.
                int blockIndex = Array.FindIndex(_blocks, b => b == null);
                if (blockIndex < 0)
                {
                    Logger.LogMessage(LogMessageType.Warning, StringTable.StrAllocatingParameterBlockWorkingInLegacyMode);
                    // The legacy block is not stored in _blocks and not subscribed to BlockReset,
                    // so any number can exist and they never affect FreeBlocks.
                    newBlock = new LegacyBlock(this);
                }
                else
                {
                    newBlock = new ParamBlock(this, blockIndex);
                    // Subscribed so that releasing the block frees its slot through OnBlockReset.
                    newBlock.BlockReset += OnBlockReset;
                    _blocks[blockIndex] = newBlock;
                    // Raised while the handler lock is still held, so a handler that reads
                    // FreeBlocks sees the new count.
                    NotifyPropertyChanged("FreeBlocks");
                }

                // Passes removeOld as true, so the new block's name list is set from items rather
                // than appended to.
                newBlock.AddBlockParams(true, items, context);

                return newBlock;
            }
        }

        #endregion

        #region IExtendedSyncRoot Members

        /// <summary>
        /// Lets callers lock on the same object as the handler's own methods and group several
        /// calls atomically.
        /// </summary>
        public object SyncRoot => _instanceLock;
        #endregion

        #region Event handlers

        /// <summary>
        /// Unsubscribes first, so a block that is reused or raises the event again does not call
        /// back a second time. Only the array reference is read under the lock; the slot is cleared
        /// outside it. Array.IndexOf finds the block by reference, so a LegacyBlock, which is never
        /// stored, is ignored. For example, when the block in slot 2 is released, blocks[2] becomes
        /// null and FreeBlocks goes up by one.
        /// </summary>
        private void OnBlockReset(IParamBlock block)
        {
            if (block != null)
            {
                block.BlockReset -= OnBlockReset;
            }
            IParamBlock[] blocks = null;
            lock (_instanceLock)
            {
                blocks = _blocks;
            }

            if (blocks != null)
            {
                int blockIndex = Array.IndexOf(blocks,block);
                if (blockIndex >= 0)
                {
                    blocks[blockIndex] = null;
                    NotifyPropertyChanged("FreeBlocks");
                }
            }
        }

        #endregion

        #region Private classes

        /// <summary>
        /// Shared state and logic for both block kinds. A null _handler marks a block that has been
        /// released. Derived classes supply the controller I/O through AddParamsCore,
        /// ReleaseBlockCore, UpdateValues and SetParamValue.
        /// </summary>
        private abstract class ParamBlockBase : IParamBlock
        {
            #region Protected fields

            /// <summary>
            /// Per-block lock, separate from the handler's lock. It guards the names, the ParamInfo
            /// arrays and the value buffer.
            /// </summary>
            protected readonly object _instanceLock = new object();

            /// <summary>
            /// Captured from the handler at construction. It bounds the number of names after
            /// ranges are expanded, and sets the length of each ParamInfo array.
            /// </summary>
            protected readonly int _maxParams;

            /// <summary>
            /// The expanded aliases in block order, so a name's position is the paramIndex used in
            /// responses. For TABLE and VR blocks they are index numbers held as strings, for
            /// example "10", "11", "12".
            /// </summary>
            protected string[] _paramNames;

            /// <summary>
            /// Keyed by axis index, with -1 for values not tied to an axis. Each array has
            /// _maxParams entries, but only the first NumParams are filled and the rest stay null.
            /// </summary>
            protected Dictionary<int, ParamInfoInt[]> _params;

            protected PRMBLK.BlockType_t _blockType;

            protected ParamBlockHandler _handler;

            /// <summary>
            /// Response buffer sized to _maxParams. It is passed by ref to the PRMBLK fetch calls,
            /// so those calls may replace it.
            /// </summary>
            protected ItemValue_t[] _values;

            #endregion

            #region Constructor

            /// <summary>
            /// Requires a non-null handler, because the maximum parameter count is read from it.
            /// </summary>
            protected ParamBlockBase(ParamBlockHandler handler)
            {
                if (handler == null)
                {
                    throw new ArgumentNullException("handler");
                }
                _handler = handler;
                _maxParams = handler.MaxParams;
                _values = new ItemValue_t[_maxParams];
                _params = new Dictionary<int,ParamInfoInt[]>();
            }

            #endregion

            #region Protected methos

            /// <summary>
            /// The delegate is copied to a local before the null check, so an unsubscribe on
            /// another thread between the check and the call cannot leave a null to invoke.
            /// </summary>
            protected void NotifyBlockUpdated()
            {
                ParamBlockUpdatedDelegate handlers = BlockUpdated;
                if (handlers != null)
                {
                    handlers(this);
                }
            }

            protected void NotifyParamUpdated(ParamInfo paramInfo)
            {
                ParamUpdatedDelegate handlers = ParamUpdated;
                if (handlers != null)
                {
                    handlers(this, paramInfo);
                }
            }

            protected void NotifyBlockReset()
            {
                ParamBlockResetDelegate handlers = BlockReset;
                if (handlers != null)
                {
                    handlers(this);
                }
            }

            #endregion

            #region IParamBlock members

            /// <summary>
            /// Counts the expanded names. It is 0 before any parameters are added.
            /// </summary>
            public int NumParams { get { return _paramNames != null ? _paramNames.Length : 0; } }

            public PRMBLK.BlockType_t BlockType { get { return _blockType; } }

            /// <summary>
            /// Returns the live name array without copying it, and null while the block has no
            /// parameters.
            /// </summary>
            public IEnumerable<string> Aliases { get { return _paramNames; } }

            /// <summary>
            /// Validates the input, expands TABLE and VR ranges, then replaces or appends the names
            /// and hands the original items to AddParamsCore. Example: for a TABLE block, names
            /// {"10..12","20"} expand to "10","11","12","20", so NumParams becomes 4. Appending
            /// those to 3 existing TABLE names with a maximum of 6 gives 7, which throws.
            /// </summary>
            public void AddBlockParams(bool removeOld, ItemsList_t items, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_handler == null)
                    {
                        throw new ApplicationException(StringTable.StrBlockNotInitializedOrAlreadyReset);
                    }
                    string[] newParamNames = items.names;
                    // CalcNumParams expands ranges according to the block's current type, not the
                    // type of the incoming items. The count is checked again once the new names
                    // have been expanded.
                    if (newParamNames == null || newParamNames.Length == 0 ||
                        CalcNumParams(newParamNames) + (removeOld ? 0 : NumParams) > _maxParams)
                    {
                        throw new ApplicationException(StringTable.ErrNoneOrInvalidParams);
                    }
                    PRMBLK.BlockType_t blockType = items.blockType;
                    bool emptyBlock = NumParams == 0;

                    // Appending needs the same block type. Replacing, or adding to an empty block,
                    // may change the type.
                    if (!removeOld && !emptyBlock && blockType != _blockType)
                    {
                        throw new ApplicationException(StringTable.ErrBlockParamType);
                    }

                    if (blockType == PRMBLK.BlockType_t.TABLE || blockType == PRMBLK.BlockType_t.VR)
                    {
                        List<string> tableIndices = new List<string>();
                        foreach (string idxString in newParamNames)
                        {
                            // The split drops empty pieces, so "5..7" gives ["5","7"]. "5.." gives
                            // a single piece, so it takes the single-index branch, and parsing the
                            // whole string "5.." there fails and throws. A reversed range such as
                            // "7..5" adds no indices.
                            string[] range = idxString.Split(_dotsSeparator, StringSplitOptions.RemoveEmptyEntries);
                            if (range.Length == 2)
                            {
                                int firstIndex, secondIndex;
                                if (int.TryParse(range[0], out firstIndex) && int.TryParse(range[1], out secondIndex))
                                {
                                    for (int idx = firstIndex; idx <= secondIndex; idx++)
                                    {
                                        // Each index is written back with ToString, so "007" is
                                        // stored as "7".
                                        tableIndices.Add(idx.ToString());
                                    }
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format(StringTable.ErrInvalidBlockParamRange, idxString, _blockType));
                                }
                            }
                            else
                            {
                                int idx;
                                if (int.TryParse(idxString, out idx))
                                {
                                    tableIndices.Add(idx.ToString());
                                }
                                else
                                {
                                    throw new ApplicationException(string.Format(StringTable.ErrInvalidBlockParamIndex, idxString, _blockType));
                                }
                            }
                        }
                        newParamNames = tableIndices.ToArray();
                    }

                    // Second limit check on the expanded count, which for TABLE and VR can be
                    // larger than the count of names given.
                    if (newParamNames.Length + (removeOld ? 0 : NumParams) > _maxParams)
                    {
                        throw new ApplicationException(StringTable.ErrNoneOrInvalidParams);
                    }

                    if (removeOld || emptyBlock)
                    {
                        _blockType = blockType;
                        _paramNames = newParamNames;
                    }
                    else
                    {
                        // Grows the array and copies the new names to its tail. For example, 3 old
                        // names plus 2 new ones give length 5, with the new names at positions 3
                        // and 4.
                        Array.Resize<string>(ref _paramNames, _paramNames.Length + newParamNames.Length);
                        Array.Copy(newParamNames, 0, _paramNames, _paramNames.Length - newParamNames.Length, newParamNames.Length);
                    }
                    // Cleared so that each axis's ParamInfo array is rebuilt from the new names on
                    // its next fetch. Until then, GetParamInfo and GetParamInfos return null.
                    _params.Clear();
                    // Receives the original items, ranges included, not the expanded names. The
                    // local names and the cleared _params are already in their new state when it
                    // runs, so a throw from it leaves them that way.
                    AddParamsCore(removeOld, items, context);
                }
            }

            /// <summary>
            /// A second call does nothing, because _handler is null by then. The finally block
            /// raises BlockReset and detaches the handler even when ReleaseBlockCore throws, and
            /// the exception then reaches the caller.
            /// </summary>
            public void ReleaseBlock(ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_handler != null)
                    {
                        try
                        {
                            ReleaseBlockCore(context);
                        }
                        finally
                        {
                            NotifyBlockReset();
                            _handler = null;
                        }
                    }
                }
            }

            public abstract void UpdateValues(bool allValues, ICommunicationsContext context);

            public abstract void UpdateValues(bool allValues, int axisIndex, ICommunicationsContext context);

            public abstract void UpdateValues(bool allValues, int[] axisIndices, ICommunicationsContext context);

            public abstract bool SetParamValue(string paramAlias, string value, SymbolType_t valueType, int axisIndex, ICommunicationsContext context);

            /// <summary>
            /// Matches the alias case-insensitively within one axis's array. It returns null when
            /// that axis has not been fetched since the names last changed, or when the alias is
            /// not found.
            /// </summary>
            public ParamInfo GetParamInfo(string paramAlias, int axisIndex)
            {
                lock (_instanceLock)
                {
                    return _params.ContainsKey(axisIndex)
                        ? _params[axisIndex].FirstOrDefault(pi => pi != null && string.Equals(pi.Alias,paramAlias,StringComparison.OrdinalIgnoreCase))
                        : null;
                }
            }

            /// <summary>
            /// Returns the live array, including the null entries past NumParams. The lock only
            /// covers fetching the reference, and later fetches update the same ParamInfo objects.
            /// </summary>
            public IEnumerable<ParamInfo> GetParamInfos(int axisIndex)
            {
                lock (_instanceLock)
                {
                    return _params.ContainsKey(axisIndex) ? _params[axisIndex] : null;
                }
            }

            public event ParamBlockUpdatedDelegate BlockUpdated;

            public event ParamUpdatedDelegate ParamUpdated;

            /// <summary>
            /// Raised by ReleaseBlock. The handler subscribes to it so the block's slot is freed.
            /// </summary>
            public event ParamBlockResetDelegate BlockReset;

            #endregion

            /// <summary>
            /// For an axis already seen, it clears every Changed flag and keeps the same objects,
            /// so values from earlier fetches stay in place. For a new axis, it creates an array of
            /// _maxParams entries and fills the first NumParams with infos named in block order.
            /// ParamBlock calls it under the block lock; the legacy fetch calls it under the
            /// command cache lock.
            /// </summary>
            protected ParamInfoInt[] ResetParamInfos(int axisIndex)
            {
                ParamInfoInt[] bpis;
                if (_params.ContainsKey(axisIndex))
                {
                    bpis = _params[axisIndex];
                    foreach (ParamInfoInt bpi in bpis)
                    {
                        if (bpi != null)
                        {
                            bpi.ResetChangeFlag();
                        }
                    }
                }
                else
                {
                    _params[axisIndex] = bpis = new ParamInfoInt[_maxParams];

                    for (int idx = 0; idx < NumParams; idx++)
                    {
                        bpis[idx] = new ParamInfoInt(_paramNames[idx], axisIndex);
                    }
                }
                return bpis;
            }

            protected abstract void AddParamsCore(bool removeOld, ItemsList_t items, ICommunicationsContext context);

            protected abstract void ReleaseBlockCore(ICommunicationsContext context);

            /// <summary>
            /// Counts the items the names expand to. For VR and TABLE blocks, each "a..b" range
            /// adds b - a + 1 and each plain index adds 1, so {"1..3","8"} counts 4. A piece that
            /// does not parse throws. For other block types it returns the number of names.
            /// </summary>
            protected int CalcNumParams(params string[] paramNames)
            {
                if (paramNames == null)
                {
                    return 0;
                }
                switch (_blockType)
                {
                case PRMBLK.BlockType_t.VR:
                case PRMBLK.BlockType_t.TABLE:
                {
                    // Need to mess about with table items to work out the real number (i.e. taking into consideration ranges)
                    if (paramNames.Length == 0)
                    {
                        return 0;
                    }
                    int numParams = 0;
                    foreach (string numberOrRangeString in paramNames)
                    {
                        string[] range = numberOrRangeString.Split(_dotsSeparator,StringSplitOptions.RemoveEmptyEntries);
                        if (range.Length == 2)
                        {
                            int firstIndex, secondIndex;
                            if (int.TryParse(range[0], out firstIndex) && int.TryParse(range[1],out secondIndex))
                            {
                                numParams += secondIndex - firstIndex + 1;
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(StringTable.ErrInvalidBlockParamRange, numberOrRangeString, _blockType));
                            }
                        }
                        else
                        {
                            int idx;
                            if (int.TryParse(numberOrRangeString, out idx))
                            {
                                numParams++;
                            }
                            else
                            {
                                throw new ApplicationException(string.Format(StringTable.ErrInvalidBlockParamIndex, numberOrRangeString, _blockType));
                            }
                        }
                    }
                    return numParams;
                }
                default:
                    return paramNames.Length;
                }
            }

            /// <summary>
            /// Separator between the first and last index of a range, as in "1..3".
            /// </summary>
            protected static readonly string[] _dotsSeparator = new string[] { ".." };
        }

        /// <summary>
        /// Block that maps onto controller block _blockIndex and uses the PRMBLK commands to define
        /// the block, read it and write to it.
        /// </summary>
        private class ParamBlock : ParamBlockBase
        {
            private readonly int _blockIndex;

            private bool _supportsMultiAxesFetch;

            public ParamBlock(ParamBlockHandler handler, int blockIndex)
            :base(handler)
            {
                _blockIndex = blockIndex;
                _supportsMultiAxesFetch = handler._supportsMultiAxesFetch;
            }

            /// <summary>
            /// Sends the items to the controller block. The append flag is the inverse of
            /// removeOld, so the controller's definition follows the local name list. The format
            /// string is joined with the context error text first, and then the block index fills
            /// its placeholder.
            /// </summary>
            protected override void AddParamsCore(bool removeOld, ItemsList_t items, ICommunicationsContext context)
            {
                if (!PRMBLK.ExecuteSetItems(MPSingletons.CommandQueue, _blockIndex, items, !removeOld, context))
                {
                    throw new ApplicationException(string.Format(StringTable.ErrCreateBlockDef + " " + context.Error.ErrorString, _blockIndex));
                }
            }

            /// <summary>
            /// Deletes this block's definition on the controller. A failure throws, and
            /// ReleaseBlock still raises BlockReset.
            /// </summary>
            protected override void ReleaseBlockCore(ICommunicationsContext context)
            {
                if (!PRMBLK.ExecuteDeleteBlock(MPSingletons.CommandQueue, _blockIndex, context))
                {
                    throw new ApplicationException(string.Format(StringTable.ErrFailedToResetDefBlock + " " + context.Error.ErrorString, _blockIndex));
                }
            }

            #region IParamBlock members

            public override void UpdateValues(bool allValues, ICommunicationsContext context)
            {
                UpdateValuesNoAxis(allValues, context);
            }

            public override void UpdateValues(bool allValues, int axisIndex, ICommunicationsContext context)
            {
                UpdateValuesForAxis(allValues, axisIndex, context);
            }

            /// <summary>
            /// A null or empty array, or a single negative index, reads the values that are not
            /// tied to an axis. A single index reads one axis, and several indices use the
            /// multi-axis path.
            /// </summary>
            public override void UpdateValues(bool allValues, int[] axisIndices, ICommunicationsContext context)
            {
                if (axisIndices == null || axisIndices.Length == 0 || (axisIndices.Length == 1 && axisIndices[0] < 0))
                {
                    UpdateValuesNoAxis(allValues, context);
                }
                else if (axisIndices.Length == 1)
                {
                    UpdateValuesForAxis(allValues, axisIndices[0], context);
                }
                else
                {
                    UpdateValuesForAxes(allValues, axisIndices, context);
                }
            }

            /// <summary>
            /// Returns false without a fetch when the block is released or empty. Only the first
            /// numItems buffer entries are read, where numItems is the count of entries with a
            /// non-negative paramIndex. Example: with NumParams 3 and a response of [p0, p2, -1,
            /// ...], infos 0 and 2 are updated and marked changed, while info 1 keeps its old value
            /// with Changed false.
            /// </summary>
            private bool UpdateValuesNoAxis(bool allValues, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_handler == null)
                    {
                        return false;
                    }
                    if (NumParams == 0)
                    {
                        return false;
                    }
                    if (!PRMBLK.ExecuteGetValues(MPSingletons.CommandQueue, _blockIndex, allValues, ref _values, context) || _values == null)
                    {
                        throw new ApplicationException(string.Format(StringTable.ErrBlockGetParamValues + " " + context.Error.ErrorString, _blockIndex));
                    }
                    bool paramsChanged = false;

                    int numItems = _values.Count(v => v.paramIndex >= 0);

                    ParamInfoInt[] pinfos = ResetParamInfos(-1);
                    for (int idx = 0; idx < numItems; idx++)
                    {
                        ItemValue_t v = _values[idx];
                        int paramIndex = v.paramIndex;
                        // A paramIndex outside the current name list aborts the whole update with
                        // an exception. Infos handled before it stay updated, and their
                        // ParamUpdated events have already been raised.
                        if (paramIndex < 0 || paramIndex >= NumParams)
                        {
                            throw new ApplicationException(string.Format(StringTable.ErrBlockInvalidParamIndexInResponse, paramIndex, _blockIndex));
                        }

                        ParamInfoInt pinfo = pinfos[paramIndex];
                        pinfo.ChangeValue(v);
                        NotifyParamUpdated(pinfo);

                        paramsChanged = true;
                    }
                    if (paramsChanged)
                    {
                        // BlockUpdated is raised once after all ParamUpdated events, and only when
                        // at least one value arrived.
                        NotifyBlockUpdated();
                    }

                    return paramsChanged;
                }
            }

            /// <summary>
            /// Same flow as the fetch without an axis, but it uses the per-axis command with a
            /// single axis and stores the values under that axis. Every entry must carry the
            /// requested axis index, or the update aborts with an exception.
            /// </summary>
            private bool UpdateValuesForAxis(bool allValues, int axisIndex, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_handler == null)
                    {
                        return false;
                    }
                    if (NumParams == 0)
                    {
                        return false;
                    }
                    if (!PRMBLK.ExecuteGetValuesForAxes(MPSingletons.CommandQueue, _blockIndex, allValues, ref _values, context, new int[] { axisIndex }) || _values == null)
                    {
                        throw new ApplicationException(string.Format(StringTable.ErrBlockGetParamValues_0_1_, _blockIndex, context.Error.ErrorString));
                    }
                    bool paramsChanged = false;

                    int numItems = _values.Count(v => v.paramIndex >= 0);

                    ParamInfoInt[] pinfos = ResetParamInfos(axisIndex);
                    for (int idx = 0; idx < numItems; idx++)
                    {
                        ItemValue_t v = _values[idx];
                        int paramIndex = v.paramIndex;
                        if (paramIndex < 0 || paramIndex >= NumParams)
                        {
                            throw new ApplicationException(string.Format(StringTable.ErrBlockInvalidParamIndexInResponse,paramIndex, _blockIndex));
                        }
                        if (v.axisIndex != axisIndex)
                        {
                            throw new ApplicationException(string.Format(StringTable.ErrBlockInvalidAxisIndexInResponse, axisIndex, _blockIndex));
                        }
                        ParamInfoInt pinfo = pinfos[paramIndex];
                        pinfo.ChangeValue(v);
                        NotifyParamUpdated(pinfo);

                        paramsChanged = true;
                    }
                    if (paramsChanged)
                    {
                        NotifyBlockUpdated();
                    }

                    return paramsChanged;
                }
            }

            /// <summary>
            /// With multi-axis fetch supported and more than one axis, one request covers every
            /// axis: the infos for each axis are reset first, so every entry can be routed by its
            /// own axis index, and BlockUpdated is raised once. Otherwise each axis is fetched on
            /// its own.
            /// </summary>
            private bool UpdateValuesForAxes(bool allValues, int[] axisIndices, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    if (_handler == null)
                    {
                        return false;
                    }
                    if (NumParams == 0)
                    {
                        return false;
                    }
                    if (axisIndices == null || axisIndices.Length == 0)
                    {
                        return false;
                    }

                    bool paramsChanged = false;
                    if (_supportsMultiAxesFetch && axisIndices.Length > 1)
                    {
                        if (!PRMBLK.ExecuteGetValuesForAxes(MPSingletons.CommandQueue, _blockIndex, allValues, ref _values, context, axisIndices)|| _values == null)
                        {
                            throw new ApplicationException(string.Format(StringTable.ErrBlockGetParamValues + " " + context.Error.ErrorString, _blockIndex));
                        }
                        foreach (int axisIndex in axisIndices)
                        {
                            ResetParamInfos(axisIndex);
                        }

                        int numItems = _values.Count(v => v.paramIndex >= 0);
                       
                        for (int idx = 0; idx < numItems; idx++)
                        {
                            ItemValue_t v = _values[idx];
                            int paramIndex = v.paramIndex;
                            if (paramIndex < 0 || paramIndex >= NumParams)
                            {
                                throw new ApplicationException(string.Format(StringTable.ErrBlockInvalidParamIndexInResponse, paramIndex, _blockIndex));
                            }
                            int axisIndex = v.axisIndex;
                            // An entry for an axis that was not requested aborts the update,
                            // because no array was prepared for it.
                            if (!axisIndices.Contains(axisIndex))
                            {
                                throw new ApplicationException(string.Format(StringTable.ErrBlockInvalidAxisIndexInResponse, axisIndex, _blockIndex));
                            }
                            ParamInfoInt pinfo = _params[axisIndex][paramIndex];
                            if (pinfo != null)
                            {
                                pinfo.ChangeValue(v);
                                NotifyParamUpdated(pinfo);

                                paramsChanged = true;
                            }
                        }
                        if (paramsChanged)
                        {
                            NotifyBlockUpdated();
                        }
                    }
                    else
                    {
                        foreach (int axisIndex in axisIndices)
                        {
                            // Each per-axis call takes the same lock again on this thread and
                            // raises its own BlockUpdated. The result is true if any axis received
                            // values.
                            paramsChanged |= UpdateValuesForAxis(allValues, axisIndex, context);
                        }
                    }

                    return paramsChanged;
                }
            }

            /// <summary>
            /// The parameter index is found with a case-sensitive exact match, unlike GetParamInfo.
            /// An alias not in the list gives -1 in the item. Local ParamInfo values are not
            /// changed; they update on the next fetch.
            /// </summary>
            public override bool SetParamValue(string paramAlias, string newValue, SymbolType_t valueType, int axisIndex, ICommunicationsContext context)
            {
                lock (_instanceLock)
                {
                    int paramIndex = Array.IndexOf(_paramNames, paramAlias);
                    ItemValue_t iv = new ItemValue_t
                    {
                        paramIndex = paramIndex,
                        axisIndex = axisIndex,
                        type = valueType,
                        value = newValue
                    };
                    // A non-negative axis index uses the per-axis write, and a negative one writes
                    // the value without an axis.
                    return axisIndex >= 0
                        ? PRMBLK.ExecuteSetValueForAxis(MPSingletons.CommandQueue, _blockIndex, iv, context)
                        : PRMBLK.ExecuteSetValue(MPSingletons.CommandQueue, _blockIndex, iv, context);
                }
            }

            #endregion
        }

        /// <summary>
        /// Block used when every controller slot is taken. It holds no controller block and instead
        /// builds text query and assignment commands through a MultiGetCommand chosen by block
        /// type. The allValues argument is ignored, so every fetch reads all parameters.
        /// </summary>
        private class LegacyBlock : ParamBlockBase
        {
            #region Private MultiGetCommand class hierarchy

            /// <summary>
            /// Builds, caches and runs batched text queries for one block type. Each parameter's
            /// query is appended to a command until the command length limit is reached. Each reply
            /// is split on commas and the pieces are assigned to the parameters in order.
            /// </summary>
            private abstract class MultiGetCommand : Command
            {
                private readonly char[] _resultSparators = new char[] { ',' };

                /// <summary>
                /// Once a command reaches this length, the query that pushed it over starts the
                /// next command.
                /// </summary>
                private const int _maxCommandSize = 80;

                /// <summary>
                /// Keyed by axis index, with -1 for no axis. It is cleared whenever the block's
                /// parameters change, so the commands are rebuilt from the current names.
                /// </summary>
                private Dictionary<int, List<string>> _cachedGetCommands = new Dictionary<int, List<string>>();

                protected LegacyBlock _block;

                protected StringBuilder _commandBuilder = new StringBuilder(_maxCommandSize);

                public MultiGetCommand(LegacyBlock block)
                {
                    _block = block;
                }

                /// <summary>
                /// Runs under the cache lock. paramIndex carries across commands, so the values
                /// from the second command continue where the first stopped. The last piece of each
                /// split reply is skipped: "1.5,2," splits into ["1.5","2",""] and gives two
                /// values. BlockUpdated is not raised here.
                /// </summary>
                public void ExecuteGetValues(int axisIndex, ICommunicationsContext context)
                {
                    lock (_cachedGetCommands)
                    {
                        ParamInfoInt[] pinfos = _block.ResetParamInfos(axisIndex);

                        UpdateGetCommands(axisIndex);
                        ItemValue_t iv = new ItemValue_t();
                        iv.axisIndex = axisIndex;

                        string resultString = null;
                        int paramIndex = 0;
                        int numParams = _block._paramNames.Length;
                        foreach (string cmd in _cachedGetCommands[axisIndex])
                        {
                            if (!Execute(MPSingletons.CommandQueue, cmd, out resultString, context))
                            {
                                throw new ApplicationException(StringTable.StrLegacyParameterBlockHandlerFailedToFetchValues);
                            }

                            string[] newValues = resultString.Split(_resultSparators);

                            // Stops when either the reply pieces or the names run out, so extra
                            // pieces are ignored and missing ones leave the later infos unchanged,
                            // with Changed false.
                            for (int numUpdatedValues = newValues.Length - 1, newValuesIndex = 0; newValuesIndex < numUpdatedValues && paramIndex < numParams; newValuesIndex++, paramIndex++)
                            {
                                ParamInfoInt pinfo = pinfos[paramIndex];
                                iv.value = ProcessValue(paramIndex, newValues[newValuesIndex]);
                                iv.type = GetValueType(paramIndex);
                                pinfo.ChangeValue(iv);
                                _block.NotifyParamUpdated(pinfo);
                            }
                        }
                    }
                }

                /// <summary>
                /// With no names, the axis gets an empty command list, so a fetch sends nothing.
                /// Otherwise commands are built only when the list is missing or empty, which is
                /// the state after ResetCache.
                /// </summary>
                private void UpdateGetCommands(int axisIndex)
                {
                    if (_block._paramNames == null || _block._paramNames.Length == 0)
                    {
                        if (_cachedGetCommands.ContainsKey(axisIndex))
                        {
                            _cachedGetCommands[axisIndex].Clear();
                        }
                        else
                        {
                            _cachedGetCommands[axisIndex] = new List<string>();
                        }
                    }
                    else
                    {
                        // Create or fetch cached commands if not present or cached array was reset (cache count is 0)
                        List<string> listGetCommands = null;
                        if (!_cachedGetCommands.TryGetValue(axisIndex, out listGetCommands))
                        {
                            listGetCommands = _cachedGetCommands[axisIndex] = new List<string>();
                        }

                        if (listGetCommands.Count == 0)
                        {
                            CreateGetCommands(listGetCommands, axisIndex);
                        }
                    }
                }

                /// <summary>
                /// Each parameter adds "?", its query and a separator. When the command reaches the
                /// limit and holds earlier queries, it is cut back to before this query and
                /// paramIndex is stepped back, so the query is added to the next command. Example:
                /// with 30-character queries, the first two make 60 and the third makes 90, so a
                /// two-query command is emitted and the third query starts the next command. A
                /// single query longer than the limit becomes its own command.
                /// </summary>
                private void CreateGetCommands(List<string> listGetCommands, int axisIndex)
                {
                    listGetCommands.Clear();
                    _commandBuilder.Length = 0;

                    int numParams = _block._paramNames == null ? 0 : _block._paramNames.Length;
                    for (int paramIndex = 0; paramIndex < numParams; paramIndex++)
                    {
                        int lastCmdIndex = _commandBuilder.Length;
                        _commandBuilder.Append('?');
                        AppendGetCommand(paramIndex, axisIndex);
                        _commandBuilder.Append(";\",\";:");

                        if (_commandBuilder.Length >= _maxCommandSize)
                        {
                            if (lastCmdIndex > 0)
                            {
                                _commandBuilder.Length = lastCmdIndex;
                                paramIndex--;
                            }
                            listGetCommands.Add(_commandBuilder.ToString());
                            _commandBuilder.Length = 0;
                        }
                    }

                    // Emits the last, partly filled command.
                    if (_commandBuilder.Length > 0)
                    {
                        listGetCommands.Add(_commandBuilder.ToString());
                        _commandBuilder.Length = 0;
                    }
                }

                protected abstract void AppendGetCommand(int paramIndex, int axisIndex);

                /// <summary>
                /// Does nothing by default. The Locals command overrides it to check the program
                /// and process and to read each variable's type.
                /// </summary>
                public virtual void Init(ItemsList_t items, ICommunicationsContext context)
                {
                }

                public abstract PRMBLK.BlockType_t BlockType { get; }

                /// <summary>
                /// Takes the same lock as the fetch, so it cannot clear the cache while a fetch is
                /// reading it.
                /// </summary>
                public void ResetCache()
                {
                    lock (_cachedGetCommands)
                    {
                        _cachedGetCommands.Clear();
                    }
                }

                /// <summary>
                /// Returns the reply text as is. The Locals command overrides it.
                /// </summary>
                protected virtual string ProcessValue(int paramIndex, string value)
                {
                    return value;
                }

                /// <summary>
                /// Every value is reported as SCALAR unless a subclass supplies per-parameter
                /// types.
                /// </summary>
                protected virtual SymbolType_t GetValueType(int paramIndex)
                {
                    return SymbolType_t.SCALAR;
                }

                /// <summary>
                /// Only aliases in the name list are written, using a case-sensitive match.
                /// Otherwise it returns false without sending anything. The result is that of the
                /// command execution.
                /// </summary>
                internal bool ExecuteSetValue(string paramAlias, string value, SymbolType_t valueType, int axisIndex, ICommunicationsContext context)
                {
                    if (_block._paramNames.Contains(paramAlias))
                    {
                        string commandString = this.CreateSetCommand(paramAlias, value, valueType, axisIndex);
                        return Execute(MPSingletons.CommandQueue, commandString, context);
                    }
                    else
                    {
                        return false;
                    }
                }

                protected abstract string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex);
            }

            private class MultiGetCommandAxis : MultiGetCommand
            {
                public MultiGetCommandAxis(LegacyBlock block)
                : base(block)
                {
                }

                /// <summary>
                /// With parameter "X" on axis 2, this appends "X AXIS(2)".
                /// </summary>
                protected override void AppendGetCommand(int paramIndex, int axisIndex)
                {
                    _commandBuilder.AppendFormat("{0} AXIS({1})", _block._paramNames[paramIndex], axisIndex);
                }

                protected override string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex)
                {
                    // With parameter "X" on axis 2 and value 5, this gives "X AXIS(2) = 5".
                    return string.Format("{0} AXIS({1}) = {2}", paramAlias, axisIndex, value);
                }

                public override PRMBLK.BlockType_t BlockType
                {
                    get { return PRMBLK.BlockType_t.Axis; }
                }
            }

            private class MultiGetCommandVR : MultiGetCommand
            {
                public MultiGetCommandVR(LegacyBlock block)
                    : base(block)
                {
                }

                protected override void AppendGetCommand(int paramIndex, int axisIndex)
                {
                    // The name is an index string, so "7" appends "VR(7)". The axis index is
                    // ignored.
                    _commandBuilder.AppendFormat("VR({0})", _block._paramNames[paramIndex]);
                }

                protected override string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex)
                {
                    // With index "7" and value 3, this gives "VR(7) = 3".
                    return string.Format("VR({0}) = {1}", paramAlias, value);
                }

                public override PRMBLK.BlockType_t BlockType
                {
                    get { return PRMBLK.BlockType_t.VR; }
                }
            }

            private class MultiGetCommandTABLE : MultiGetCommand
            {
                public MultiGetCommandTABLE(LegacyBlock block)
                    : base(block)
                {
                }

                protected override void AppendGetCommand(int paramIndex, int axisIndex)
                {
                    // With index "7", this appends "TABLE(7)". The axis is ignored.
                    _commandBuilder.AppendFormat("TABLE({0})", _block._paramNames[paramIndex]);
                }

                protected override string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex)
                {
                    // Unlike the other types, the value is placed inside the parentheses, so index
                    // "7" and value 3 give "TABLE(7,3)".
                    return string.Format("TABLE({0},{1})", paramAlias, value);
                }

                public override PRMBLK.BlockType_t BlockType
                {
                    get { return PRMBLK.BlockType_t.TABLE; }
                }
            }

            private class MultiGetCommandSystem : MultiGetCommand
            {
                public MultiGetCommandSystem(LegacyBlock block)
                    : base(block)
                {
                }

                protected override void AppendGetCommand(int paramIndex, int axisIndex)
                {
                    // Appends the bare name. The axis is ignored.
                    _commandBuilder.AppendFormat("{0}", _block._paramNames[paramIndex]);
                }

                protected override string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex)
                {
                    // With parameter "X" and value 5, this gives "X = 5".
                    return string.Format("{0} = {1}", paramAlias, value);
                }

                public override PRMBLK.BlockType_t BlockType
                {
                    get { return PRMBLK.BlockType_t.System; }
                }
            }

            private class MultiGetCommandLocals : MultiGetCommand
            {
                /// <summary>
                /// The program name and process number come from the items that created this
                /// command. Init throws if later items name a different program or process.
                /// </summary>
                private string _progName;

                private int _procNum;

                /// <summary>
                /// One type per parameter in block order, filled by Init. A failed lookup is stored
                /// as (SymbolType_t)(-1).
                /// </summary>
                private SymbolType_t[] _varTypes;

                public MultiGetCommandLocals(LegacyBlock block, string progName, int procNum)
                    : base(block)
                {
                    _progName = progName;
                    _procNum = procNum;
                }

                protected override string ProcessValue(int paramIndex, string value)
                {
                    // Drops the first character of SCALAR replies and leaves other types
                    // unchanged. A type stored as -1 is not SCALAR, so its reply is kept as is.
                    return _varTypes[paramIndex] != SymbolType_t.SCALAR ? value : value.Substring(1);
                }

                protected override SymbolType_t GetValueType(int paramIndex)
                {
                    return _varTypes[paramIndex];
                }

                protected override void AppendGetCommand(int paramIndex, int axisIndex)
                {
                    // Names are lowercased before being sent. The third argument is 5 for STRING
                    // variables and 3 otherwise, including failed lookups. The PROC suffix is
                    // added only when the process number is non-negative.
                    _commandBuilder.AppendFormat(_procNum < 0 ? "LOOKUP(\"{0}\",\"{1}\",{2})" : "LOOKUP(\"{0}\",\"{1}\",{2}) PROC({3})",
                        _progName,
                        _block._paramNames[paramIndex].ToLowerInvariant(),
                        _varTypes[paramIndex] == SymbolType_t.STRING ? 5 : 3,
                        _procNum);
                }

                protected override string CreateSetCommand(string paramAlias, string value, SymbolType_t valueType, int axisIndex)
                {
                    // STRING values are wrapped in quotes. The value fills placeholder {3} and the
                    // process number fills {2}, so the variant without PROC skips {2}.
                    return string.Format(_procNum < 0
                        ? (valueType == SymbolType_t.STRING ? "LOOKUP(\"{0}\",\"{1}\") = \"{3}\"" : "LOOKUP(\"{0}\",\"{1}\") = {3}")
                        : (valueType == SymbolType_t.STRING ? "LOOKUP(\"{0}\",\"{1}\") PROC({2}) = \"{3}\"" : "LOOKUP(\"{0}\",\"{1}\") PROC({2}) = {3}"),
                        _progName,
                        paramAlias.ToLowerInvariant(),
                        _procNum,
                        value);
                }

                public override PRMBLK.BlockType_t BlockType
                {
                    get { return PRMBLK.BlockType_t.Locals; }
                }

                /// <summary>
                /// When this object has just been created from the same items, the check passes.
                /// When it is reused for the same block type, it rejects items from another program
                /// or process. Types are then read for the whole current name list, so appended
                /// names are covered too.
                /// </summary>
                public override void Init(ItemsList_t items, ICommunicationsContext context)
                {
                    if (_procNum != items.processNumber || _progName != items.programName)
                    {
                        throw new ApplicationException(StringTable.StrAtemptedToAddParametersFromDifferentProgramOrProcessToExistingBlock);
                    }
                    int numVars = _block._paramNames.Length;
                    if (numVars > 0)
                    {
                        _varTypes = new SymbolType_t[numVars];
                        int dataType;
                        for (int varIndex = 0; varIndex < numVars; varIndex++)
                        {
                            // A failed lookup is logged and stored as -1, and initialisation
                            // continues with the next variable.
                            if (!LOOKUP.ExecuteGetVariableData(MPSingletons.CommandQueue, _progName, _block._paramNames[varIndex].ToLowerInvariant(), out dataType, out _varTypes[varIndex], context))
                            {
                                _varTypes[varIndex] = (SymbolType_t)(-1);
                                Logger.LogMessage(LogMessageType.Error, StringTable.StrLegacyBlockFailedToGetVariableType_ + context.Error.ErrorString);
                            }
                        }
                    }
                    else
                    {
                        _varTypes = null;
                    }
                }
            }

            #endregion

            #region Private members

            /// <summary>
            /// Null until the first AddParamsCore. It is replaced only when the block type changes.
            /// </summary>
            private MultiGetCommand _mgc;

            #endregion

            public LegacyBlock(ParamBlockHandler handler)
            :base(handler)
            {
            }

            /// <summary>
            /// Creates a command object for the block type, or keeps the existing one when the type
            /// is the same. Block types with no legacy form throw. The cache is cleared before
            /// Init, so the next fetch builds its commands from the updated names.
            /// </summary>
            protected override void AddParamsCore(bool removeOld, ItemsList_t items, ICommunicationsContext context)
            {
                if (_mgc == null || _mgc.BlockType != items.blockType)
                {
                    switch (items.blockType)
                    {
                    case PRMBLK.BlockType_t.Axis:
                        _mgc = new MultiGetCommandAxis(this);
                        break;
                    case PRMBLK.BlockType_t.VR:
                        _mgc = new MultiGetCommandVR(this);
                        break;
                    case PRMBLK.BlockType_t.TABLE:
                        _mgc = new MultiGetCommandTABLE(this);
                        break;
                    case PRMBLK.BlockType_t.System:
                        _mgc = new MultiGetCommandSystem(this);
                        break;
                    case PRMBLK.BlockType_t.Locals:
                        _mgc = new MultiGetCommandLocals(this, items.programName, items.processNumber);
                        break;
                    default:
                        throw new ApplicationException(StringTable.StrUnsupportedBlockTypeInLegacyMode);
                    }
                }
                else if (_mgc.BlockType != items.blockType)
                {
                    throw new ApplicationException(StringTable.StrAddingParametersToDifferentBlockType);
                }

                _mgc.ResetCache();
                _mgc.Init(items, context);
            }

            /// <summary>
            /// No controller resources are held, so releasing only raises BlockReset through the
            /// base class.
            /// </summary>
            protected override void ReleaseBlockCore(ICommunicationsContext context)
            {
            }

            #region IParamBlock members

            /// <summary>
            /// Reads the values not tied to an axis. Unlike the array overload, this raises
            /// ParamUpdated for each value but not BlockUpdated.
            /// </summary>
            public override void UpdateValues(bool allValues, ICommunicationsContext context)
            {
                UpdateValuesForAxis(context, -1);
            }

            /// <summary>
            /// Reads one axis, raising ParamUpdated for each value but not BlockUpdated.
            /// </summary>
            public override void UpdateValues(bool allValues, int axisIndex, ICommunicationsContext context)
            {
                UpdateValuesForAxis(context, axisIndex);
            }

            /// <summary>
            /// Each axis is fetched with its own set of commands. BlockUpdated is raised once at
            /// the end, even if no values arrived.
            /// </summary>
            public override void UpdateValues(bool allValues, int[] axisIndices, ICommunicationsContext context)
            {
                if (axisIndices == null || axisIndices.Length == 0 || (axisIndices.Length == 1 && axisIndices[0] < 0))
                {
                    UpdateValuesForAxis(context, -1); 
                }
                else
                {
                    foreach (int axisIndex in axisIndices)
                    {
                        UpdateValuesForAxis(context, axisIndex);
                    }
                }
                NotifyBlockUpdated();
            }

            private void UpdateValuesForAxis(ICommunicationsContext context, int axisIndex)
            {
                _mgc.ExecuteGetValues(axisIndex, context);
            }

            /// <summary>
            /// Hands the write to the command object, which returns false for an alias that is not
            /// in the block.
            /// </summary>
            public override bool SetParamValue(string paramAlias, string value, SymbolType_t valueType, int axisIndex, ICommunicationsContext context)
            {
                return _mgc.ExecuteSetValue(paramAlias, value, valueType, axisIndex, context);
            }

            #endregion
        }

        #endregion
    }
}
