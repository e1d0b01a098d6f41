/*
 * Stores tool factories in a list and finds them by the names each factory says it supports.
 * Registering or removing a factory raises the matching event only when the list really changes.
 * Each handler receives the registry and the factory. The registry can also be enumerated
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    class FactoryRegistryBase<T> : IFactoryRegistry<T>, IEnumerable<T>
        where T : IToolFactory
    {
        private List<T> _factories = new List<T>();



        public event FactoryRegistryChangeHandler<T> FactoryRegistered;



        public event FactoryRegistryChangeHandler<T> FactoryUnregistered;



        public void RegisterFactory(T factory)
        {
            // Registering the same factory a second time is ignored and raises no event.
            if (_factories.Contains(factory))
            {
                return;
            }

            _factories.Add(factory);

            // The handler is copied to a local first, so a handler removed between the null check
            // and the call can't leave the call on null.
            FactoryRegistryChangeHandler<T> fr = FactoryRegistered;
            if (fr != null)
            {
                fr(this, factory);
            }
        }



        public bool UnregisterFactory(T factory)
        {
            // Remove returns false when the factory was not in the list. In that case no event
            // fires and the caller gets false.
            if (_factories.Remove(factory) == false)
            {
                return false;
            }

            FactoryRegistryChangeHandler<T> fu = FactoryUnregistered;
            if (fu != null)
            {
                fu(this, factory);
            }

            return true;
        }



        public T GetFactory(string name)
        {
            // SingleOrDefault throws if two factories both support the name, so supported names
            // must not overlap. If none matches, an exception naming the class is thrown.
            T f = _factories.SingleOrDefault(f2 => f2.IsSupported(name));
            if (f == null)
            {
                throw new ApplicationException(
                    String.Format(StringTable.ErrClassXNotRegisteredWithUIFactory, name));
            }
            return f;
        }



        public Boolean HasFactory(String name)
        {
            return _factories.Any(f => f.IsSupported(name));
        }



        public IEnumerator<T> GetEnumerator()
        {
            return _factories.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _factories.GetEnumerator();
        }
    }
}
