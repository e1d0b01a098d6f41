/*
 * Records a change of a raw string value so that it can be undone and redone. Register records
 * nothing unless the stack is collecting, and it merges consecutive changes of the same target
 * into one step.
 */
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport;

namespace Jalvador.PlugIns.AlarmSupport.Undo
{
    class ValueChangedUndoAction : IUndoAction, INamed
    {
        IRawValue _target;
        string _oldValue;
        string _newValue;

        public string Name { get; } = Jalvador.SharedLibrary.Properties.Localizable.StrValueChanged;

        public ValueChangedUndoAction(IRawValue target, string oldValue, string newValue)
        {
            _target = target;
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public void Undo()
        {
            _target.RawValue = _oldValue;
        }

        public void Redo()
        {
            _target.RawValue = _newValue;
        }

        public static void Register(UndoStack stack, IRawValue target, string oldValue, string newValue)
        {
            if (stack.IsCollecting)
            {
                var a = stack.FirstToUndo as ValueChangedUndoAction;
                // Merging keeps the first old value and replaces only the new value. Three edits
                // 1→2→3→4 on one target therefore undo straight back to 1.
                if (a != null && a._target == target)
                {
                    a._newValue = newValue;
                    return;
                }
                a = new ValueChangedUndoAction(target, oldValue, newValue);
                stack.AddAction(a);
            }
        }
    }
}
