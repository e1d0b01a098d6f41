/*
 * Remainder operator that passes two numbers to NumberValue.Mod through its base class, so
 * operands are truncated to integers first.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Mod : BinaryOperator<NumberValue>
    {
        public Operator_Mod()
            : base(NumberValue.Mod, OperatorPriority.ArithmeticHigh)
        {
        }

        public override string Type => NumberValue._Type;

        public override string ToString()
        {
            return "%";
        }
    }
}
