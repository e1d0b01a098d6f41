/*
 * Extends IEditableObject with undo and redo steps, plus flags saying whether each is possible.
 */
using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    public interface IEditableObjectWithUndo : IEditableObject, INotifyPropertyChanged
    {
        bool CanUndo { get; }
        bool CanRedo { get; }
        void ExecuteUndo();
        void ExecuteRedo();
    }
}
