/*
 * Describes a text match as a code location plus a Length, the number of characters the background
 * decorator highlights from its column.
 */
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
    public class QuickTextMatch : CodeLocation
    {
        public QuickTextMatch(IProjectItem location)
            : base(location)
        {
        }

        public int Length { get; set; }
    }
}
