/*
 * Robot program editor context that reuses the BASIC context unchanged, passing the editor and
 * null to its base constructor.
 */
using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.MotionPerfect.Editor.ROBOT
{
    class ProgramEditorContext_Robot : ProgramEditorContext_BAS
    {
        public ProgramEditorContext_Robot(ProgramEditor editor) : base(editor, null)
        { 

        }
    }
}
