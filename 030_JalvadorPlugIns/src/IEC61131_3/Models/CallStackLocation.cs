/*
 * Code location for a call stack frame, recording the caller and targeting a program.
 */
namespace Jalvador.PlugIns.IEC61131_3.Models
{
    internal class CallStackLocation : CodeElement
    {
        public CallStackLocation(IECContainer container, string caller, int codeLineBase) : base(container, codeLineBase)
        {
            Caller = caller;
            ElementTarget = Target.Program;
        }

        public override object DocumentLocation
        {
            get
            {
                if(string.IsNullOrEmpty(Instance))
                {
                    if (Col >= 0)
                        return string.Format("{0}({1},{2})", DocumentName, GetLine(CodeLineBase), Col);
                    else
                        return string.Format("{0}({1})", DocumentName, GetLine(CodeLineBase));
                }
                else
                {
                    if (Col >= 0)
                        return string.Format("{0}({1},{2})[{3}]", DocumentName, GetLine(CodeLineBase), Col, Instance);
                    else
                        return string.Format("{0}({1})[{2}]", DocumentName, GetLine(CodeLineBase), Instance);
                }
            }
        }
    }
}
