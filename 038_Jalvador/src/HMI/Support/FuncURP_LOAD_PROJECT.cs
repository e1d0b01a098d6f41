using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a project name and attempts to load it. The project must be starred for this function to success.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncURP_LOAD_PROJECT : ExprParser.FuncCall1 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncURP_LOAD_PROJECT(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true, so the load is repeated every time the expression is evaluated.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strProj = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      // An empty or invalid name returns undefined without touching the flash or the controller.
      if (String.IsNullOrEmpty(strProj))
        return TGD.UndefinedValue;

      // This uses the shared client connection and transmit timeout from the environment
      // singleton.
      return FileSupport.urpLoadProject(SharedEnvironment.Instance.FlashRoot,strProj,
        SharedEnvironment.Instance.Dynamic.TECPClient,
        SharedEnvironment.Instance.TransmitTimeout);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpLoadProject", Param1Expr.Description); } }
  }
}
