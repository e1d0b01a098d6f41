using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// One value the editor offers for a field (a slave type, an axis type, a control mode ...): a
        /// KnownEntry element of the known entries document.
        /// </summary>
        public class KnownEntry
        {
            public string Id { get; }
            public string Name { get; }
            public string Description { get; }

            public KnownEntry(string id, string name, string description)
            {
                Id = id;
                Name = name;
                Description = description;
            }
        }
    }
}
