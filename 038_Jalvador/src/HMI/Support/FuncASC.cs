using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	/// <summary>
	/// A <see cref = "ExprParser.FuncCall2 FuncCall2" />.
	/// </summary>
	/// <remarks>
	/// The usual boilerplate where param1 type is the expression type, param2 type is any but numeric.
	///</remarks>
	///
	internal class FuncASC : ExprParser.FuncCall2 {
		// Returns zero for invalid string or no string parameter but does not abort the expression on failure

		public FuncASC(IDataPoint param1Expr, IDataPoint param2Expr) : base(param1Expr,param2Expr) {
			_lastIndex = 0;
		}
		/// <summary>
		/// An empty or non-string source gives 0 before the index is even evaluated.
		/// </summary>
		protected override object Calculate() {
			UpdateParam1Value();
			String src=_lastParam1Value as String;
			if (String.IsNullOrEmpty(src)) { 
				return 0; 
			}

			UpdateParam2Value();
			// A missing or invalid index defaults to 0, the first character. A fractional index is
			// truncated.
			_lastIndex=ExprParser.IsValidOperand(_lastParam2Value)?(int)(double)ObjectFactory.ChangeType(_lastParam2Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false):0;
			// An index outside the string returns 0 instead of throwing. For example, ASC("AB",5)
			// is 0.
			int r = _lastIndex >= 0 && _lastIndex < src.Length ? src[_lastIndex] : 0; ;
			return r;
		}
		public override System.Type ValueType { get { return typeof(int); } }
		public override string Description { get { return Param2Expr!=null?String.Format("Function call: {0}({1},{2})", "ASC", Param1Expr.Description,Param2Expr.Description):String.Format("Function call: {0}({1})", "ASC", Param1Expr.Description); } }
		private int _lastIndex;
	}
}
