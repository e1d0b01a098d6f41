/*
 * A block of parameters on a controller, with a block type and a parameter count, addressed by
 * alias. Parameters are added from an items list, optionally replacing old ones. Values are
 * refreshed for all axes, one axis or a set of axes, and a single value is set by alias, symbol
 * type and axis index. Events report block updates, single parameter updates and block resets, and
 * ReleaseBlock hands the block back over a context.
 */
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    public interface IParamBlock
    {
        PRMBLK.BlockType_t BlockType { get; }
        int NumParams { get; }
        IEnumerable<string> Aliases { get; }
        void AddBlockParams(bool removeOld, PRMBLK.ItemsList_t items, ICommunicationsContext context);
        void ReleaseBlock(ICommunicationsContext context);
        bool SetParamValue(string paramAlias, string value, LOOKUP.SymbolType_t valueType, int axisIndex, ICommunicationsContext context);
        void UpdateValues(bool allValues, ICommunicationsContext context);
        void UpdateValues(bool allValues, int axisIndex, ICommunicationsContext context);
        void UpdateValues(bool allValues, int[] axisIndices, ICommunicationsContext context);
        /// <summary>
        /// axisIndex defaults to -1 when no axis is given.
        /// </summary>
        ParamInfo GetParamInfo(string paramAlias, int axisIndex = -1);
        IEnumerable<ParamInfo> GetParamInfos(int axisIndex = -1);
        event ParamBlockUpdatedDelegate BlockUpdated;
        event ParamUpdatedDelegate ParamUpdated;
        event ParamBlockResetDelegate BlockReset;
    }
}
