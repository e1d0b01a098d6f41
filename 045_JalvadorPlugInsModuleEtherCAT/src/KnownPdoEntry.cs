using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// A known PDO object (KnownPdoEntry of KnownRxPdoObjects/KnownTxPdoObjects) or an Entry of a known
        /// PDO: its object index, name, length in bytes and flags.
        /// </summary>
        public class KnownPdoEntry
        {
            public string Index { get; }
            public string Name { get; }
            public int Length { get; }
            public string Flags { get; }

            public KnownPdoEntry(string index, string name, int length, string flags)
            {
                Index = index;
                Name = name;
                Length = length;
                Flags = flags;
            }
        }
    }
}
