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
  class FuncRIGHT : ExprParser.FuncCall2 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncRIGHT(IDataPoint param1Expr, IDataPoint param2Expr)
      : base(param1Expr, param2Expr) {
      _lastValue = String.Empty;
    }
    /// <summary>
    /// The caching is the same as LEFT: the length is reparsed only on change, and the result is
    /// recomputed only when an input changed.
    /// </summary>
    protected override object Calculate() {
      bool updParam1 = UpdateParam1Value();
      String src = _lastParam1Value as String;
      if (src == null)
        return TGD.UndefinedValue;

      bool updParam2 = UpdateParam2Value();
      if (!ExprParser.IsValidOperand(_lastParam2Value))
        return TGD.UndefinedValue;

      if (updParam2)
        _lastLen = (int)(double)ObjectFactory.ChangeType(_lastParam2Value, typeof(double), System.Globalization.CultureInfo.InvariantCulture, false);

      if (updParam1 || updParam2) {
        // The count is clamped so that src.Length-c is never negative. For example, RIGHT("abc",5)
        // gives "abc".
        int c = Math.Max(0,Math.Min(src.Length,_lastLen));
        _lastValue = src.Substring(src.Length-c,c);
      }

      return _lastValue;
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1},{2})", "RIGHT", Param1Expr.Description, Param2Expr.Description); } }
    private int _lastLen;
  }
}
