/*
 * Models one recipe row as a path followed by an editable list of RecipeValue items, and reads it
 * from and writes it back to delimiter-separated text. The entry subscribes to its collection's
 * CollectionChanged event and to each item's PropertyChanged event. It turns both into a single
 * Values change notification, so a binding on Values refreshes when items are added, removed or
 * edited. HookEvents runs once on the new collection before any values are added, and later item
 * handlers are attached and detached as the collection reports them.
 */
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
        public class RecipeEntry : NotifyPropertyChangedBase
    {
        private string _path;
        private System.Collections.ObjectModel.ObservableCollection<RecipeValue> _values;

        /// <summary>
        /// Attaches the collection handler and a handler on each item already present; each
        /// constructor calls it once, and a second call would subscribe everything twice.
        /// </summary>
        private void HookEvents()
        {
            _values.CollectionChanged += OnValuesCollectionChanged;
            foreach (var v in _values)
            {
                v.PropertyChanged += OnValuePropertyChanged;
            }
        }

        /// <summary>
        /// Raises Values first and then keeps item subscriptions in step: removed items lose the
        /// handler so they stop raising Values, and added items gain it.
        /// </summary>
        private void OnValuesCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Trigger Values notification so combined display updates
            NotifyPropertyChanged(nameof(Values));

            // Handle detaching and attaching property handlers for items
            if (e.OldItems != null)
            {
                foreach (var o in e.OldItems)
                {
                    if (o is RecipeValue rv)
                    {
                        rv.PropertyChanged -= OnValuePropertyChanged;
                    }
                }
            }
            if (e.NewItems != null)
            {
                foreach (var o in e.NewItems)
                {
                    if (o is RecipeValue rv)
                    {
                        rv.PropertyChanged += OnValuePropertyChanged;
                    }
                }
            }
        }

        /// <summary>
        /// Only changes to RecipeValue.Value are forwarded, and other item properties are ignored.
        /// </summary>
        private void OnValuePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // forward notifications about individual value changes so UI bound to Values updates
            if (e.PropertyName == nameof(RecipeValue.Value))
            {
                NotifyPropertyChanged(nameof(Values));
            }
        }

        public RecipeEntry()
        {
            _path = string.Empty;
            _values = new System.Collections.ObjectModel.ObservableCollection<RecipeValue>();
            HookEvents();
        }

        public RecipeEntry(string path, System.Collections.Generic.IEnumerable<string> values)
        {
            _path = path;
            _values = new System.Collections.ObjectModel.ObservableCollection<RecipeValue>();
            // Hooking before the loop means each Add passes through OnValuesCollectionChanged,
            // which attaches the item handler and raises Values.
            HookEvents();
            foreach (var v in values)
            {
                _values.Add(new RecipeValue(v));
            }
        }

        public string Path
        {
            get => _path;
            set
            {
                if (_path != value)
                {
                    _path = value;
                    NotifyPropertyChanged(nameof(Path));
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<RecipeValue> Values => _values;

        // Format the entry similar to CSV: Path;Value1;Value2;...
        public string FormatLine()
        {
            string valuesJoined = EnumerableToStringFormatter.Format<RecipeValue>(Values, ";", r => r.Value);
            return $"{Path};{valuesJoined}";
        }

        // Parse a line into a RecipeEntry, updates numValueColumns reference (max columns)
        public static RecipeEntry FromText(string line, ref int numValueColumns, string delimiter = ";")
        {
            var parts = line.Split(new[] { delimiter }, System.StringSplitOptions.None);
            if (parts.Length >= 1)
            {
                string path = parts[0].Trim();
                var values = new System.Collections.Generic.List<string>();
                for (int i = 1; i < parts.Length; i++)
                {
                    values.Add(parts[i].Trim());
                }
                // numValueColumns only grows across calls. For example, with 3 and the line "A; 1
                // ;2", the trimmed parts are A, 1 and 2, the count stays 3, and one empty value is
                // appended.
                numValueColumns = System.Math.Max(numValueColumns, values.Count);
                // ensure at least as many entries as columns
                while (values.Count < numValueColumns)
                    values.Add(string.Empty);
                return new RecipeEntry(path, values);
            }
            return null;
        }
    }
}
