/*
 * Unary logical negation that reads only the right provider and ignores the left one. A valid
 * boolean operand is negated into the result holder.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_NOT : IOperator
    {
        public Operator_NOT()
        {
        }

        public void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            // The flag is cleared first, so a missing or non-boolean operand leaves the result
            // invalid.
            result.HasValidValue = false;

            var rightValue = right.ProvideValue();
            if (rightValue.HasValidValue && rightValue is BoolValue rightBool)
            {
                BoolValue.Not(rightBool, result as BoolValue);
            }
        }

        public IValue CreateValueHolder()
        {
            return new BoolValue();
        }

        public string Type => BoolValue._Type;
        /// <summary>
        /// Priority is a plain number here, while the other operators take theirs from
        /// OperatorPriority.
        /// </summary>
        public int Priority => 6;

        public bool IsLeftAssociative => false;

        public bool IsUnary => true;

        public override string ToString()
        {
            return "!";
        }
    }
}
