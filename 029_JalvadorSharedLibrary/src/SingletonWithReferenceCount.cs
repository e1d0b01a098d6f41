/*
 * Shares one T object among all wrapper objects of a closed generic type and counts the live
 * wrappers. The first constructor creates the object through Creator, and later ones increment the
 * count. Each wrapper's Dispose, or its finalizer, decrements once, and the last one disposes the
 * object when it implements IDisposable and clears it. All counting runs under one static lock.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public abstract class SingletonWithReferenceCount<T> : IDisposable where T : class
    {
        /// <summary>
        /// Creator runs inside this base constructor, before any derived constructor body has
        /// executed.
        /// </summary>
        public SingletonWithReferenceCount()
        {
            lock (_lock)
            {
                if (_instance == null)
                {
                    _instance = Creator();
                    _lockCount = 1;
                }
                else
                {
                    _lockCount++;
                }
                // Marks this wrapper as counted, so Dispose decrements only once for it.
                _initialized = true;
            }
        }

        ~SingletonWithReferenceCount()
        {
            Dispose();
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_initialized)
                {
                    _initialized = false;
                    if (_instance != null)
                    {
                        if (_lockCount == 1)
                        {
                            IDisposable disposable = (_instance as IDisposable);
                            if (disposable != null)
                            {
                                disposable.Dispose();
                            }
                            _instance = null;
                            _lockCount = 0;
                        }
                        else
                        {
                            _lockCount--;
                        }
                    }
                }
            }
        }

        public T Instance { get { return _instance; } }

        protected abstract T Creator();

        private bool _initialized = false;

        /// <summary>
        /// Static fields are separate for each closed type SingletonWithReferenceCount&lt;T&gt;, so
        /// each T has its own instance and count.
        /// </summary>
        static private object _lock = new object();
        static private int _lockCount = 0;
        static private T _instance = null;
    }
}
