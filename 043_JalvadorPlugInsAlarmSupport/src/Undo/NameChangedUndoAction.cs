/*
 * Records a rename of a value set by writing raw name strings back and forth. The constructor
 * reads the current raw name as the old value, so it must run before the name changes. Register
 * adds an action only while the stack is collecting.
 */
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport;

namespace Jalvador.PlugIns.AlarmSupport.Undo
{
    class NameChangedUndoAction : IUndoAction, INamed
    {
        ValueSetBase _target;
        string _oldValue;
        string _newValue;

        public string Name { get; } = Jalvador.SharedLibrary.Properties.Localizable.StrNameChanged;

        public NameChangedUndoAction(ValueSetBase target, string newValue)
        {
            _target = target;
            _oldValue = target.Name.RawValue;
            _newValue = newValue;
        }

        public void Undo()
        {
            _target.Name.RawValue = _oldValue;
        }

        public void Redo()
        {
            _target.Name.RawValue = _newValue;
        }

        public static void Register(UndoStack stack, ValueSetBase target, string newValue)
        {
            if (stack.IsCollecting)
            {
                var a = stack.FirstToUndo as NameChangedUndoAction;
                // Consecutive renames of the same target merge into the newest action. For
                // example, typing "A", "AB", "ABC" leaves one action that restores the original
                // name and redoes "ABC".
                if (a != null && a._target == target)
                {
                    a._newValue = newValue;
                    return;
                }
                a = new NameChangedUndoAction(target, newValue);
                stack.AddAction(a);
            }
        }
    }
}
