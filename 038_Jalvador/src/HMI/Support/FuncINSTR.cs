/*
 * Implements INSTR, a zero-based ordinal substring search. With three arguments they are start
 * index, text and pattern; with two, they are text and pattern, and the start index keeps its
 * initial 0. Invalid or non-string operands yield the undefined value; otherwise the cached
 * _lastValue is recomputed only when an update call returns true.
 */
using System;

using Jalvador.TECP;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall3 FuncCall3" />.
  /// </summary>
  /// <remarks>
  /// The usual boilerplate where param1 type is the expression type, param2 type is any numeric or none, param3 type is any but numerics.
  ///</remarks>
	///
  class FuncINSTR : ExprParser.FuncCall3 {
    public FuncINSTR(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr)
      : base(param1Expr, param2Expr, param3Expr) { }
    protected override object Calculate() {
      bool updParam1 = UpdateParam1Value();
      if (!ExprParser.IsValidOperand(_lastParam1Value))
        return TGD.UndefinedValue;

      bool updParam2 = UpdateParam2Value();
      if (!ExprParser.IsValidOperand(_lastParam2Value))
        return TGD.UndefinedValue;

      // Whether a third expression exists, not its value, selects the argument layout; when it
      // exists, its value must be valid.
      bool pushIndex = Param3Expr != null;
      bool updParam3 = UpdateParam3Value();
      if (pushIndex && !ExprParser.IsValidOperand(_lastParam3Value))
        return TGD.UndefinedValue;

      if (Param3Expr != null) {
        // The start index is truncated toward zero, so 2.9 gives 2.
        if (updParam1)
          _lastStartIndex = (int)(double)ObjectFactory.ChangeType(_lastParam1Value, typeof(double), System.Globalization.CultureInfo.InvariantCulture, false);
        if (updParam2) {
          _lastToBeSearchedValue = _lastParam2Value as String;
          if (_lastToBeSearchedValue == null)
            return TGD.UndefinedValue;
        }
        if (updParam3) {
          _lastToLookForValue = _lastParam3Value as String;
          if (_lastToLookForValue == null)
            return TGD.UndefinedValue;
        }
      } else {
        if (updParam1) {
          _lastToBeSearchedValue = _lastParam1Value as String;
          if (_lastToBeSearchedValue == null)
            return TGD.UndefinedValue;
        }
        if (updParam2) {
          _lastToLookForValue = _lastParam2Value as String;
          if (_lastToLookForValue == null)
            return TGD.UndefinedValue;
        }
      }

      if (_lastToBeSearchedValue == null || _lastToLookForValue == null)
        return TGD.UndefinedValue;

      if (updParam1 || updParam2 || updParam3) {
        // Empty text gives -1; an empty pattern gives the start index clamped to 0..length, so
        // start 10 in "abc" gives 3.
        if (_lastToBeSearchedValue.Length == 0)
          _lastValue = -1;
				else if (_lastToLookForValue.Length == 0)
					_lastValue = Math.Max(0,Math.Min(_lastStartIndex,_lastToBeSearchedValue.Length));
				else {
					// Clamping keeps IndexOf in range; INSTR(2,"abcabc","bc") searches from 2 and
					// returns 4, while a start past the end searches from the end and returns -1.
					int index = Math.Max(0,Math.Min(_lastStartIndex,_lastToBeSearchedValue.Length));
					_lastValue = _lastToBeSearchedValue.IndexOf(_lastToLookForValue,index,StringComparison.Ordinal);
				}
      }

      // When no parameter changed, the previous result is returned without searching again.
      return _lastValue;
    }

    public override Type ValueType { get { return typeof(int); } }
    public override string Description { get { return Param3Expr==null?String.Format("Function call: {0}({1},{2})", "INSTR", Param1Expr.Description, Param2Expr.Description):String.Format("Function call: {0}({1},{2},{3})", "INSTR", Param1Expr.Description, Param2Expr.Description, Param3Expr.Description); } }
    private string _lastToBeSearchedValue = String.Empty;
    private string _lastToLookForValue = String.Empty;
    private int _lastStartIndex;
  }
}
