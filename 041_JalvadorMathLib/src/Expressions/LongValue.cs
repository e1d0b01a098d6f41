/*
 * A mutable long value that also parses itself. TryParse stores the parsed number in this same
 * instance and returns it as the result, so parsing again overwrites earlier results. On failure
 * it returns the shared NoValue and marks this instance invalid, but keeps the old number. Parsing
 * uses the invariant culture and allows signs, spaces and thousands separators, so "1,000" gives
 * 1000.
 */
using System.Globalization;

namespace Jalvador.MathLib.Expressions
{
    public class LongValue : IValue, IValueParser
    {
        private long _value;

        public LongValue()
        {
            HasValidValue = false;
        }

        public LongValue(long value)
        {
            _value = value;
            HasValidValue = true;
        }

        public static string _Type
        {
            get
            {
                return "long";
            }
        }

        public string Type { get { return _Type; } }

        object IValue.Value
        {
            get { return _value; }
        }

        public long Value
        {
            get { return _value; }
            // Setting the value does not change HasValidValue.
            set { _value = value; }
        }

        public bool HasValidValue { get; set; }

        public bool TryParse(string value, out IValue result)
        {
            var l = 0L;
            if (long.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out l))
            {
                _value = l;
                HasValidValue = true;
                result = this;
                return true;
            }
            HasValidValue = false;
            result = NoValue.Instance;
            return false;
        }
    }
}
