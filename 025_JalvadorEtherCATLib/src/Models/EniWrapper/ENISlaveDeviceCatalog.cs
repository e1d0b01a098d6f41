/*
 * Answers object-dictionary lookups from a slave's CoE init commands in the ENI.
 */
using Jalvador.CommunicationsLibrary;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Interfaces;
using System;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    internal class ENISlaveDeviceCatalog : ICoECatalog
    {
        private EtherCATConfigConfigSlaveMailboxCoEInitCmd[] _initCmds;

        public ENISlaveDeviceCatalog(EtherCATConfigConfigSlaveMailboxCoEInitCmd[] initCmds)
        {
            this._initCmds = initCmds;
        }

        /// <summary>
        /// Scans the init commands from last to first, so the latest command with a matching index
        /// and subindex and a Ccs of 1 wins. Its data is returned as a string, or null when nothing
        /// matches.
        /// </summary>
        public string ReadAddress(int index, int subIndex, ICommunicationsContext oc)
        {
            for (int i = this._initCmds.Length - 1; i >= 0; --i)
            {
                if (this._initCmds[i].Index == index && this._initCmds[i].SubIndex == subIndex && this._initCmds[i].Ccs == 1)
                    return Device.ByteArrToString(this._initCmds[i].Data, true, true);
            }
            return null;
        }
    }
}
