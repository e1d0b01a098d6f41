using System.Collections.Generic;
using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// A known PDO (KnownPDO element): its name, whether it is an Rx (output) PDO, and its entries.
        /// </summary>
        public class KnownPDO
        {
            public string Name { get; }
            public bool IsRxPDO { get; }
            public IEnumerable<KnownPdoEntry> Entries { get; }

            public KnownPDO(string name, bool isRxPDO, IEnumerable<KnownPdoEntry> entries)
            {
                Name = name;
                IsRxPDO = isRxPDO;
                Entries = entries;
            }
        }
    }
}
