/*
 * Extends the init command with a CoE sub-index and sets the origin through three constructors. An
 * imported ESI mailbox command becomes a read-only Imported command, the parameterless constructor
 * gives an empty, editable User command, and the protected one used by PDO-derived commands fixes
 * transition "2" and origin PDO.
 */
using System;
using System.Linq;
using Jalvador.EtherCATLib.ESI;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Models
{
    // CoE means CANopen over EtherCAT
    public class InitCmd_CoE : InitCmd
    {
        /// <summary>
        /// The length is the element count of the imported data array, written as decimal text.
        /// </summary>
        public InitCmd_CoE(Jalvador.EtherCATLib.ESI.DeviceTypeMailboxCoEInitCmd cmd) 
            : base(DeviceData.EsiHexToEcHex(cmd.Index, true), DeviceData.ByteArrToString(cmd.Data.Value), cmd.Data.Value.Length.ToString(), "NONE", DeviceData.EsiTransitionToEcTransition(cmd.Transition), cmd.Comment, InitCmdOrigin.Imported)
        {
            _subIndex = DeviceData.EsiHexToEcHex(cmd.SubIndex, false);
        }

        public InitCmd_CoE() : base(string.Empty, string.Empty, string.Empty, "NONE", string.Empty, string.Empty, InitCmdOrigin.User)
        { }

        private string _subIndex = string.Empty;

        protected InitCmd_CoE(string index, string subIndex, string data, string length, string comment) : base(index, data, length, "NONE", "2", comment, InitCmdOrigin.PDO)
        {
            _subIndex = subIndex;
        }

        public string SubIndex
        {
            get { return _subIndex; }
            set
            {
                // Only User-origin commands get past this guard, so imported and PDO commands keep
                // their sub-index.
                if (IsReadOnly)
                    throw new InvalidOperationException();
                if (_subIndex != value)
                {
                    _subIndex = value;
                    NotifyPropertyChanged("SubIndex");
                }
            }
        }
    }
}
