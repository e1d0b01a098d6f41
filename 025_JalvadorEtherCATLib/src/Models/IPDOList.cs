using System.Collections.Generic;
using System.ComponentModel;

namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// The list of PDO entries a <see cref="Pdo"/> belongs to (a channel mapping or a template).
    /// </summary>
    public interface IPDOList : INotifyPropertyChanged
    {
        IEnumerable<Pdo> Entries { get; }

        Device Device { get; }

        IReadOnlyList<ObjectEntry> DeviceDictionary { get; }

        IEnumerable<ObjectInfo> ControllerDictionary { get; }

        IProcessVariableMappingFactory MappingFactory { get; }

        uint SlotIndexOffset { get; }

        bool IsRxPdo { get; }

        bool IsReadOnly { get; }

        bool IsComplete { get; }

        void Remove(Pdo entry);

        /// <summary>
        /// Appends an entry; returns the entry the list holds.
        /// </summary>
        Pdo AddEntry(Pdo entry);

        /// <summary>
        /// Moves the entry at <paramref name="oldIndex"/> to <paramref name="newIndex"/>.
        /// </summary>
        void MoveEntry(int oldIndex, int newIndex);

        void RaiseComplete();
    }
}
