/*
 * Greater-than comparison that gives its base a predicate on the two operands' Value properties.
 */
namespace Jalvador.MathLib.Expressions
{
    public class Operator_Greater : Operator_CompareBase
    {
        public Operator_Greater()
            : base((a, b) => a.Value > b.Value)
        {
        }

        public override string ToString()
        {
            return ">";
        }
    }
}
