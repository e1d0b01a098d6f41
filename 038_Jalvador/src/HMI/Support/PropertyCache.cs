using System;
using System.Collections.Generic;
using System.Reflection;

namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Caches the properties and events of given types.
    /// </summary>
    public class PropertyCache
    {
        /// <summary>
        /// Buckets are chosen by the fifth letter from the end of the type name, so a type called
        /// "TextBox" goes to bucket 'x' - 'A' = 55.
        /// </summary>
        Dictionary<Dictionary<PropertyInfo>> _propCache = new Dictionary<Dictionary<PropertyInfo>>(4, true);
        Dictionary<Dictionary<EventInfo>> _evtCache = new Dictionary<Dictionary<EventInfo>>(4, true);

        public PropertyCache()
        {
            // no other way to create this, nothing to do
        }

        /// <summary>
        /// Returns a dictionary that maps the name of each property
        /// for the given type to a PropertyInfo object. Results are
        /// stored in the cache.
        /// </summary>
        public Dictionary<PropertyInfo> GetProperties(Type t)
        {
            // The key is the full type name, so types that share a simple Name in different
            // namespaces get separate cached entries.
            string key = t.FullName ?? t.Name;
            Dictionary<PropertyInfo> props = _propCache.Get(key);
            if (props == null)
            {
                props = Dictionary<PropertyInfo>.CreatePropertyDictionary(t);
                // Overwrite is requested, but the entry was just found missing, so this only
                // inserts.
                _propCache.Add(key, props, true);
            }
            return props;
        }

        /// <summary>
        /// Returns a dictionary that maps the name of each event for
        /// the given type to an EventInfo object. Results are stored
        /// in the cache.
        /// </summary>
        public Dictionary<EventInfo> GetEvents(Type t)
        {
            string key = t.FullName ?? t.Name;
            Dictionary<EventInfo> evts = _evtCache.Get(key);
            if (evts == null)
            {
                evts = Dictionary<EventInfo>.CreateEventDictionary(t);
                _evtCache.Add(key, evts, true);
            }
            return evts;
        }

        /// <summary>
        /// Clears the internal state of this object. Useful if the
        /// cache became too big.
        /// </summary>
        internal void Clear()
        {
            // After clearing, the next GetProperties or GetEvents call reflects on the type again
            // and builds a new dictionary.
            _evtCache.Clear();
            _propCache.Clear();
        }

        /// <summary>
        /// Provides a dictionary like object built around a list.
        /// </summary>
        private struct Subset
        {
            /// <summary>
            /// Internal field used to track whether the _value field
            /// points to a list or a single key/value pair.
            /// </summary>
            public bool _isList;
            /// <summary>
            /// Internal field that points to a single key/value pair
            /// or a list of key/value pairs depending on the value of
            /// the _isList field.
            /// </summary>
            public object _value;

            /// <summary>
            /// Adds an object with the given name to the subset.
            /// </summary>
            public void Add(string name, object value, bool overwriteExisting)
            {
                // check for an existing item in the list and 
                // replace its value if needed
                int index = InternalGetIndex(name);
                // InternalGetIndex returns -1 when the name is absent, -2 when it matches the
                // single stored pair, and otherwise its position in the list.
                if (index == -1)
                {
                    if (_isList)
                    {
                        List<KeyValuePair<string, object>> list =
                            (List<KeyValuePair<string, object>>)_value;
                        list.Add(new KeyValuePair<string, object>(name, value));
                    }
                    else
                    {
                        // adding first item
                        if (_value == null)
                        {
                            // A single pair is stored directly in _value, and the list is only
                            // allocated once a second distinct name arrives.
                            _value = new KeyValuePair<string, object>(name, value);
                        }
                        else
                        {
                            // convert to a list
                            List<KeyValuePair<string, object>> list = 
                                new List<KeyValuePair<string, object>>();
                            list.Add((KeyValuePair<string, object>)_value);
                            list.Add(new KeyValuePair<string, object>(name, value));
                            _value = list;
                            // Once a list is in use, _isList stays true until the whole map is
                            // cleared.
                            _isList = true;
                        }
                    }
                }
                else if (index == -2)
                {
                    // overwrite is implied in a single-item list
                    if (overwriteExisting)
                    {
                        _value = new KeyValuePair<string, object>(name, value);
                    }
                }
                else
                {
                    // we need to replace an existing value in the list
                    if (overwriteExisting)
                    {
                        List<KeyValuePair<string, object>> list =
                            (List<KeyValuePair<string, object>>)_value;
                        list[index] = new KeyValuePair<string, object>(name, value);
                    }
                }
            }

            /// <summary>
            /// Finds and returns the value with the given key.
            /// </summary>
            internal object Get(string name)
            {
                int index = InternalGetIndex(name);
                if (index == -1)
                {
                    return null;
                }
                else if (index == -2)
                {
                    return ((KeyValuePair<string, object>)_value).Value;
                }
                else
                {
                    KeyValuePair<string, object> vKey = ((List<KeyValuePair<string, object>>)_value)[index];
                    return vKey.Value;
                }
            }

            private int InternalGetIndex(string name)
            {
                if (_value != null)
                {
                    if (_isList)
                    {
                        List<KeyValuePair<string, object>> list =
                            (List<KeyValuePair<string, object>>)_value;
                        for (int i = 0; i < list.Count; i++)
                        {
                            // Matching is ordinal and case-sensitive, so "Text" and "text" are
                            // separate entries.
                            if (String.CompareOrdinal(list[i].Key, name) == 0)
                            {
                                return i;
                            }
                        }
                    }
                    else
                    {
                        KeyValuePair<string, object> item = (KeyValuePair<string, object>)_value;
                        if (String.CompareOrdinal(item.Key, name) == 0)
                        {
                            return -2;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Implements a lookup table. Subset objects are used as entries
        /// in a table for storing objects that have the same letter in a
        /// particular location in their key. Objects are found in the table
        /// using minimal hashing and then searching through a small subset
        /// of items.
        /// </summary>
        public class Dictionary<T> where T : class
        {
            private int _keyLetterIndex;
            private bool _keyLetterIndexFromEnd;

            public static Dictionary<PropertyInfo> CreatePropertyDictionary(Type t)
            {
                PropertyInfo[] props = t.GetProperties(
                    BindingFlags.Instance | BindingFlags.Public);
                Dictionary<PropertyInfo> cache = 
                    new Dictionary<PropertyInfo>(3, false);
                for (int i = 0; i < props.Length; i++)
                {
                    // With replaceExisting false, when the type reports two properties with the
                    // same name, the one that comes first is kept.
                    cache.Add(props[i].Name, props[i], false);
                }
                return cache;
            }

            public static Dictionary<EventInfo> CreateEventDictionary(Type t)
            {
                EventInfo[] evts = t.GetEvents(
                    BindingFlags.Instance | BindingFlags.Public);
                Dictionary<EventInfo> cache = 
                    new Dictionary<EventInfo>(3, false);
                for (int i = 0; i < evts.Length; i++)
                {
                    cache.Add(evts[i].Name, evts[i], false);
                }
                return cache;
            }

            /// <summary>
            /// The 58 slots cover 'A' (0) through 'z' (57), including the six punctuation
            /// characters between 'Z' and 'a'.
            /// </summary>
            Subset[] _map = new Subset[26 + 32];

            /// <summary>
            /// Initializes a dictionary using:
            /// - keyLetterIndex: use the letter at this index position to decide which table index to use for adding/fetching items
            /// - fromEnd: if true, start looking from the end of the key instead of from the beginning
            /// </summary>
            public Dictionary(uint keyLetterIndex, bool fromEnd)
            {
                _keyLetterIndex = (int) keyLetterIndex;
                _keyLetterIndexFromEnd = fromEnd;
            }

            private int GetMapIndex(string key)
            {
                int pos;
                if (_keyLetterIndexFromEnd)
                {
                    // Counting from the end, a key shorter than the chosen offset falls back to
                    // its first character. With offset 4, "Name" gives pos -1, which becomes 0.
                    pos = key.Length - _keyLetterIndex - 1;
                    if (pos < 0)
                    {
                        pos = 0;
                    }
                }
                else
                {
                    // Counting from the start, a key shorter than the offset uses its last
                    // character. With offset 3, "Id" uses 'd', giving index 35.
                    pos = _keyLetterIndex >= key.Length ? key.Length - 1 : _keyLetterIndex;
                }
                // convert the key to a table index
                int index = (int) (key[pos] - 'A');
                // Digits and characters below 'A' or above 'z' all share slot 29 with keys whose
                // chosen letter is '^'.
                if (index < 0 || index >= _map.Length)
                {
                    // assume its a special character
                    return 29;
                }
                return index;
            }

            /// <summary>
            /// Adds an item to the table with the given key.
            /// </summary>
            public void Add(string name, object obj, bool replaceExisting)
            {
                // Subset is a struct, so it must be changed through the array element. Copying it
                // into a local first would drop the change.
                _map[GetMapIndex(name)].Add(name, obj, replaceExisting);
            }

            public T Get(string name)
            {
                // An empty name returns null here, because GetMapIndex would otherwise index past
                // the end of the key.
                if (name.Length == 0)
                {
                    return default(T);
                }
                // A missing name yields null, which GetProperties and GetEvents treat as a cache
                // miss.
                return (T) _map[GetMapIndex(name)].Get(name);
            }

            /// <summary>
            /// Clears this dictionary's internal state.
            /// </summary>
            internal void Clear()
            {
                // This resets every Subset to its default, meaning a null _value and _isList
                // false, which is the same as an empty slot.
                Array.Clear(_map, 0, _map.Length);
            }
        }

    }
}
