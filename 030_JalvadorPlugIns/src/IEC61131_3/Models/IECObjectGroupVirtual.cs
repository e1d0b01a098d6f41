/*
 * Handles variable order for a virtual group whose database variable list mixes variables from
 * several container instances. Positions are counted only over variables that belong to this
 * group, and the others are skipped. Results are cached both by variable ID and by position, so
 * later lookups skip the database. GetIndexOf maps a variable ID to its position, and InsertBefore
 * maps a position back to a variable ID. VariablesOrder lists this group's IDs in database order.
 */
using System.Collections.Generic;
using System.Linq;
using Jalvador.PlugIns.IEC61131_3.NativeAPI;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class IECObjectGroupVirtual : IECObjectGroup
    {
        protected IECObjectGroupVirtual(IECContainer project, uint groupID) : base(project, groupID)
        {
        }


        public override int GetIndexOf(uint varID)
        {
            int indexOf = -1;
            if (GetCachedVarPosition(varID, out indexOf))
                return indexOf;

            indexOf = -1;

            uint nbImportedVar = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
            uint[] vars = new uint[nbImportedVar];
            DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, vars);
            // Example: the database list is [A, x, B], where x belongs to another instance. A gets
            // position 0. x is skipped, which raises the shift to 1. B at i=2 then gets position
            // 1.
            int indexShift = 0; // there is vars from other instance in grouped return of GetVars(), adjust idx;
            for (int i = 0; i < nbImportedVar; i++)
            {
                // skip vars from other container instances
                if (!CanBeOwnerOf(vars[i]))
                {
                    indexShift++;
                    continue;

                }

                if (vars[i] == varID)
                {
                    indexOf = i - indexShift;
                }
                // The loop does not stop at a match, so the position of every owned variable is
                // cached in one pass.
                CacheVarPosition(vars[i], i - indexShift);
            }

            // The result stays -1 when the ID is not among the owned variables.
            return indexOf;
        }

        public override uint[] VariablesOrder
        {
            get
            {
                uint nbImportedVar = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
                uint[] vars = new uint[nbImportedVar];
                DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, vars);

                List<uint> orderList = new List<uint>();
                for (int i = 0; i < nbImportedVar; i++)
                {
                    // Only IDs found among this group's loaded variables are kept. The result
                    // keeps the database order but can be shorter than the database list.
                    if (_variables.FirstOrDefault(v => v.ItemID == vars[i]) != null)
                    {
                        orderList.Add(vars[i]);
                    }
                }

                return orderList.ToArray();
            }
        }


        protected override int InsertBefore(int index)
        {
            // A negative position has no variable to insert before.
            if (index < 0)
                return -1;

            // this is a virtual group. 
            // NatDbSrv.NatDbSrv.VAR_List_Insert do not take into consideration the instance where each variables
            // are stored when editing variables order. We have to compute next var following the index position.
            uint foundVarId = uint.MaxValue;
            // A cached ID at this position is returned at once, cast to int.
            if (GetCachedVarId(index, out foundVarId))
                return (int)foundVarId;

            uint nbImportedVar = DBSrv.GetNbVar(Container.DbClient, Container.ProjectID, ItemID);
            uint[] vars = new uint[nbImportedVar];
            DBSrv.GetVars(Container.DbClient, Container.ProjectID, ItemID, vars);
            int index_i = 0;
            for (int i = 0; i < nbImportedVar; ++i)
            {
                // The current database entry is returned once exactly index counted variables come
                // before it, and it is cached at that position.
                if (index_i == index)
                {
                    CacheVarPosition(vars[i], index);
                    return (int)vars[i];
                }

                int cachedIndex = 0;
                // A variable that is already cached counts toward the position without a search of
                // _variables.
                if (GetCachedVarPosition(vars[i], out cachedIndex))
                {
                    ++index_i;
                    continue;
                }

                // Variables that are neither cached nor in this group are passed over without
                // advancing the count.
                var typeInfo = _variables.FirstOrDefault(v => v.ItemID == vars[i]);

                if (typeInfo != null)
                {
                    CacheVarPosition(typeInfo.ItemID, index_i);
                    ++index_i;
                }
            }
            // The result is -1 when there is no entry at that position, for example when index
            // equals the number of counted variables.
            return -1;
        }
    }
}
