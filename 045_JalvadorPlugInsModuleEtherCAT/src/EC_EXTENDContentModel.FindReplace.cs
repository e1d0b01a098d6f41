using System.Windows;
using System.Xml.Linq;
using Jalvador.PlugIns.ModuleEtherCAT.NewStack;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDContentModel : IXmlFindReplaceModel
    {
        bool IXmlFindReplaceModel.SetEntryValue(XElement element, string value) => this.SetEntryValue(element, value);

        string IXmlFindReplaceModel.DocumentName => EC_EXTENDItemDescriptor.nameEC_EXTEND;

        ResourceKey IXmlFindReplaceModel.DocumentIconKey => EC_EXTENDItemDescriptor.Instance.IconKey;

        /// <summary>
        /// The guided editor shows the selected result in its pages.
        /// </summary>
        bool IXmlFindReplaceModel.ShowsResultsInAnyEditor => true;

        internal partial class FindRelpaceIterator : IXmlFindReplaceIterator
        {
            IXmlFindReplaceModel IXmlFindReplaceIterator.Model => Model;
        }
    }
}
