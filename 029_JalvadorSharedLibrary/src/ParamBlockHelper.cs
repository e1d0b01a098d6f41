/*
 * Wraps one parameter block, allocated from a handler for a single communications context. The
 * constructor allocates the block and subscribes the optional callbacks. The UpdateValues
 * overloads and GetValue forward to the block along with the stored context, and Dispose releases
 * it. When the block raises BlockReset, the subscriptions are dropped and Block becomes null, so
 * UpdateValues and GetValue must not be called after a reset.
 */
using System;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.PRMBLK;

namespace Jalvador.SharedLibrary
{
    public class ParamBlockHelper : IDisposable
    {
        public ICommunicationsContext Context { get; private set; }
        public IParamBlock Block { get; private set; }

        #region Event handling
        private Action<IParamBlock> _updateHandler;
        private Action<IParamBlock, ParamInfo> _paramUpdatedHandler;
        #endregion

        public ParamBlockHelper(Jalvador.CommunicationsLibrary.ICommunicationsContext context, IParamBlockHandler handler, ItemsList_t items, Action<IParamBlock> updateHandler = null, Action<IParamBlock, ParamInfo> paramUpdatedHandler = null)
        {
            if (handler == null)
            {
                throw new System.ArgumentNullException("handler");
            }

            if (context == null)
            {
                throw new System.ArgumentNullException("context");
            }

            Context = context;
            // Both arguments are checked before this call, so a null argument throws before any
            // block is allocated.
            Block = handler.AllocateBlock(items, Context);

            if (updateHandler != null)
            {
                _updateHandler = updateHandler;
                Block.BlockUpdated += OnBlockUpdated;
            }

            if (paramUpdatedHandler != null)
            {
                _paramUpdatedHandler = paramUpdatedHandler;
                Block.ParamUpdated += OnParamUpdated;
            }

            // BlockReset is subscribed even when no callbacks were given, so a reset always clears
            // Block.
            Block.BlockReset += OnParamBlockReset;
        }

        private void OnParamUpdated(IParamBlock block, ParamInfo param)
        {
            if (_paramUpdatedHandler != null)
            {
                _paramUpdatedHandler(block, param);
            }
        }

        private void OnBlockUpdated(IParamBlock block)
        {
            if (_updateHandler != null)
            {
                _updateHandler(block);
            }
        }

        /// <summary>
        /// Unsubscribes itself first, then detaches whichever callbacks were attached and nulls
        /// their fields, leaving the helper without a block.
        /// </summary>
        private void OnParamBlockReset(IParamBlock block)
        {
            block.BlockReset -= OnParamBlockReset;

            if (_paramUpdatedHandler != null)
            {
                _paramUpdatedHandler = null;
                Block.ParamUpdated -= OnParamUpdated;
            }

            if (_updateHandler != null)
            {
                _updateHandler = null;
                block.BlockUpdated -= OnBlockUpdated;
            }

            Block = null;
        }

        public void UpdateValues(bool allValues)
        {
            Block.UpdateValues(allValues, Context);
        }

        public void UpdateValues(bool allValues, int axisIndex)
        {
            Block.UpdateValues(allValues, axisIndex, Context);
        }

        public void UpdateValues(bool allValues, int[] axes)
        {
            Block.UpdateValues(allValues, axes, Context);
        }

        public ParamInfo GetValue(string alias, int axisIndex = -1)
        {
            return Block.GetParamInfo(alias, axisIndex);
        }

        /// <summary>
        /// Releases the block through the same context it was allocated with; after a reset Block
        /// is null and nothing is released.
        /// </summary>
        public void Dispose()
        {
            if (Block != null)
            {
                Block.ReleaseBlock(Context);
            }
        }
    }
}
