/*
 * Hands out one shared boxed object for each bool value, so boxing true or false reuses the same
 * two objects.
 */
namespace Jalvador.BaseLib {
    
    public static class BoxedBool {
        public static readonly object _true = true;
        public static readonly object _false = false;

        public static object True { get { return _true; } }
        public static object False { get { return _false; } }

        /// <summary>
        /// Returns one of the two cached objects, so nothing new is allocated.
        /// </summary>
        public static object Box(bool value) {
            if (value) return _true;
            return _false;
        }
    }
    
} // namespace Jalvador.BaseLib
