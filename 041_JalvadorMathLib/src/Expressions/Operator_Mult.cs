/*
 * Multiplication operator that passes two numbers to NumberValue.Mult through its base class and
 * prints as "*".
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Mult : BinaryOperator<NumberValue>
    {
        public Operator_Mult()
            : base(NumberValue.Mult, OperatorPriority.ArithmeticHigh)
        {
        }

        public override string Type => NumberValue._Type;

        public override string ToString()
        {
            return "*";
        }
    }
}
