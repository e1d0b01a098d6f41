/*
 * Less-or-equal comparison that gives its base a predicate on the two operands' Value properties.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_LessOrEqual : Operator_CompareBase
    {
        public Operator_LessOrEqual()
            : base((a, b) => a.Value <= b.Value)
        {
        }

        public override string ToString()
        {
            return "<=";
        }
    }
}
