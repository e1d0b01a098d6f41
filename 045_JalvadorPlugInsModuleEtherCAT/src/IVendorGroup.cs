using Jalvador.SharedLibrary.XmlContentModel;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : XmlContentModel<EC_EXTENDContentModel>
    {
        /// <summary>
        /// What profiles are grouped under: a vendor of this file, a known vendor, or an unknown vendor id.
        /// </summary>
        public interface IVendorGroup
        {
            string Name { get; }
            string Vid { get; }
            bool IsExpanded { get; set; }
            bool CanBeRemoved { get; }
        }
    }
}
