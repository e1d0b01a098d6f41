/*
 * A code element fixed to the program target with column -1, built from a project and a line base.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    public class Bookmark : CodeElement
    {
        public Bookmark(IProject project, int codeLineBase) : base(project, codeLineBase) 
        { 
            ElementTarget = Target.Program;
            Col = -1;
        }
    }
}
