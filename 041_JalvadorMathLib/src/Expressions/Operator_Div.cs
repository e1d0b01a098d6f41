/*
 * Division operator that passes two numbers to NumberValue.Div through its base class and prints
 * as "/".
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Div : BinaryOperator<NumberValue>
    {
        public Operator_Div()
            : base(NumberValue.Div, OperatorPriority.ArithmeticHigh)
        {
        }

        public override string Type => NumberValue._Type;

        public override string ToString()
        {
            return "/";
        }
    }
}
