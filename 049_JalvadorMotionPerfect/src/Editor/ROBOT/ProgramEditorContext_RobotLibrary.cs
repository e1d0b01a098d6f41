using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.ROBOT
{
    /// <summary>
    /// Robot libraries use the BASIC library editing context unchanged.
    /// </summary>
    class ProgramEditorContext_RobotLibrary : ProgramEditorContext_BAS_Library
    {
        public ProgramEditorContext_RobotLibrary(ProgramEditor editor) : base(editor)
        { 

        }
    }
}
