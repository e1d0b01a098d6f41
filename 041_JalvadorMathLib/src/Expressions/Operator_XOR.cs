/*
 * Exclusive-or operator that passes two booleans to BoolValue.Xor through its base class. It
 * prints padded with spaces.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_XOR : BinaryOperator<BoolValue>
    {
        public Operator_XOR()
            : base(BoolValue.Xor, OperatorPriority.BooleanHighest)
        {
        }

        public override string Type => BoolValue._Type;

        public override string ToString()
        {
            return " XOR ";
        }

    }
}
