using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall2 FuncCall2" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a search spec and a folder path and returns a tab seperated list of files in the sub-folder of the current project that match the spec.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncENUM_FILES : ExprParser.FuncCall2 {
    public FuncENUM_FILES(IDataPoint param1, IDataPoint param2) : base(param1, param2) { }
    /// <summary>
    /// NeedUpdate is forced true so the file list tracks the flash on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFilter = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;

      UpdateParam2Value();
      string strFolder = ExprParser.IsValidOperand(_lastParam2Value)?_lastParam2Value.ToString():String.Empty;

      // The folder is passed before the filter, which is the reverse of the expression's argument
      // order. Both default to an empty string.
      return FileSupport.EnumFiles(SharedEnvironment.Instance.FlashRoot,strFolder,strFilter);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1},{2})", "lcEnumFiles", Param1Expr.Description, Param2Expr.Description); } }
  }
}
