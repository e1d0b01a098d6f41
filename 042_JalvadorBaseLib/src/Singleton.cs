/*
 * Gives each type T one shared instance, built by its parameterless constructor during static
 * initialization.
 */
namespace Jalvador.BaseLib {
    public class Singleton<T> where T : new() {
#pragma warning disable 414
        private static T _theInstance = default(T) != null ? default(T) : new T();
#pragma warning restore

        public static T Instance { get { return Singleton<T>._theInstance; } }
    }

}
