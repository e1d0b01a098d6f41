/*
 * Addition operator that passes two numbers to NumberValue.Add through its base class and prints
 * as "+".
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Add : BinaryOperator<NumberValue>
    {
        public Operator_Add()
            : base(NumberValue.Add, OperatorPriority.ArithmeticNormal)
        {
        }

        public override string Type => NumberValue._Type;

        public override string ToString()
        {
            return "+";
        }
    }
}
