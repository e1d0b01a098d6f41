/*
 * Parses a token as a double first and then as a boolean, so a token both accept becomes a double.
 * On failure it returns false with a null result.
 */
namespace Jalvador.MathLib.Expressions
{
    public class ComplexParser : IValueParser
    {
        public bool TryParse(string value, out IValue result)
        {
            if (Jalvador.BaseLib.Singleton<DoubleParser>.Instance.TryParse(value, out result))
                return true;

            if (Jalvador.BaseLib.Singleton<BoolParser>.Instance.TryParse(value, out result))
                return true;

            result = null;
            return false;
        }
    }
}
