/*
 * Implements INT, which truncates its operand toward zero after converting it to double with the
 * invariant culture; an invalid operand yields the undefined value.
 */
using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	class FuncINT : ExprParser.FuncCall1 {
    public FuncINT(IDataPoint param1Expr) : base(param1Expr) {
    }
    protected override object Calculate() {
      UpdateParam1Value();
      if (!ExprParser.IsValidOperand(_lastParam1Value)) { return TGD.UndefinedValue; }

      double value = (double)ObjectFactory.ChangeType(_lastParam1Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);
      // Uses Ceiling for negatives and Floor otherwise, so -2.7 gives -2 and 2.7 gives 2.
      return value<0.0?Math.Ceiling(value):Math.Floor(value);
    }
    public override System.Type ValueType { get { return typeof(int); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "INT", Param1Expr.Description); } }
  }
}
