using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Jalvador.HMIComponents
{
    /// <summary>AxisParametersUsage is a singleton component to detect axis parameters which have been recently used by the user in the HMI context, in order to present them as default parameters in the drop-down dialogs.
    /// 
    /// The object which needs to know which parameters have been used or what is the sequence of parameters used to access an axis should register those accesses using the
    /// <see cref="RegisterUsage(string, bool)"/> method.
    /// 
    /// All of the classes which need to feed the [Axis Parameters list](ms-xhelp:///?appId=Q0&verb=keyLink&noCache=true&k=k%28axis%20parameters%20list%29) need to listen to the:
    /// <list>
    ///     <item><description><see cref="Items"/> : For the list of all the axis parameters </description></item>
    ///     <item><description><see cref="EditableItems"/> : For the list of the editable axis parameters</description></item>
    /// </list>
    /// </summary>
    public class AxisParametersUsage : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            handler?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// There is one entry per parameter name. _lastUsed orders the lists and chooses the entry
        /// to evict.
        /// </summary>
        class Item
        {
            public string _name;
            public bool _readonly;
            public DateTime _lastUsed;
        }
        /// <summary>
        /// Keys use the default case-sensitive comparer, so "speed" and "SPEED" are separate
        /// entries.
        /// </summary>
        Dictionary<string, Item> _inUse = new Dictionary<string, Item>();
        private AxisParametersUsage()
        {
            // All seed entries share one timestamp. They tie in ordering and are the first
            // candidates for eviction.
            var now = DateTime.Now;
            foreach (var item in _initialList)
                _inUse[item._name] = new Item { _name = item._name, _readonly = item._readonly, _lastUsed = now };
        }
        /// <summary>
        /// The list holds at most 15 names. The 11 seeds leave room for 4 new names; a 5th new name
        /// pushes the count to 16 and evicts the oldest entry.
        /// </summary>
        const int _maxItemsInList = 15;

        /// <summary>Register the usage by the user of an axis parameters in the HMI context</summary>
        /// <param name="parameterName">The name of the axis parameter</param>
        /// <param name="rdonly">TRUE if the axis parameter is a read-only instance</param>
        public void RegisterUsage(string parameterName, bool rdonly)
        {
            if (string.IsNullOrEmpty(parameterName))
                return;
            int prevLen = _inUse.Count;
            var now = DateTime.Now;
            Item item;
            // A known name only gets a fresher timestamp. Its read-only flag keeps its first value
            // and rdonly is ignored.
            if (_inUse.TryGetValue(parameterName, out item))
                item._lastUsed = now;
            else
            {
                item = new Item { _name = parameterName, _readonly = rdonly, _lastUsed = now };
                _inUse[parameterName] = item;
            }
            Item oldest = null;
            // This is reached only when a new name was added, because refreshing an existing entry
            // never changes the count.
            if(_inUse.Count > _maxItemsInList)
            {
                foreach(var kvp in _inUse)
                {
                    // now serves as the running minimum. The strict comparison means the entry
                    // just stamped with now is never evicted, and among ties the first one
                    // enumerated is chosen.
                    if(now > kvp.Value._lastUsed)
                    {
                        oldest = kvp.Value;
                        now = kvp.Value._lastUsed;
                    }
                }
                if(oldest != null)
                {
                    _inUse.Remove(oldest._name);
                    NotifyPropertyChanged(nameof(Items));
                    if (!oldest._readonly || !item._readonly)
                        NotifyPropertyChanged(nameof(EditableItems));
                }
            }
            else if(prevLen != _inUse.Count)
            {
                NotifyPropertyChanged(nameof(Items));
                if(item != null && !item._readonly)
                    NotifyPropertyChanged(nameof(EditableItems));
            }
        }

        static AxisParametersUsage _instance = null;
        /// <summary>The singleton instance of this object</summary>
        public static AxisParametersUsage Instance
        {
            get
            {
                // The instance is created lazily on first access.
                if (_instance == null)
                    _instance = new AxisParametersUsage();
                return _instance;
            }
        }

        /// <summary>The list of the axis parameters last used</summary>
        public IEnumerable<string> Items => _inUse.OrderByDescending(v => v.Value._lastUsed).Select(p => p.Value._name);
        /// <summary>The editable list of the axis parameters last used</summary>
        public IEnumerable<string> EditableItems => _inUse.OrderByDescending(v => v.Value._lastUsed).Where(p => !p.Value._readonly).Select(p => p.Value._name);

        /// <summary>The initial list of axis parameters used to populate the drop-down dialogs</summary>
        static Item[] _initialList = 
            {
             new Item { _name = "DPOS", _readonly = true},
             new Item { _name = "MPOS", _readonly = true},
             new Item { _name = "FE", _readonly = true},
             new Item { _name = "FE_LIMIT", _readonly = false},
             new Item { _name = "AXISSTATUS", _readonly = true},
             new Item { _name = "SPEED", _readonly = false},
             new Item { _name = "ACCEL", _readonly = false},
             new Item { _name = "DECEL", _readonly = false},
             new Item { _name = "REMAIN", _readonly = true},
             new Item { _name = "SERVO", _readonly = false},
             new Item { _name = "MTYPE", _readonly = true}
            };
    }
}
