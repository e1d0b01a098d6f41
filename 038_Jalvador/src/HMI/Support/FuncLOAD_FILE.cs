using System;

using Jalvador.TECP;
using Jalvador.HMIClient;

namespace Jalvador.HMI.Support {
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall3 FuncCall3" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a program filename, a folder path and a type (int). It Loads the file from the folder of the current workspace.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncLOAD_FILE : ExprParser.FuncCall3 {
    public FuncLOAD_FILE(IDataPoint param1, IDataPoint param2, IDataPoint param3) : base(param1, param2, param3) { }
    /// <summary>
    /// NeedUpdate is forced true, so the file is reloaded every time the expression is evaluated.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFile = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
      if (String.IsNullOrEmpty(strFile))
        return TGD.UndefinedValue;

      UpdateParam2Value();
      // A missing folder becomes an empty string. Only the file name is mandatory.
      string strFolder = ExprParser.IsValidOperand(_lastParam2Value)?_lastParam2Value.ToString():String.Empty;

      UpdateParam3Value();
			// A missing or invalid type falls back to ProgramType.PMAC. Otherwise the operand is
			// converted to the enum with the final flag set to true, unlike the numeric
			// conversions elsewhere.
			TECPClient.ProgramType t = ExprParser.IsValidOperand(_lastParam3Value)?(TECPClient.ProgramType)ObjectFactory.ChangeType(_lastParam3Value,typeof(TECPClient.ProgramType),System.Globalization.CultureInfo.InvariantCulture,true):TECPClient.ProgramType.PMAC;

      // The file is passed before the folder, along with the resolved program type, the shared
      // client and the transmit timeout.
      return FileSupport.LoadFile(SharedEnvironment.Instance.FlashRoot,strFile,strFolder,t,
        SharedEnvironment.Instance.Dynamic.TECPClient,
        SharedEnvironment.Instance.TransmitTimeout);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1},{2},{3})", "lcLoadFile", Param1Expr.Description, Param2Expr.Description, Param3Expr.Description); } }
  }
  /// <summary>
  /// A <see cref = "ExprParser.FuncCall2 FuncCall2" />.
  /// </summary>
  /// <remarks>
  /// A function that takes a program filename and a folder path. It saves the file in the folder of the current workspace.
  /// <para>This uses the boilerplate code for simple functions where the type of parameters is known at parse time. </para>
  /// </remarks>
  ///
  class FuncSAVE_FILE : ExprParser.FuncCall2 {
    // Abort expression in the event of an invalid parameter type (use the undefined data point)

    public FuncSAVE_FILE(IDataPoint param1, IDataPoint param2) : base(param1, param2) { }
    /// <summary>
    /// NeedUpdate is forced true, so the save is re-issued on every evaluation.
    /// </summary>
    protected override bool NeedUpdate { get { return true; } }
    protected override object Calculate() {
      UpdateParam1Value();
      string strFile = ExprParser.IsValidOperand(_lastParam1Value)?_lastParam1Value.ToString():String.Empty;
			// An empty file name returns undefined before any transfer.
			if (String.IsNullOrEmpty(strFile))
				return TGD.UndefinedValue;
	 	 	
      UpdateParam2Value();
      // A missing folder is passed as an empty string.
      string strFolder = ExprParser.IsValidOperand(_lastParam2Value)?_lastParam2Value.ToString():String.Empty;
      return FileSupport.SaveFile(SharedEnvironment.Instance.FlashRoot,strFile,strFolder,
        SharedEnvironment.Instance.Dynamic.TECPClient,
        SharedEnvironment.Instance.TransmitTimeout);
    }
    public override System.Type ValueType { get { return typeof(string); } }
    public override string Description { get { return String.Format("Function call: {0}({1},{2})", "lcSaveFile", Param1Expr.Description, Param2Expr.Description); } }
  }
}
