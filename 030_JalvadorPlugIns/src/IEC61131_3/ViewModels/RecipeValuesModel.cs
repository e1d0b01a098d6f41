/*
 * Presents a recipe entry's value collection as indexed columns, raising a Reset collection change
 * and a Count change on every add or delete. Reading past the end returns a spare placeholder
 * value, and the next AddValue appends that same object.
 */
using System;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Jalvador.BaseLib;
using Jalvador.PlugIns.IEC61131_3.Models;

namespace Jalvador.PlugIns.IEC61131_3.ViewModels
{
    public class RecipeValuesModel : NotifyPropertyChangedBase, INotifyCollectionChanged, IDisposable
    {
        public event NotifyCollectionChangedEventHandler CollectionChanged;

        private ObservableCollection<RecipeValue> _values;
        /// <summary>
        /// This is the placeholder returned for indexes past the end. AddValue appends this very
        /// object, so edits made to it before its column exists are kept.
        /// </summary>
        private RecipeValue _value = new RecipeValue();

        public RecipeValuesModel(ObservableCollection<RecipeValue> values)
        {
            _values = values;
        }

        public RecipeValue this[int index]
        {
            get
            {
                if (_values.Count > index)
                {
                    return _values[index];
                }
                return _value;
            }
            // Assignments are ignored; cells are edited through the returned RecipeValue object.
            set { }
        }

        public int Count
        {
            get
            {
                return _values.Count;
            }
        }

        /// <summary>
        /// The method returns the fresh placeholder, not the value it just appended.
        /// </summary>
        public RecipeValue AddValue()
        {
            _values.Add(_value);
            _value = new RecipeValue();

            NotifyCollectionChanged();
            NotifyPropertyChanged(nameof(Count));
            return _value;
        }

        public void DeleteValue(int idx)
        {
            // Indexes at or past Count are ignored and raise no events.
            if (idx < _values.Count)
            {
                _values.RemoveAt(idx);
                NotifyCollectionChanged();
                NotifyPropertyChanged(nameof(Count));
            }
        }

        private void NotifyCollectionChanged()
        {
            // Raised as a Reset with no items, which listeners must treat as a generic
            // change.
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public void Dispose()
        {
            _values = null;
        }
    }

}
