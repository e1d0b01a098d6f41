/*
 * Wraps a process variable and turns each change of its runtime value into the result of an
 * operator. The constructor picks a converter from the variable's Type and subscribes to its
 * RuntimeValueChanged. Each change converts the raw value into _value, runs the evaluation
 * callback with this object as the value provider, stores the result as text, and raises this
 * object's own RuntimeValueChanged. All other IProcessVariable members pass through to the wrapped
 * variable. Dispose detaches the subscription.
 */
using System;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.MathLib.Expressions;

namespace Jalvador.SharedLibrary.TextEditing
{
	public class OperatorExpression : IProcessVariable, IValueProvider
	{
		IProcessVariable _processVariable;
		/// <summary>
		/// Receives the operator and this object. It reads the operand through ProvideValue, so it
		/// sees whatever _value the change handler has just set.
		/// </summary>
		Func<IOperator, IValueProvider, IValue> _operatorEvaluation;
		IOperator _valOperator;
		/// <summary>
		/// Text of the last successful evaluation. It stays null until the first change yields a
		/// non-null result.
		/// </summary>
		string _runtimeValue;
		Func<object, IValue> _valueConverter;
		/// <summary>
		/// Stays null until the first runtime value change. Until then ProvideValue returns null.
		/// </summary>
		IValue _value = null;

		public OperatorExpression(IProcessVariable processVariable, IOperator valOperator, Func<IOperator, IValueProvider, IValue> operatorEvaluation)
		{
			_processVariable = processVariable;
			_valOperator = valOperator;
			_operatorEvaluation = operatorEvaluation;
			InitValueConverter();
			// The subscription keeps this object alive for as long as the wrapped variable is.
			// Dispose removes it.
			_processVariable.RuntimeValueChanged += ProcessVariable_RuntimeValueChanged;
		}

		/// <summary>
		/// Chooses one converter per instance from the variable's declared Type: string values
		/// become literals, bool values become BoolValue, and all other types become LongValue.
		/// </summary>
		void InitValueConverter()
		{
			if (_processVariable.Type == typeof(string))
			{
				_valueConverter = ToLiteralValue;
			}
			else if (_processVariable.Type == typeof(bool))
			{
				_valueConverter = ToBoolValue;
			}
			else if (_processVariable.Type == typeof(double) || _processVariable.Type == typeof(float))
			{
				// Floating-point text such as "2.5" is read as a double first, because the bit
				// operator takes whole numbers and Convert.ToInt64 rejects a fractional string.
				_valueConverter = value => ToLongValue(value == null ? null : (object)System.Convert.ToDouble(value));
			}
			else
			{
				// Any remaining type goes through Convert.ToInt64. For example, "12" becomes 12,
				// while non-numeric text throws FormatException inside the change handler.
				_valueConverter = ToLongValue;
			}
		}

		/// <summary>
		/// Like the other converters, a null input returns a default instance with HasValidValue
		/// left unset instead of throwing.
		/// </summary>
		static BoolValue ToBoolValue(object value)
		{
			BoolValue res = new BoolValue();
			if (value != null)
			{
				res.Value = System.Convert.ToBoolean(value);
				res.HasValidValue = true;
			}
			return res;
		}

		static NumberValue ToNumberValue(object value)
		{
			NumberValue res = new NumberValue();
			if (value != null)
			{
				res.Value = System.Convert.ToDouble(value);
				res.HasValidValue = true;
			}
			return res;
		}

		static LongValue ToLongValue(object value)
		{
			LongValue res = new LongValue();
			if (value != null)
			{
				res.Value = System.Convert.ToInt64(value);
				res.HasValidValue = true;
			}
			return res;
		}

		static LiteralValue ToLiteralValue(object value)
		{
			LiteralValue res = new LiteralValue();
			if (value != null)
			{
				res.Value = value.ToString();
				res.HasValidValue = true;
			}
			return res;
		}

		/// <summary>
		/// _value must be assigned before evaluation because the callback pulls it back through
		/// ProvideValue. If the result or its Value is null, the previous _runtimeValue is kept and
		/// no event is raised.
		/// </summary>
		void ProcessVariable_RuntimeValueChanged(object sender, EventArgs e)
		{
			_value = _valueConverter(_processVariable.RuntimeValue);
			var res = _operatorEvaluation(_valOperator, this);
			if (res != null && res.Value != null)
			{
				_runtimeValue = res.Value.ToString();
				NotifyRuntimeValueChanged();
			}
		}

		#region IValueProvider
		/// <summary>
		/// Exposes the .NET type's name, such as "System.Double", as the provider's type string.
		/// </summary>
		string IValueProvider.Type => this.Type.ToString();

		public IValue ProvideValue()
		{
			return _value;
		}
		#endregion

		#region IProcessVariable
		/// <summary>
		/// This is the operator's result text, not the wrapped variable's own value.
		/// </summary>
		public string RuntimeValue => _runtimeValue;
		public string VariablePath => _processVariable.VariablePath;
		public Type Type => _processVariable.Type;
		public string VariableType => _processVariable.VariableType;
		public bool HasRuntimeValue => _processVariable.HasRuntimeValue;
		public bool IsRuntimeValueValid => _processVariable.IsRuntimeValueValid;
		/// <summary>
		/// Throws InvalidCastException if the wrapped variable does not implement
		/// IUpdatableRuntimeValue.
		/// </summary>
		public bool UpdateRuntimeValue(Jalvador.CommunicationsLibrary.ICommunicationsContext context, bool force, string variableInstanceName) => ((IUpdatableRuntimeValue)_processVariable).UpdateRuntimeValue(context, force, null);
		public string SourceString(Jalvador.CommunicationsLibrary.ICommunicationsContext context) => null;

		/// <summary>
		/// Both subscription calls require the wrapped variable to implement IRuntimeObject.
		/// </summary>
		public void Subscribe(Jalvador.CommunicationsLibrary.ICommunicationsContext context) => ((IRuntimeObject)_processVariable).Subscribe(context);

		public void Unsubscribe() => ((IRuntimeObject)_processVariable).Unsubscribe();

		public void AddRef() => _processVariable.AddRef();

		public void RemoveRef() => _processVariable.RemoveRef();
		#endregion

		#region Events
		public event EventHandler RuntimeValueChanged;

		private void NotifyRuntimeValueChanged()
		{
			RuntimeValueChanged?.Invoke(this, new EventArgs());
		}
		#endregion

		/// <summary>
		/// Reads the field into a local once, then unhooks and clears it. The wrapped variable
		/// itself is not disposed.
		/// </summary>
		public void Dispose()
		{
			var processVariable = _processVariable;
			if (processVariable != null)
			{
				processVariable.RuntimeValueChanged -= ProcessVariable_RuntimeValueChanged;
				_processVariable = null;
			}
		}
	}
}
