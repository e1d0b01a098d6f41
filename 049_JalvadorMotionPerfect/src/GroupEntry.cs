using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// The entry of an item group in the export and encryption lists: it holds the entries of the
    /// group's items, and selecting or marking the group selects or marks all of them.
    /// </summary>
    public class GroupEntry : ProgramEntry, IDisposable
    {
        private readonly List<ProgramEntry> _items;

        /// <summary>
        /// Only the entries of items that belong to the group are taken from entries.
        /// </summary>
        public GroupEntry(IItemGroup group, IEnumerable<ProgramEntry> entries)
            : base(null, group.CanBeModified)
        {
            Group = group;
            _items = entries.Where(e => e.Program != null && e.Program.Group == group).ToList();
            foreach (var item in _items)
            {
                item.PropertyChanged += OnItemPropertyChanged;
            }
        }

        public IItemGroup Group { get; private set; }

        public IEnumerable<ProgramEntry> Items
        {
            get { return _items; }
        }

        public override bool IsSelected
        {
            get { return base.IsSelected; }
            set
            {
                base.IsSelected = value;
                foreach (var item in _items)
                {
                    item.IsSelected = value;
                }
            }
        }

        public override bool MarkForEncryption
        {
            get { return _items.Any(i => i.MarkForEncryption); }
            set
            {
                foreach (var item in _items.Where(i => i.CanBeMarkedForEncryption))
                {
                    item.MarkForEncryption = value;
                }
            }
        }

        public override string ToString()
        {
            return Group.FullName;
        }

        private void OnItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "MarkForEncryption")
            {
                NotifyPropertyChanged("MarkForEncryption");
            }
        }

        public void Dispose()
        {
            foreach (var item in _items)
            {
                item.PropertyChanged -= OnItemPropertyChanged;
            }
        }
    }
}
