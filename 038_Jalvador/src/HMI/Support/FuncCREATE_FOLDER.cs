using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a folder path and attempts to create it in the current project.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncCREATE_FOLDER : ExprParser.FuncCall1 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncCREATE_FOLDER(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true, so creation is attempted on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFolder = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
			// An empty path returns undefined, so the flash root itself is never passed to the
			// create call.
			if (String.IsNullOrEmpty(strFolder))
        return TGD.UndefinedValue;
      
      return FileSupport.CreateFolder(SharedEnvironment.Instance.FlashRoot,strFolder);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcCreateFolder", Param1Expr.Description); } }
  }
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a folder path and attempts to delete it from the current project.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncDELETE_FOLDER : ExprParser.FuncCall1 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncDELETE_FOLDER(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true, so the delete runs on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFolder = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      // An empty path returns undefined before deleting, so the flash root itself is never the
      // target.
      if (String.IsNullOrEmpty(strFolder))
        return TGD.UndefinedValue;

      return FileSupport.DeleteFolder(SharedEnvironment.Instance.FlashRoot,strFolder);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcDeleteFolder", Param1Expr.Description); } }
  }
}
