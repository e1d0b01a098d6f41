/*
 * Registers the editor context for robot definitions. Creator asks the factory for a default text
 * context from the item descriptor and wraps it in this proxy, which adds a fixed internal ID and
 * the guided editor's hibernation manager as the alternate editor.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.TextEditing;
using Jalvador.PlugIns.RoboTool;

namespace Jalvador.PlugIns.RoboTool
{
    class ProgramEditorContext_ROBOT_DEFINITIONS : ProgramEditorContextProxy
    {
        public override string InternalID { get; } = "ROBOT_DEFINITIONS";
        public override IHibernationManager AlternateEditor { get; } = Singleton<ROBOT_DEFINITIONS_GuidedEditorControl.HibernationManager>.Instance;

        public ProgramEditorContext_ROBOT_DEFINITIONS(IProgramEditorContext parentContext) : base(parentContext)
        { }
        public static IProgramEditorContext Creator(ProgramEditor editor) => new ProgramEditorContext_ROBOT_DEFINITIONS
                 (ProgramEditorContextFactory.CreateContext(ROBOT_DEFINITIONS_ProjectItemDescriptor.DefaultTextDescriptor, editor));
    }
}
