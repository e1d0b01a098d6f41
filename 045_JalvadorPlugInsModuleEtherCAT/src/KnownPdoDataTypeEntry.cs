using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// A known PDO entry data type (KnownPdoDataTypeEntry element): its name and, where it has a fixed
        /// size, its bit length.
        /// </summary>
        public class KnownPdoDataTypeEntry
        {
            public string Name { get; }
            public int? BitLength { get; }

            public KnownPdoDataTypeEntry(string name, int? bitLength)
            {
                Name = name;
                BitLength = bitLength;
            }
        }
    }
}
