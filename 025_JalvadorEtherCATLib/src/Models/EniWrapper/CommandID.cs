/*
 * Describes an EtherCAT datagram command by numeric id, mnemonic and a localized display name. A
 * fixed table of fifteen known commands, ids 0 through 14, is built once and shared by every
 * caller of KnownCommands.
 */
using System.Collections.Generic;

using Jalvador.EtherCATLib.Properties;

namespace Jalvador.EtherCATLib.Models.EniWrapper
{
    public class CommandID
    {
        public int ID { get; private set; }
        public string Mnemonic { get; private set; }
        public string DisplayName { get; private set; }

        public CommandID(int id, string mnemonic, string displayName)
        {
            ID = id;
            Mnemonic = mnemonic;
            DisplayName = displayName;
        }

        /// <summary>
        /// Built on the first read of KnownCommands and then reused, so the display names are taken
        /// from the localized resources as they are at that first read and keep that language for
        /// later reads.
        /// </summary>
        static CommandID[] _knownCommands;
        public static IEnumerable<CommandID> KnownCommands
        {
            get
            {
                if (_knownCommands == null)
                {
                    // Entries are listed in id order, so the element at position n has ID n; the
                    // numbers are the command type codes EtherCAT uses in datagram headers, for
                    // example 12 for a logical read-write.
                    _knownCommands = new[]
                    {
                        new CommandID(0, "NOP", Localizable.StrNoOperation),
                        new CommandID(1, "APRD", Localizable.StrAutoIncrementPhysicalRead),
                        new CommandID(2, "APWR", Localizable.StrAutoIncrementPhysicalWrite),
                        new CommandID(3, "APRW", Localizable.StrAutoIncrementPhysicalReadWrite),
                        new CommandID(4, "FPRD", Localizable.StrConfiguredAddressPhysicalRead),
                        new CommandID(5, "FPWR", Localizable.StrConfiguredAddressPhysicalWrite),
                        new CommandID(6, "FPRW", Localizable.StrConfiguredAddressPhysicalReadWrite),
                        new CommandID(7, "BRD", Localizable.StrBroadcastRead),
                        new CommandID(8, "BWR", Localizable.StrBroadcastWrite),
                        new CommandID(9, "BRW", Localizable.StrBroadcastReadWrite),
                        new CommandID(10, "LRD", Localizable.StrLogicalMemoryRead),
                        new CommandID(11, "LWR", Localizable.StrLogicalMemoryWrite),
                        new CommandID(12, "LRW", Localizable.StrLogicalMemoryReadWrite),
                        new CommandID(13, "ARMW", Localizable.StrAutoIncrementPhysicalReadMultipleWrite),
                        new CommandID(14, "FRMW", Localizable.StrConfiguredAddressPhysicalReadMultipleWrite),
                    };
                }

                return _knownCommands;
            }
        }
    }
}
