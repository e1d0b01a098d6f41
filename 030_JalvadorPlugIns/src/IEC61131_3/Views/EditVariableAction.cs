namespace Jalvador.PlugIns.IEC61131_3.Views
{
    /// <summary>
    /// One undoable change of the variables editor: Do makes it (again), Undo takes it back; each
    /// gives false when it could not be done, and the editor then drops the action.
    /// </summary>
    public abstract class EditVariableAction
    {
        public abstract bool Do(VariablesEditorContent contentEditor);

        public abstract bool Undo(VariablesEditorContent editorContent);
    }
}
