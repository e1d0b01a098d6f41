/*
 * Recognises bit-number expressions through Parser_BAS.IsBitNumberOperation and turns them into
 * OperatorExpression objects. These combine a variable's runtime value with a fixed bit number
 * through Operator_BitValue. All three entry points parse the text the same way. Text that does
 * not match gives false, an empty list, or null.
 */
using System;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.MathLib.Expressions;
using System.Linq;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.TextEditing
{
	static public class OperatorRuntimeValueProviderBuilder
	{
		static public bool HasExpresion(string expression)
		{
			string varPath;
			int bitNum;
			return Parser_BAS.IsBitNumberOperation(expression, out varPath, out bitNum);
		}

		/// <summary>
		/// Returns a single-element list holding the variable path for a matching expression, so
		/// callers can resolve or subscribe to that variable.
		/// </summary>
		static public IEnumerable<string> GetVariablesFromExpression(string expression)
		{
			string varPath;
			int bitNum;
			if (Parser_BAS.IsBitNumberOperation(expression, out varPath, out bitNum))
			{
				return new string[] { varPath };
			}
			return Enumerable.Empty<string>();
		}

		/// <summary>
		/// The getVariable callback resolves the parsed path to a process variable. A null return
		/// is passed straight into the OperatorExpression constructor.
		/// </summary>
		static public IProcessVariable BuildOperatoExpresion(string text, Func<string, IProcessVariable> getVariable)
		{
			string varPath;
			int bitNum;
			if (Parser_BAS.IsBitNumberOperation(text, out varPath, out bitNum))
			{
				var variable = getVariable(varPath);
				Operator_BitValue op = new Operator_BitValue();
				// The bit number is wrapped once and reused as the constant second operand on
				// every evaluation.
				SimpleValueProvider<LongValue> bitvalueProvider = new SimpleValueProvider<LongValue>(new LongValue(bitNum));
				return new OperatorExpression(variable, op, (IOperator o, IValueProvider vp) =>
				{
					LongValue resValue = new LongValue();
					// The variable's converted value is the first operand and the bit number the
					// second. A new result object is created on each call.
					o.Evaluate(vp, bitvalueProvider, resValue);
					return resValue;
				});
			}
			return null;
		}

		/// <summary>
		/// Always returns the same value instance it was constructed with.
		/// </summary>
		public class SimpleValueProvider<T> : IValueProvider where T : IValue
		{
			T _value;
			public SimpleValueProvider(T nv)
			{
				_value = nv;
			}

			public string Type { get { return _value.Type; } }

			public IValue ProvideValue()
			{
				return _value;
			}
		}
	}
}
