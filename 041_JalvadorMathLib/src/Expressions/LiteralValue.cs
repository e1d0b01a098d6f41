/*
 * Holds a text result. TryParse accepts any string, stores it as it is and marks the value valid,
 * so parsing a literal never fails.
 */
using System;

namespace Jalvador.MathLib.Expressions
{
    public class LiteralValue : IValue, IValueParser
    {
        private string _value = String.Empty;

        object IValue.Value => this._value;
        public string Value { get => this._value; set => this._value = value; }

        public bool HasValidValue { get; set; }

        /// <summary>
        /// A null input is stored unchanged as well, and ToString then returns that null.
        /// </summary>
        public bool TryParse(string value, out IValue result)
        {
            this._value = value;
            this.HasValidValue = true;
            result = this;
            return true;
        }

        public static string _Type { get; } = "literal";
        public string Type
        {
            get => _Type;
        }

        public override string ToString()
        {
            return this._value;
        }

    }
}
