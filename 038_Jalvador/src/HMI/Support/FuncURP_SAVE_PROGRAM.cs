using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall2 FuncCall2" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a program filename and a folder path and attempts to save it from the currently defined project.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncURP_SAVE_PROGRAM : ExprParser.FuncCall2 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncURP_SAVE_PROGRAM(IDataPoint param1, IDataPoint param2) : base(param1, param2) { }
    /// <summary>
    /// NeedUpdate is forced true, so the save runs on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFile = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      if (String.IsNullOrEmpty(strFile))
        return TGD.UndefinedValue;

      UpdateParam2Value();
      // A missing folder becomes an empty string. Only the file name is required.
      string strFolder = ExprParser.IsValidOperand(_lastParam2Value)?_lastParam2Value.ToString():String.Empty;

      // The file is passed before the folder, which is the opposite of the load-program call.
      return FileSupport.urpSaveProgram(SharedEnvironment.Instance.FlashRoot,strFile,strFolder,
        SharedEnvironment.Instance.Dynamic.TECPClient,
        SharedEnvironment.Instance.TransmitTimeout);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1},{2})", "lcUrpSaveProgram", Param1Expr.Description, Param2Expr.Description); } }
  }
}
