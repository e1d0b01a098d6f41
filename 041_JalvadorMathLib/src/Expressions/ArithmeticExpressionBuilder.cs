/*
 * Turns a token array into an arithmetic value provider by handing the generic ExpressionBuilder a
 * lookup that maps +, -, *, /, MOD, ^ and . to operator objects. Each operator is created once in
 * a static field and shared by every lookup, and a null parser becomes the DoubleParser singleton,
 * which reads invariant-culture doubles.
 */
using Jalvador.BaseLib;

namespace Jalvador.MathLib.Expressions
{
    public class ArithmeticExpressionBuilder : ExpressionBuilder
    {
        public const string OP_ADD = "+";
        public const string OP_SUB = "-";
        public const string OP_MULT = "*";
        public const string OP_DIV = "/";
        public const string OP_MOD = "MOD";
		public const string OP_POW = "^";
		public const string OP_BIT_VALUE = ".";

		// static members - cache variable and object initializations for efficiency
		private static IOperator _opAdd = new Operator_Add();
		private static IOperator _opSub = new Operator_Subtract();
		private static IOperator _opMult = new Operator_Mult();
		private static IOperator _opDiv = new Operator_Div();
		private static IOperator _opMod = new Operator_Mod();
		private static IOperator _opPow = new Operator_Pow();
		private static IOperator _optBitValue = new Operator_BitValue();

		public static IOperator IsTokenOperator(string token)
        {
            if (token == OP_ADD) return _opAdd;
			 else if (token == OP_SUB) return _opSub;
			 else if (token == OP_MULT) return _opMult;
			 else if (token == OP_DIV) return _opDiv;
			 else if (string.Compare(token,OP_MOD,true)==0) return _opMod;
			 else if (token == OP_POW) return _opPow;
			 else if (token == OP_BIT_VALUE) return _optBitValue;

            // Any token not listed above, such as "2.5" or "mod " with a trailing space, gets
            // null.
            return null;
        }


        public static IValueProvider BuildExpression(
            string[] tokenizedExpression,
            int start, int end,
            IExternalValueProvider externalProvider, IValueParser valueParser)
        {
			return ExpressionBuilder.BuildExpression(
                tokenizedExpression, start, end, 
                externalProvider,
                valueParser ?? Singleton<DoubleParser>.Instance,
                IsTokenOperator);		
        }

	}
}
