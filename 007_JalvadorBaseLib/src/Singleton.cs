using System.Runtime.CompilerServices;

namespace Jalvador.BaseLib
{
    /// <summary>
    /// A base class for singletons
    /// </summary>
    /// <typeparam name="T">type base for the singleton</typeparam>
    public class Singleton<T> where T : new()
    {
        private static T _theInstance;

        /// <summary>
        /// Runs once, on first use of Singleton&lt;T&gt;, so Instance is never null for reference
        /// types.
        /// </summary>
        static Singleton() {
            _theInstance = new T();
        }

        public static T Instance
        {
            get { return _theInstance; }
        }
    }
}
