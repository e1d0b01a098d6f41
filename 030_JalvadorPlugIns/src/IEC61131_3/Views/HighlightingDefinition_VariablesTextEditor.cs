using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// Highlighting of the variables text editor: declarations name types and constants, so the
    /// preview's rules (constants, types, system functions) are the ones it needs.
    /// </summary>
    class HighlightingDefinition_VariablesTextEditor : HighlightingDefinition_PreviewST
    {
        public HighlightingDefinition_VariablesTextEditor(IECContainer project)
            : base(project)
        {
        }
    }
}
