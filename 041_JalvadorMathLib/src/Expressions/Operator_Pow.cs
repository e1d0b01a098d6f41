/*
 * Power operator that passes two numbers to NumberValue.Pow through its base class and prints as
 * "^".
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Pow : BinaryOperator<NumberValue>
    {
        public Operator_Pow()
            : base(NumberValue.Pow, OperatorPriority.ArithmeticHighest)
        {
        }

        public override string Type => NumberValue._Type;

        /// <summary>
        /// Reported as right-associative, the usual reading under which 2^3^2 means 2^(3^2) = 512.
        /// </summary>
        public override bool IsLeftAssociative => false;

        public override string ToString()
        {
            return "^";
        }
    }
}
