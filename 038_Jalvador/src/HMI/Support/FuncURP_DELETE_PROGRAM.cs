using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a program filename and attempts to delete it.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncURP_DELETE_PROGRAM : ExprParser.FuncCall1 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncURP_DELETE_PROGRAM(IDataPoint param1) : base(param1) { }
    /// <summary>
    /// NeedUpdate is forced true, so the delete is attempted on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFile = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      // An empty file name returns undefined and deletes nothing.
      if (String.IsNullOrEmpty(strFile))
        return TGD.UndefinedValue;
      
      // This goes through the general file delete, relative to the flash root.
      return FileSupport.DeleteFile(SharedEnvironment.Instance.FlashRoot,strFile);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcUrpDeleteProgram", Param1Expr.Description); } }
  }
}
