/*
 * Equality operator that compares any two values through their string forms. The comparison uses
 * the invariant culture and ignores case, so values of different kinds are equal when they render
 * the same text.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Eq : IOperator
    {
        public virtual void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            var leftValue = left.ProvideValue();
            var rightValue = right.ProvideValue();
            var resultValue = result as BoolValue;
            // Two null operands count as equal and exactly one null as unequal. In every case the
            // result ends up marked valid.
            if (leftValue == null && rightValue == null)
            {
                resultValue.Value = true;
            }
            else if(leftValue != null && rightValue != null)
            {
                // For example, a literal "TRUE" equals a BoolValue true, which renders as "True".
                // A literal "2.0" does not equal the number 2, because the double renders as "2".
                var leftString = leftValue.ToString();
                var rightString = rightValue.ToString();
                resultValue.Value = leftString.Equals(rightString, System.StringComparison.InvariantCultureIgnoreCase);
            }
            else
            {
                resultValue.Value = false;
            }
            result.HasValidValue = true;
        }

        public IValue CreateValueHolder()
        {
            return new BoolValue();
        }

        public string Type => BoolValue._Type;

        public int Priority => (int)OperatorPriority.BooleanHighest1;

        public bool IsLeftAssociative => true;

        public bool IsUnary => false;

        public override string ToString()
        {
            return "=";
        }
    }
}
