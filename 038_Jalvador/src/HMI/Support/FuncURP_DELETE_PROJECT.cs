using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a project name and attempts to delete it. The project must be starred for this function to success.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
	///
  class FuncURP_DELETE_PROJECT : ExprParser.FuncCall1 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncURP_DELETE_PROJECT(IDataPoint param1) : base(param1) { }
    /// <summary>
    /// NeedUpdate is forced true, so the delete is attempted on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strProj = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      // A blank name returns undefined before any delete is attempted.
      if (String.IsNullOrEmpty(strProj))
        return TGD.UndefinedValue;

      return FileSupport.urpDeleteProject(SharedEnvironment.Instance.FlashRoot,strProj);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpDeleteProject", Param1Expr.Description); } }
  }
}
