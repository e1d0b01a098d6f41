using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall1 FuncCall1" />.
	/// </summary>
	/// <remarks>
	/// A function that takes a search spec and returns a tab seperated list of folders in the current project that match the spec.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncENUM_FOLDERS : ExprParser.FuncCall1 {
    public FuncENUM_FOLDERS(IDataPoint param) : base(param) { }
    /// <summary>
    /// NeedUpdate is forced true so the folder list is fresh on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      // An invalid filter becomes an empty string instead of aborting.
      string strFilter = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;

      return FileSupport.EnumFolders(SharedEnvironment.Instance.FlashRoot,strFilter);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1})", "lcEnumFolders", Param1Expr.Description); } }
  }
}
