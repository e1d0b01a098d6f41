using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a search string and returns a  tab seperated list of projects found on the flash.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
	///
  class FuncURP_ENUM_PROJECTS : ExprParser.FuncCall1 {
    public FuncURP_ENUM_PROJECTS(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true so the flash is re-listed on every evaluation, even when the
    /// filter has not changed.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      // An invalid filter is passed as an empty string rather than aborting the expression.
      string strFilter = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;

      return FileSupport.urpEnumProjects(SharedEnvironment.Instance.FlashRoot,strFilter);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpEnumProjects", Param1Expr.Description); } }
  }
}
