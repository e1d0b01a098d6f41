/*
 * Wraps the sources an expression reads values from behind one operand type: a literal that
 * returns a fixed value, and a provider-backed operand that forwards Type, ProvideValue and
 * ToString to the object it wraps.
 */
using System;

namespace Jalvador.MathLib.Expressions
{
    public abstract class Operand : IValueProvider
    {
        public abstract string Type { get; }

        public abstract IValue ProvideValue();
    }

    public class Operand_Literal : Operand
    {
        private IValue _literal;
        public Operand_Literal(IValue literal)
        {
            _literal = literal;
        }

        public override string Type { get { return _literal.Type; } }
        public override IValue ProvideValue()
        {
            // Returns the stored instance itself, so every caller shares the same value object.
            return _literal;
        }
        public override string ToString()
        {
            return _literal.ToString();
        }
    }

    public class Operand_ValueProvider : Operand
    {
        private IValueProvider _valueProvider;
        public Operand_ValueProvider(IValueProvider valueProvider)
        {
            _valueProvider = valueProvider;
        }

        public override string Type { get { return _valueProvider.Type; } }
        /// <summary>
        /// Asks the wrapped provider on each call rather than caching, so repeated evaluation sees
        /// its current value.
        /// </summary>
        public override IValue ProvideValue()
        {
            return _valueProvider.ProvideValue();
        }
        public override string ToString()
        {
            return _valueProvider.ToString();
        }
    }
}
