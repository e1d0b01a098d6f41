/*
 * Extends arithmetic expression parsing with comparison and logical operators. The arithmetic
 * builder's lookup resolves each token first. Only when that gives null is the token matched
 * against the ten boolean operator strings, ignoring case. That lookup and a value parser that
 * defaults to ComplexParser are handed to ExpressionBuilder.BuildExpression, which turns a token
 * range into a tree that can be evaluated.
 */
namespace Jalvador.MathLib.Expressions
{
    public class BooleanExpressionBuilder : ArithmeticExpressionBuilder
    {
        public const string OP_EQ = "=";
        public const string OP_NOT_EQ = "<>";
        public const string OP_LESS = "<";
        public const string OP_LESSOREQ = "<=";
        public const string OP_GREATER = ">";
        public const string OP_GREATEROREQ = ">=";
        public const string OP_AND = "AND";
        public const string OP_OR = "OR";
        public const string OP_XOR = "XOR";
        public const string OP_NOT = "NOT";

        /// <summary>
        /// One shared instance per operator is handed out for every matching token in every built
        /// expression, instead of a new one per use.
        /// </summary>
        private static Operator_AND _opAnd = new Operator_AND();
        private static Operator_OR _opOr = new Operator_OR();
        private static Operator_XOR _opXor = new Operator_XOR();
        private static Operator_NOT _opNot = new Operator_NOT();
        private static Operator_Eq _opEq = new Operator_Eq();
        private static Operator_Less _opLess = new Operator_Less();
        private static Operator_LessOrEqual _opLessOrEq = new Operator_LessOrEqual();
        private static Operator_Greater _opGreater = new Operator_Greater();
        private static Operator_GreaterOrEqual _opGreaterOrEq = new Operator_GreaterOrEqual();
        private static Operator_NotEq _opNotEq = new Operator_NotEq();

        /// <summary>
        /// Hides the arithmetic lookup of the same name. Matching is whole-token, so "&lt;=" is
        /// only recognised when the tokenizer delivers it as one token. "and", "And" and "AND" all
        /// give the AND operator. Returns null when nothing matches, which tells the builder to try
        /// the token as a value.
        /// </summary>
        public static IOperator IsTokenOperator(string token)
        {
            var result = ArithmeticExpressionBuilder.IsTokenOperator(token);
            if (result != null)
                return result;

            if (string.Compare(token, OP_AND, true) == 0)
                return _opAnd;
            if (string.Compare(token, OP_OR, true) == 0)
                return _opOr;
            if (string.Compare(token, OP_XOR, true) == 0)
                return _opXor;
            if (string.Compare(token, OP_NOT, true) == 0)
                return _opNot;
            if (string.Compare(token, OP_EQ, true) == 0)
                return _opEq;
            if (string.Compare(token, OP_NOT_EQ, true) == 0)
                return _opNotEq;
            if (string.Compare(token, OP_LESS, true) == 0)
                return _opLess;
            if (string.Compare(token, OP_LESSOREQ, true) == 0)
                return _opLessOrEq;
            if (string.Compare(token, OP_GREATER, true) == 0)
                return _opGreater;
            if (string.Compare(token, OP_GREATEROREQ, true) == 0)
                return _opGreaterOrEq;

            return result;
        }

        /// <summary>
        /// A null valueParser falls back to the ComplexParser singleton, so numbers and booleans
        /// are still read as literals. start and end are inclusive token indices.
        /// </summary>
        public static IValueProvider BuildExpression(string[] tokenizedExpression, int start, int end, IExternalValueProvider externalProvider, IValueParser valueParser)
        {
            var result = ExpressionBuilder.BuildExpression(tokenizedExpression, start, end, externalProvider,
                valueParser ?? BaseLib.Singleton<ComplexParser>.Instance, IsTokenOperator);
            return result;
        }
    }
}
