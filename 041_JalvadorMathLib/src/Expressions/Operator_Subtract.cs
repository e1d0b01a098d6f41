/*
 * Subtraction operator that passes two numbers to NumberValue.Sub through its base class and
 * prints as "-".
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Subtract : BinaryOperator<NumberValue>
    {
        public Operator_Subtract()
            : base(NumberValue.Sub, OperatorPriority.ArithmeticNormal)
        {
        }

        public override string Type => NumberValue._Type;
        public override string ToString()
        {
            return "-";
        }

    }
}
