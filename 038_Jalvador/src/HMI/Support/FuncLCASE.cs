using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
	/// </summary>
	/// <remarks>
	/// The usual boilerplate where param1 type is the expression type.
	///</remarks>
	///
	internal class FuncLCASE : ExprParser.FuncCall1 {
		// Abort expression in the event of an invalid parameter type (use the undefined data point)

		public FuncLCASE(IDataPoint param1Expr) : base(param1Expr) {
		}
		/// <summary>
		/// Any non-string operand gives undefined. Invariant culture keeps the result independent
		/// of the panel's locale.
		/// </summary>
		protected override object Calculate() {
			UpdateParam1Value();
			String src=_lastParam1Value as String;
			return(src==null?TGD.UndefinedValue:src.ToLower(System.Globalization.CultureInfo.InvariantCulture));
		}
		public override System.Type ValueType { get { return typeof(string); } }
		public override string Description { get { return String.Format("Function call: {0}({1})", "LCASE", Param1Expr.Description); } }
	}
}
