/*
 * A single shared value meaning no result. Its private constructor allows only Instance;
 * HasValidValue is always false and ignores writes, and Type and ToString are empty.
 */
namespace Jalvador.MathLib.Expressions
{
    public class NoValue : IValue
    {
        private NoValue()
        {
        }
        
        /// <summary>
        /// A private object, so Value compares equal only to itself.
        /// </summary>
        private static readonly object NO_VALUE = new object();
        public static readonly IValue Instance = new NoValue();

        public string Type
        {
            get { return string.Empty; }
        }

        public object Value
        {
            get { return NO_VALUE; }
        }

        public bool HasValidValue
        {
            get { return false; }
            set { }
        }

        public override string ToString()
        {
            return string.Empty;
        }
    }
}
