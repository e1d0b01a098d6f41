/*
 * Accepts every code line element by returning true, so nothing is filtered out.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    public class CodeElementFilter_NoFiltering : ICodeElementFilter
    {
        public bool FilterElement(CodeLineElement element)
        {
            return true;
        }
    }
}
