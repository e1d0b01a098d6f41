using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes the project name to save and attempts to save it. The project must be starred for this function to success.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncURP_SAVE_PROJECT : ExprParser.FuncCall1 {
    public FuncURP_SAVE_PROJECT(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true, so the save runs on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      // Unlike load and delete, an empty or invalid name is still passed to the save call rather
      // than returning undefined.
      string strProj = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      return FileSupport.urpSaveProject(SharedEnvironment.Instance.FlashRoot,strProj,
        SharedEnvironment.Instance.Dynamic.TECPClient,
        SharedEnvironment.Instance.TransmitTimeout);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpSaveProject", Param1Expr.Description); } }
  }
}
