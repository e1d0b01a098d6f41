using System.Windows;
using System.Xml.Linq;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class ENIContentModel : IXmlFindReplaceModel
    {
        bool IXmlFindReplaceModel.SetEntryValue(XElement element, string value) => this.SetEntryValue(element, value);

        string IXmlFindReplaceModel.DocumentName => ENIFileItemDescriptor.nameENI;

        ResourceKey IXmlFindReplaceModel.DocumentIconKey => ENIFileItemDescriptor.imageKeyENI;

        bool IXmlFindReplaceModel.ShowsResultsInAnyEditor => false;

        internal sealed partial class FindRelpaceIterator : IXmlFindReplaceIterator
        {
            IXmlFindReplaceModel IXmlFindReplaceIterator.Model => Model;
        }
    }
}
