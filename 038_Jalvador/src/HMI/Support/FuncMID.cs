using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall3 FuncCall3" />.
  /// </summary>
  /// <remarks>
  /// The usual boilerplate where param1 type is the expression type, param2 type is any numeric or undefined, param3 type is any but numerics.
  ///</remarks>
	///
  class FuncMID : ExprParser.FuncCall3 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncMID(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr)
      : base(param1Expr, param2Expr, param3Expr) {
      _lastValue = String.Empty;
    }
    /// <summary>
    /// The index is zero-based. With no third argument, everything from the index to the end is
    /// returned.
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
        _lastIndex = (int)(double)ObjectFactory.ChangeType(_lastParam2Value, typeof(double), System.Globalization.CultureInfo.InvariantCulture, false);

      // With the third argument absent, no length check is done and the string is taken to its
      // end.
      bool trimToEnd = Param3Expr == null;
      bool updParam3 = UpdateParam3Value();
      if (Param3Expr != null && !ExprParser.IsValidOperand(_lastParam3Value))
        return TGD.UndefinedValue;
      if (updParam3)
        _lastLength = (int)(double)ObjectFactory.ChangeType(_lastParam3Value, typeof(double), System.Globalization.CultureInfo.InvariantCulture, false);

      if (updParam1 || updParam2 || updParam3) {
        // The start is clamped to 0..Length, so a start past the end yields an empty string rather
        // than an exception.
        int c = Math.Max(0,Math.Min(src.Length,_lastIndex));
        if (trimToEnd)
          _lastValue = src.Substring(c);
        else {
          // The length is clamped to what remains after the start. MID("abcdef",4,10) gives "ef".
          int l2 = Math.Max(0,Math.Min(src.Length-c,_lastLength));
          _lastValue = src.Substring(c,l2);
        }
      }

      return _lastValue;
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return Param3Expr==null?String.Format("Function call: {0}({1},{2})", "MID", Param1Expr.Description, Param2Expr.Description):String.Format("Function call: {0}({1},{2},{3})", "MID", Param1Expr.Description, Param2Expr.Description, Param3Expr.Description); } }
    private int _lastIndex;
    private int _lastLength;
  }
}
