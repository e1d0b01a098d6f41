/*
 * Records a move of a value set inside its container collection so that it can be undone and
 * redone. The collection is captured at construction, and only negative indices are rejected here.
 */
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.AlarmSupport.Undo
{
    class AlarmMoveUndoAction : IUndoAction, INamed
    {
        ValueSetBase _target;
        ValueSetCollectionT<ValueSetBase> _collection;

        int _oldIndex;
        int _newIndex;

        public AlarmMoveUndoAction(ValueSetBase target, int oldIndex, int newIndex, string name)
        {
            _target = target ?? throw new System.ArgumentNullException("target");
            _oldIndex = oldIndex;
            _newIndex = newIndex;
            _collection = _target.ContainerCollection;
            if (_oldIndex < 0) throw new System.IndexOutOfRangeException("oldIndex");
            if (_newIndex < 0) throw new System.IndexOutOfRangeException("newIndex");
            Name = name;
        }

        public string Name { get; private set; }

        public void Undo()
        {
            // Undo swaps the arguments, so a move from 2 to 5 is reversed by Move(5, 2).
            _collection.Move(_newIndex, _oldIndex);
        }

        public void Redo()
        {
            _collection.Move(_oldIndex, _newIndex);
        }
    }
}
