/*
 * Records adding or removing a value set at a fixed position in its container collection, so the
 * change can be reversed and replayed through the alarms data object. Undo performs the opposite
 * of the recorded action and Redo repeats it. Both hand the stored target, index and collection
 * back to AddData or RemoveData.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.PlugIns.AlarmSupport;

namespace Jalvador.PlugIns.AlarmSupport.Undo
{
    class AlarmAddRemoveUndoAction : IUndoAction, INamed
    {
        public enum Action
        {
            Add,
            Remove
        }

        ValueSetBase _target;
        ValueSetCollectionT<ValueSetBase> _collection;
        int _index;

        AlarmsItemData _alarmsData;
        Action _action;

        public string Name { get; } = Properties.Localizable.StrDataFieldDeleted;

        public AlarmAddRemoveUndoAction(ValueSetBase target, AlarmsItemData alarmsData, Action action)
        {
            _target = target ?? throw new ArgumentNullException("target");
            _alarmsData = alarmsData ?? throw new ArgumentNullException("alarmsData");
            _action = action;
            // The collection and index are captured here and never refreshed. The target must
            // therefore still be attached when this is built, which means a Remove action has to
            // be created before the removal, or the constructor throws.
            _collection = _target.ContainerCollection ?? throw new ApplicationException("Target already detached");
            _index = _collection.IndexOf(target);
            if (_index < 0) throw new ApplicationException("Target not in the collection");
        }

        public void Undo()
        {
            if (_action == Action.Add)
                _alarmsData.RemoveData(_target, _index, _collection);
            else
                _alarmsData.AddData(_target, _index, _collection);
        }

        public void Redo()
        {
            if (_action == Action.Add)
                _alarmsData.AddData(_target, _index, _collection);
            else
                _alarmsData.RemoveData(_target, _index, _collection);
        }
    }
}
