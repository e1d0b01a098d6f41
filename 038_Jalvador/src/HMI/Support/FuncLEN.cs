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
	internal class FuncLEN : ExprParser.FuncCall1 {
		// Abort expression in the event of an invalid parameter type (use the undefined data point)

		public FuncLEN(IDataPoint param1Expr) : base(param1Expr) {
		}
		/// <summary>
		/// Any non-string operand, including a number, yields undefined rather than a length. An
		/// empty string gives 0.
		/// </summary>
		protected override object Calculate() {
			UpdateParam1Value();
			String s=_lastParam1Value as String;
			return(s==null?TGD.UndefinedValue:s.Length);
		}
		public override System.Type ValueType { get { return typeof(int); } }
		public override string Description { get { return String.Format("Function call: {0}({1})", "LEN", Param1Expr.Description); } }
	}
}
