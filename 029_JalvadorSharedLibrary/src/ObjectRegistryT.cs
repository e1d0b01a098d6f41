/*
 * Keeps an ordered list of objects without duplicates. Register skips items that Contains already
 * finds, Unregister reports whether the item was present, and enumeration follows registration
 * order.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class ObjectRegistryT<T> : IEnumerable<T>
    {
        /// <summary>
        /// Registering or unregistering while the registry is being enumerated makes the List
        /// enumerator throw.
        /// </summary>
        private List<T> _objects = new List<T>();

        public virtual void Register(T tool)
        {
            // necessary sanity to prevent 2 registrations
            if (_objects.Contains(tool) == false)
            {
                _objects.Add(tool);
            }
        }

        public virtual bool Unregister(T tool)
        {
            return _objects.Remove(tool);
        }

        public virtual bool IsRegistered(T tool)
        {
            return _objects.Contains(tool);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _objects.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _objects.GetEnumerator();
        }
    }
}
