/*
 * Wraps one ESI module type for use in a device slot. The constructor formats its ident and name
 * and builds Tx and Rx PDO mapping templates from the module's PDO lists. AssignSlot binds the
 * module and all its templates to a slot instance. CreateMailBoxInitCmds then creates slot-bound
 * CoE init commands from the module's mailbox description. Clone builds a fresh, unassigned copy
 * from the same module type. Dispose disposes and releases the templates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.EtherCATLib.ESI;
using Jalvador.SharedLibrary;

namespace Jalvador.EtherCATLib.Models
{
    public class Module : IAddressItem, IDisposable
    {
        private ModuleType _module;
        IEnumerable<ObjectInfo> _knownRxPdoObjects;
        IEnumerable<ObjectInfo> _knownTxPdoObjects;

        public string Id { get; private set; }
        public string Name { get; private set; }
        public string Class { get; private set; }

        public IEnumerable<PDOMappingTemplate> TxPDO { get; private set; }

        public IEnumerable<PDOMappingTemplate> RxPDO { get; private set; }

        public Slot Slot { get; private set; }

        /// <summary>
        /// Returns a new list on each call. The list is empty when the module has no mailbox, no
        /// CoE section or no init commands.
        /// </summary>
        public IEnumerable<InitCmd> CreateMailBoxInitCmds(Slot slot)
        {
            var list = new List<InitCmd>();

            if (_module.Mailbox != null)
            {
                if (_module.Mailbox.CoE != null)
                {
                    if (_module.Mailbox.CoE.InitCmd != null)
                    {
                        const UInt32 DBG_SLOT_INDEX_ADDR = 0x6060;

                        foreach (ModuleTypeMailboxCoEInitCmd cmd in _module.Mailbox.CoE.InitCmd)
                        {
                            // The command's index is normalized and parsed before it is compared
                            // numerically with the constant. Matching commands are skipped, as the
                            // comment inside explains.
                            if (Device.ParseHexDecValue(Device.EsiHexToEcHex(cmd.Index.Value)) == DBG_SLOT_INDEX_ADDR)
                            {
                                // this object is a dynamic index and needs to be handled by the initialization command itself and
                                // not the master or hardconfigurator
                                continue;
                            }
                            else
                            {
                                list.Add(new InitCmd_CoE_SlotMboxInit(cmd, slot));
                            }
                        }
                    }
                }
            }

            return list;
        }

        public int? DeviceProfileNo => Device.ProfileNumber(_module.Profile);

        public string DisplayName => Name;

        /// <summary>
        /// Numeric form of Id, parsed from the hex string built in the constructor.
        /// </summary>
        public uint Address => Device.ParseHexDecValue(Id);

        public Module(ModuleType module, IEnumerable<ObjectInfo> knownRxPdoObjects, IEnumerable<ObjectInfo> knownTxPdoObjects)
        {
            _module = module;
            _knownRxPdoObjects = knownRxPdoObjects;
            _knownTxPdoObjects = knownTxPdoObjects;
            Id = Device.EsiHexToEcHex(module.Type.ModuleIdent, false);
            // Falls back to the raw type text when no translated name is returned.
            Name = Device.SelectTranslatedName(module.Name) ?? module.Type.Value;
            Class = module.Type.ModuleClass;

            // Each PDO list stays null when the module describes none, so callers and Dispose
            // check for null. The flag is false for Tx templates and true for Rx templates.
            if (module.TxPdo != null)
            {
                TxPDO = module.TxPdo.Select(pdo => new PDOMappingTemplate(pdo, false, null, knownRxPdoObjects, knownTxPdoObjects)).ToList();
            }

            if (module.RxPdo != null)
            {
                RxPDO = module.RxPdo.Select(pdo => new PDOMappingTemplate(pdo, true, null, knownRxPdoObjects, knownTxPdoObjects)).ToList();
            }
        }

        /// <summary>
        /// Must be called before the templates are used with a slot, because each Tx and Rx
        /// template receives the same slot instance.
        /// </summary>
        public void AssignSlot(Slot slotInstance)
        {
            Slot = slotInstance;

            if (TxPDO != null)
            {
                foreach (var t in TxPDO)
                {
                    t.AssignSlot(slotInstance);
                }
            }

            if (RxPDO != null)
            {
                foreach (var r in RxPDO)
                {
                    r.AssignSlot(slotInstance);
                }
            }
        }

        /// <summary>
        /// Creates new templates from the stored module type and known objects. The slot is not
        /// copied, so AssignSlot has to be called again on the clone.
        /// </summary>
        public Module Clone()
        {
            return new Module(_module, _knownRxPdoObjects, _knownTxPdoObjects);
        }

        /// <summary>
        /// Drops the slot reference and disposes every template. Both lists are then null, so
        /// calling Dispose again does nothing more.
        /// </summary>
        public virtual void Dispose()
        {
            Slot = null;
            if (TxPDO != null)
            {
                foreach (var t in TxPDO)
                {
                    t.Dispose();
                }
                TxPDO = null;
            }
            if (RxPDO != null)
            {
                foreach (var r in RxPDO)
                {
                    r.Dispose();
                }
                RxPDO = null;
            }
        }
    }
}
