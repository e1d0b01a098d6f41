using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// A <see cref = "ExprParser.FuncCall2 FuncCall2" />.
	/// </summary>
	/// <remarks>
	/// The usual boilerplate where param1 type is the expression type, param2 type is any numeric.
	///</remarks>
	///
	internal class FuncCHR : ExprParser.FuncCall2 {
		// Abort expression in the event of an invalid parameter type (use the undefined data point)

		public FuncCHR(IDataPoint param1Expr, IDataPoint param2Expr) : base(param1Expr,param2Expr) {
		}
		protected override object Calculate() {
			UpdateParam1Value();
			if (!ExprParser.IsValidOperand(_lastParam1Value)) { return TGD.UndefinedValue; }
			// The double is cast to uint, so negative or fractional codes wrap or truncate instead
			// of failing.
			uint c=(uint)(double)ObjectFactory.ChangeType(_lastParam1Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);

			UpdateParam2Value();
			// When the second argument is missing or zero, only the low seven bits are kept. With
			// 0xC1, that gives 0x41.
			int ignoreTop=ExprParser.IsValidOperand(_lastParam2Value)?(int)(double)ObjectFactory.ChangeType(_lastParam2Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false):0;
			return((char)(ignoreTop==0?(c & 0x7f):c)).ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		public override System.Type ValueType { get { return typeof(string); } }
		public override string Description { get { return String.Format("Function call: {0}({1})", "CHR", Param1Expr.Description); } }
	}
}
