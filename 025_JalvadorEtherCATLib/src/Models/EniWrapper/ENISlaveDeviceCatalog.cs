using Jalvador.CommunicationsLibrary;
using Jalvador.EtherCATLib.ENI;
using Jalvador.EtherCATLib.Interfaces;
using System;
namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    /// <summary>
    /// Reads object values from a slave's CoE startup commands instead of from a live device.
    /// </summary>
    internal class ENISlaveDeviceCatalog : ICoECatalog
    {
        private EtherCATConfigConfigSlaveMailboxCoEInitCmd[] _initCmds;

        public ENISlaveDeviceCatalog(EtherCATConfigConfigSlaveMailboxCoEInitCmd[] initCmds)
        {
            this._initCmds = initCmds;
        }

        public string ReadAddress(int index, int subIndex, ICommunicationsContext oc)
        {
            string str = (string)null;
            // Searches from the end so that the last matching write wins. Only commands with Ccs 1
            // count, and null is returned when nothing matches.
            for (int index1 = this._initCmds.Length - 1; index1 >= 0; --index1)
            {
                if (this._initCmds[index1].Index == index && this._initCmds[index1].SubIndex == subIndex && this._initCmds[index1].Ccs == (byte)1)
                    return Device.ByteArrToString(this._initCmds[index1].Data, true, true);
            }
            return str;
        }
    }
}
