using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// A piece of code of a step or transition of a chart that has an editor of its own: the
    /// chart's editor, the step or transition and which of its codes, and the language it is
    /// written in.
    /// </summary>
    public class SFCChildContext
    {
        public K5EditSFC Parent { get; set; }

        /// <summary>
        /// The number of the step or transition in the chart.
        /// </summary>
        public uint ItemID { get; set; }

        public IECObjectPOU_SFC.Level2Item Level { get; set; }

        /// <summary>
        /// The language of the code (0 ST, 1 ST text, 2 LD, 3 FBD, 4 FFLD).
        /// </summary>
        public int LangType { get; set; }

        /// <summary>
        /// The location of the code, in the chart's program.
        /// </summary>
        public CodeElement ToCodeElement()
        {
            IECObject model = Parent?.Model;
            CodeElement element = new CodeElement(model?.Container, 0);
            element.ProgramName = model?.ItemName;
            element.IsSFCChild = true;
            element.SFCChildID = (int)ItemID;
            element.SFCChildType = Level;
            return element;
        }
    }
}
