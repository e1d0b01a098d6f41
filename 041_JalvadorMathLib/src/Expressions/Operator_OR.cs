/*
 * Logical OR over boolean values with short-circuiting: when the left operand is a valid true, the
 * right provider is never asked for its value.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_OR : BinaryOperator<BoolValue>
    {
        public Operator_OR()
            : base(BoolValue.Or, OperatorPriority.BooleanLowest)
        {
        }

        public override void Evaluate(IValueProvider left, IValueProvider right, IValue result)
        {
            // The result stays invalid unless a valid boolean result is produced below, for
            // example when either side is missing or is not a BoolValue.
            result.HasValidValue = false;

            var leftValue = left.ProvideValue();
            if (leftValue.HasValidValue && leftValue is BoolValue boolValue)
            {
                var boolResult = result as BoolValue;
                if (boolValue.Value == true)
                {
                    boolResult.Value = true;
                    boolResult.HasValidValue = true;
                    return;
                }

                var rightValue = right.ProvideValue();
                if (rightValue.HasValidValue && rightValue is BoolValue rightBool)
                {
                    // The return value is discarded because Or writes straight into boolResult.
                    BoolValue.Or(boolValue, rightBool, boolResult);
                }
            }
        }

        public override string Type => BoolValue._Type;

        public override string ToString()
        {
            return "||";
        }
    }
}
