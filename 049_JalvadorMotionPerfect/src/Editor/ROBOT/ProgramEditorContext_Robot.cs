using Jalvador.MotionPerfect.Editor.BASIC;
using Jalvador.MotionPerfect.Editor.BAS.Popups;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.SharedLibrary.Profile;
using Jalvador.SharedLibrary.I18N;
using Jalvador.SharedLibrary.CommunicationEngine;

namespace Jalvador.MotionPerfect.Editor.ROBOT
{
    /// <summary>
    /// Robot programs use the BASIC editing context unchanged.
    /// </summary>
    class ProgramEditorContext_Robot : ProgramEditorContext_BAS
    {
        /// <summary>
        /// The second base constructor argument is always null here.
        /// </summary>
        public ProgramEditorContext_Robot(ProgramEditor editor) : base(editor, null)
        { 

        }
    }
}
