namespace Jalvador.HMI.Support
{
	/// <summary>
	/// The bases the expression functions (Func*) derive from, named as members of ExprParser: the
	/// one-, two- and three-parameter function calls of FunctionCall.cs.
	/// </summary>
	public partial class ExprParser
	{
		internal abstract class FuncCall1 : Jalvador.HMI.Support.FuncCall1
		{
			protected FuncCall1(IDataPoint param1Expr)
				: base(param1Expr)
			{
			}
		}

		internal abstract class FuncCall2 : Jalvador.HMI.Support.FuncCall2
		{
			protected FuncCall2(IDataPoint param1Expr, IDataPoint param2Expr)
				: base(param1Expr, param2Expr)
			{
			}
		}

		internal abstract class FuncCall3 : Jalvador.HMI.Support.FuncCall3
		{
			protected FuncCall3(IDataPoint param1Expr, IDataPoint param2Expr, IDataPoint param3Expr)
				: base(param1Expr, param2Expr, param3Expr)
			{
			}
		}
	}
}
