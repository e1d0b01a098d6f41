/*
 * Implements ABS: the single operand is converted to double with the invariant culture and its
 * absolute value is returned, or the undefined value when the operand is invalid.
 */
using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
	class FuncABS : ExprParser.FuncCall1 {
    public FuncABS(IDataPoint param1Expr) : base(param1Expr) {
    }
    protected override object Calculate() {
      UpdateParam1Value();
      if (!ExprParser.IsValidOperand(_lastParam1Value)) { return TGD.UndefinedValue; }

      double value = (double)ObjectFactory.ChangeType(_lastParam1Value,typeof(double),System.Globalization.CultureInfo.InvariantCulture,false);
      // For example -3.5 gives 3.5.
      return Math.Abs(value);
    }
    public override System.Type ValueType { get { return typeof(double); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "ABS", Param1Expr.Description); } }
  }
}
