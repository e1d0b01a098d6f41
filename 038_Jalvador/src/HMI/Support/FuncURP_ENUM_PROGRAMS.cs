using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
	/// </summary>
	/// <remarks>
	/// A function that takes a search string and returns a  tab seperated list of programs at the root of the current workspace.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
	///
  class FuncURP_ENUM_PROGRAMS : ExprParser.FuncCall1 {
    public FuncURP_ENUM_PROGRAMS(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true so the listing reflects the current flash contents on every
    /// evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      // A missing or invalid filter falls back to an empty string, so enumeration still runs.
      string strFilter = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;

      return FileSupport.urpEnumPrograms(SharedEnvironment.Instance.FlashRoot,strFilter);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpEnumPrograms", Param1Expr.Description); } }
  }
}
