/*
 * Logical AND over boolean values with short-circuiting: when the left operand is a valid false,
 * the right provider is never asked for its value.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_AND : BinaryOperator<BoolValue>
    {
        public Operator_AND()
            : base(BoolValue.And, OperatorPriority.BooleanNormal)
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
                if (boolValue.Value == false)
                {
                    boolResult.Value = false;
                    boolResult.HasValidValue = true;
                    return;
                }

                var rightValue = right.ProvideValue();
                if (rightValue.HasValidValue && rightValue is BoolValue rightBool)
                {
                    // The return value is discarded because And writes straight into boolResult.
                    BoolValue.And(boolValue, rightBool, boolResult);
                }
            }
        }

        public override string Type => BoolValue._Type;

        public override string ToString()
        {
            return "&&";
        }
    }
}
