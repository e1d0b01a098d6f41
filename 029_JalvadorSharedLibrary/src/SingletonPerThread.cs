/*
 * Gives each thread its own T, created on that thread's first Instance read because the field is
 * thread-static.
 */
using System;

namespace Jalvador.SharedLibrary
{
    public class SingletonPerThread<T> where T : new()
    {
        [ThreadStatic]
        private static T _theInstance;

        public static T Instance
        {
            get
            {
                if (_theInstance == null)
                {
                    _theInstance = new T();
                }

                return _theInstance;
            }
        }

    }
}
