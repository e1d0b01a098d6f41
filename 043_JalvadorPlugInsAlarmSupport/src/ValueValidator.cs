/*
 * Validates alarm table values, writing each error into one of two slots on an IRawValue:
 * collision or value error. CollisionRegister maps normalised raw text to the values that share it
 * and flags empty and duplicate entries. ValueCollisionValidator wraps it for code and name
 * columns, and the expression validators use it too. Expression validators check emptiness and
 * collisions first, then queue the value and pass a formatted command to the controller's
 * ValidationService, whose callback writes the result back. ValidateAll rebuilds state over a
 * whole list; ValidateValue updates it after a single edit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.ControllerServices;
using Jalvador.SharedLibrary.Properties;
using Localizable = Jalvador.PlugIns.AlarmSupport.Properties.Localizable;

namespace Jalvador.PlugIns.AlarmSupport
{
	/// <summary>
	/// Base class implementing the validation pattern;
	/// Concrete validatos must implement ValidateAll
	/// and optionally ValidateValue.
	/// </summary>
	public abstract class ValueValidator
	{
		/// <summary>
		/// Slot indices passed to SetValueError and GetValueError, so one value can carry a
		/// collision error and a value error separately.
		/// </summary>
		public enum ErrorSlot
		{
			Collision,

			ValueError,
		}

		/// <summary>
		/// Manage collisions table when all data values of specific type have to validated.
		/// Should be overriden when some implementation needs to validate all values.
		/// </summary>
		/// <param name="targets"></param>
		public abstract void ValidateAll(IList<DataValue> targets);

		/// <summary>
		/// Manage collisions table when the user edit the specific data value.
		/// Should be overriden when some implementation needs to validate all values.
		/// </summary>
		/// <param name="value"></param>
		public abstract void ValidateValue(IRawValue value);

		/// <summary>
		/// Checks the presence of duplicates or empty items.
		/// </summary>
		public abstract bool CheckCollisions { get; }
	}

	/// <summary>
	/// Assists collision testing during validation; used as inner member class.
	/// </summary>
	internal class CollisionRegister
	{
		/// <summary>
		/// When true, keys are taken after ClearSyntax removes spaces outside quotes, so "A = 1"
		/// and "A=1" collide.
		/// </summary>
		bool _cleanSyntax;
		/// <summary>
		/// Maps each key to every value currently holding it; a list with more than one entry is a
		/// duplicate group.
		/// </summary>
		Dictionary<string, List<IRawValue>> _register =
			new Dictionary<string, List<IRawValue>>(128);

		public string Error_EmptyValue { get; private set; }
		public string Error_DuplicatedValue { get; private set; }

		public CollisionRegister(bool cleanSyntax, string errorEmptyValue, string errorDuplicatedValue)
		{
			_cleanSyntax = cleanSyntax;
			Error_EmptyValue = errorEmptyValue;
			Error_DuplicatedValue = errorDuplicatedValue;
		}

		public void Reset()
		{
			_register.Clear();
		}

		/// <summary>
		/// Rebuilds the register from scratch. Example: for "5", "7", "5", the third value joins
		/// the "5" group, and that group's members are all flagged as duplicates.
		/// </summary>
		public void ValidateAll(IList<DataValue> targets, bool clearState)
		{
			_register.Clear();

			foreach (IRawValue iRaw in targets) {
				// Slot -1 is used to clear the value's earlier error state before it is registered
				// again.
				if (clearState)
					iRaw.SetValueError(null, -1);

				List<IRawValue> collisions;
				string error = RegisterSingle(iRaw, out collisions);
				iRaw.SetValueError(error, (int)ValueValidator.ErrorSlot.Collision);
			}
		}

		/// <summary>
		/// Registers an edited value under its new key, then drops it from every other group, which
		/// removes it from the key it held before the edit.
		/// </summary>
		public void ValidateValue(IRawValue value)
		{
			List<IRawValue> collisions;
			string error = RegisterSingle(value, out collisions);

			List<string> purge = null;

			foreach (var pair in _register) {
				if (pair.Value != collisions) {
					pair.Value.Remove(value);

					if (pair.Value.Count == 0 && purge == null)
						purge = new List<string>() { pair.Key };
				}

				// A group left with one member is no longer a duplicate, so the collision error of
				// the remaining value is cleared.
				if (pair.Value.Count == 1)
					pair.Value[0].SetValueError(null, (int)ValueValidator.ErrorSlot.Collision);
			}

			// Keys are removed only after the loop, because a Dictionary cannot be modified while
			// it is being enumerated.
			if (purge != null) {
				foreach (var key in purge)
					_register.Remove(key);
			}

			// The edited value gets its own result last; the error is null when its key is unique.
			value.SetValueError(error, (int)ValueValidator.ErrorSlot.Collision);
		}

		/// <summary>
		/// Empty keys get the empty error and are not registered. A known key not yet holding the
		/// value appends it and flags the whole group. A value already in a group of two or more
		/// stays a duplicate. A new key starts a one-member group. The out list is that group, or
		/// null for an empty key.
		/// </summary>
		string RegisterSingle(IRawValue value, out List<IRawValue> collisions)
		{
			string error = null;
			collisions = null;

			string registerValue = (_cleanSyntax ? ClearSyntax(value.RawValue) : value.RawValue);

			if (String.IsNullOrEmpty(registerValue))
				error = Error_EmptyValue;
			else if (_register.TryGetValue(registerValue, out collisions)) {
				if (!collisions.Contains(value)) {
					error = Error_DuplicatedValue;
					collisions.Add(value);

					foreach (var another in collisions)
						another.SetValueError(error, (int)ValueValidator.ErrorSlot.Collision);
				} else if (collisions.Count > 1)
					error = Error_DuplicatedValue;
			} else
				_register[registerValue] = collisions = new List<IRawValue>() { value };

			return error;
		}

		/// <summary>
		/// Removes spaces outside double quotes, using the parity of the quotes seen so far. Trace:
		/// A = "x y" appends A, then =, then "x y", giving A="x y". Input with no unquoted space
		/// returns the original string, and no builder is allocated.
		/// </summary>
		static string ClearSyntax(string rawValue)
		{
			if (String.IsNullOrEmpty(rawValue))
				return rawValue;

			StringBuilder sb = null;
			int cursor = 0, chunkStart = 0;
			int quoted = 0;

			for (; cursor < rawValue.Length; cursor++) {
				char c = rawValue[cursor];

				if (c == ' ') {
					if ((quoted & 1) == 0) {
						if (sb == null)
							sb = new StringBuilder(rawValue.Length);

						if (chunkStart < cursor)
							sb.Append(rawValue, chunkStart, cursor - chunkStart);

						chunkStart = cursor + 1;
					}
				} else if (c == '"')
					++quoted;
			}

			if (sb != null && chunkStart < cursor)
				sb.Append(rawValue, chunkStart, cursor - chunkStart);

			return sb?.ToString() ?? rawValue;
		}
	}

	/// <summary>
	/// Base class for validators supporting detection of collisions and errors.
	/// </summary>
	internal abstract class ValueCollisionValidator : ValueValidator
	{
		protected CollisionRegister _register;

		protected ValueCollisionValidator(bool cleanSyntax, string errorEmptyValue, string errorDuplicatedValue)
		{
			_register = new CollisionRegister(cleanSyntax, errorEmptyValue, errorDuplicatedValue);
		}

		public string Error_EmptyValue => _register.Error_EmptyValue;
		public string Error_DuplicatedValue => _register.Error_DuplicatedValue;

		public override void ValidateAll(IList<DataValue> targets)
		{
			_register.ValidateAll(targets, true);
		}

		/// <summary>
		/// Collision checking counts as active whenever a duplicate message was supplied.
		/// </summary>
		public override bool CheckCollisions => _register.Error_DuplicatedValue != null;

		/// <summary>
		/// Checks a new value for collisions.
		/// </summary>
		/// <param name="value"></param>
		public override void ValidateValue(IRawValue value)
		{
			_register.ValidateValue(value);
		}
	}

	/// <summary>
	/// Codes are compared with unquoted spaces removed and must parse as an Int32.
	/// </summary>
	internal class Code_ValueValidator : ValueCollisionValidator
	{
		public Code_ValueValidator()
			: base(true, SharedLibrary.Properties.Localizable.StrCannotBeEmpty, SharedLibrary.Properties.Localizable.StrValueDuplicated) { }

		/// <summary>
		/// The base call runs first because it clears each value's state; parse failures are then
		/// added to the ValueError slot.
		/// </summary>
		public override void ValidateAll(IList<DataValue> targets)
		{
			base.ValidateAll(targets);

			foreach (IRawValue iRaw in targets) {
				int n;

				if (!Int32.TryParse(iRaw.RawValue, out n))
					iRaw.SetValueError(String.Format(SharedLibrary.Properties.Localizable.StrValueBetween0and1Expected, 0, 65535), (int)ErrorSlot.ValueError);
			}
		}

		/// <summary>
		/// Empty or unparseable input (for example "12a") gets a ValueError and is not registered
		/// for collisions. Only a parsed number clears its ValueError and then goes through the
		/// collision check.
		/// </summary>
		public override void ValidateValue(IRawValue value)
		{
			string val = value.RawValue;

			if (String.IsNullOrEmpty(val))
				value.SetValueError(String.Format(SharedLibrary.Properties.Localizable.StrValueBetween0and1Expected, 0, 65535), (int)ErrorSlot.ValueError);
			else {
				int n;

				if (!Int32.TryParse(val, out n))
					value.SetValueError(String.Format(SharedLibrary.Properties.Localizable.StrValueBetween0and1Expected, 0, 65535), (int)ErrorSlot.ValueError);
				else {
					value.SetValueError(null, (int)ErrorSlot.ValueError);

					// check collisions
					base.ValidateValue(value);
				}
			}
		}
	}

	/// <summary>
	/// Names are compared exactly as typed, because syntax cleaning is turned off here.
	/// </summary>
	internal class Name_ValueValidator : ValueCollisionValidator
	{
		public Name_ValueValidator()
			: base(false, SharedLibrary.Properties.Localizable.ErrEmptyName, SharedLibrary.Properties.Localizable.StrNameAlreadyExists) { }
	}

	/// <summary>
	/// Base class for validators of trigger expressions.
	/// </summary>
	internal abstract class Expression_ValueValidator : ValueValidator
	{
		/// <summary>
		/// Turns the raw expression into the command text sent to the validation service.
		/// </summary>
		protected abstract string FormatValidationCommand(string expr);

		readonly IController _controller;
		readonly bool _allowEmpty;
		readonly Func<object, string> _valueAccessor;
		readonly Action<object, string, int> _onVerified;
		readonly CollisionRegister _register;

		/// <summary>
		/// Values whose service validation is still pending. The list is locked because both
		/// submission and the callback touch it.
		/// </summary>
		readonly List<IRawValue> _queue = new List<IRawValue>(16);

		/// <summary>
		/// A null empty-value message means empty expressions are allowed; a null duplicate message
		/// means no collision register is kept.
		/// </summary>
		public Expression_ValueValidator(IController controller, string errorEmptyValue, string errorDuplicatedValue)
		{
			_controller = controller ?? throw new ArgumentNullException(nameof(controller));
			_allowEmpty = errorEmptyValue == null;
			_onVerified = OnCommandValidatedInternal;
			_valueAccessor = ValueAccessor;

			bool needsRegister = errorDuplicatedValue != null;
			_register = needsRegister ? new CollisionRegister(true, errorEmptyValue, errorDuplicatedValue) : null;
		}

		/// <summary>
		/// Resets the register, then validates each value in turn, so later values are checked
		/// against earlier ones.
		/// </summary>
		public override void ValidateAll(IList<DataValue> targets)
		{
			_register?.Reset();

			foreach (DataValue value in targets)
				ValidateValue(value);
		}

		/// <summary>
		/// The service callback takes the value off the pending list before passing the result on.
		/// </summary>
		private void OnCommandValidatedInternal(Object v, String error, int errorCode)
		{
			var value = v as IRawValue;

			lock (_queue)
				_queue.Remove(value);

			if (value != null)
				OnCommandValidated(value, error, errorCode);
		}

		protected virtual void OnCommandValidated(IRawValue dw, string error, int errorCode)
		{
			dw.SetValueError(error, (int)ErrorSlot.ValueError);
		}

		private String ValueAccessor(Object valueSource)
		{
			return FormatValidationCommand(((DataValue)valueSource).RawValue);
		}

		public override void ValidateValue(IRawValue value)
		{
			// An empty value never reaches the register or the service.
			if (String.IsNullOrEmpty(value.RawValue)) {
				if (!_allowEmpty) {
					value.SetValueError(Localizable.StrTriggerConditionCannotBeEmpty, (int)ErrorSlot.ValueError);
					return;
				} else {
					// When empty values are allowed, slot -1 is used to clear the value's error
					// state.
					value.SetValueError(null, -1);
					return;
				}
			}

			if (_register != null) {
				_register.ValidateValue(value);

				// A value that collides is not sent to the service.
				if (value.GetValueError((int)ErrorSlot.Collision) != null)
					return;
			}

			// The lock is held while submitting, so a value already pending is not submitted
			// twice.
			lock (_queue) {
				if (_queue.Contains(value))
					return;

				// When no ValidationService is available, nothing is queued and no error is set.
				using (var svc = _controller.ProgrammingServices.GetService<ValidationService>()) {
					if (svc != null) {
						_queue.Add(value);

						svc.ValidateCommand(value, _valueAccessor, _onVerified);
					}
				}
			}
		}

		public override bool CheckCollisions => _register?.Error_DuplicatedValue != null;
	}

	/// <summary>
	/// Base validator for condition expressions.
	/// </summary>
	internal abstract class ConditionValueValidator : Expression_ValueValidator
	{
		public ConditionValueValidator(IController controller, string errorEmptyValue, string errorDuplicatedValue)
			: base(controller, errorEmptyValue, errorDuplicatedValue) { }

		/// <summary>
		/// Wraps the expression as a query; for example, X&gt;3 becomes ?(X&gt;3).
		/// </summary>
		protected override string FormatValidationCommand(string expr)
		{
			return string.Format("?({0})", expr);
		}
	}

	/// <summary>
	/// A raise condition must not be empty, and it is checked for duplicates.
	/// </summary>
	internal class Raise_ValueValidator : ConditionValueValidator
	{
		public Raise_ValueValidator(IController controller)
			: base(controller, Localizable.StrTriggerConditionCannotBeEmpty, Localizable.StrAlreadyInUse) { }
	}

	internal class Clear_ValueValidator : ConditionValueValidator
	{
		/// <summary>
		/// A clear condition may be empty, and it is still checked for duplicates.
		/// </summary>
		public Clear_ValueValidator(IController controller)
			: base(controller, null, Localizable.StrAlreadyInUse) { }
	}

	/// <summary>
	/// Class for indicator condition validation (TABLE and OP addresses can be assigned).
	/// </summary>
	internal class Indicator_ValueValidator : ConditionValueValidator
	{
		public Indicator_ValueValidator(IController controller)
			: base(controller, null, Localizable.StrAlreadyInUse) { }

		/// <summary>
		/// The indicator is validated as a write of 1 to its target.
		/// </summary>
		protected override string FormatValidationCommand(string expr)
		{
			return ConvertToWriteExpression(expr, "1");
		}

		protected override void OnCommandValidated(IRawValue dw, string error, int errorCode)
		{
			// don't force error clearance. For indicator, 'CODE=4' is valid.
			// So just transfer the value from the validator.
			dw.SetValueError(error, (int)ErrorSlot.ValueError);
		}

		/// <summary>
		/// Converts the supplied expressions to an expression which can be used for validation.
		/// <param name="expression"></param>
		/// <returns></returns>
		/// </summary>
		public static string ConvertToWriteExpression(string expression, string value)
		{
			if (string.IsNullOrEmpty(expression))
				return expression;

			var trimmedExpression = expression.Trim();

			if (trimmedExpression.Length == 0)
				return trimmedExpression;

			if (trimmedExpression.StartsWith("table", StringComparison.OrdinalIgnoreCase)) {
				var match = s_rxBracket1.Match(trimmedExpression, 5);

				if (match.Success)
					return $"TABLE({match.Groups[1].Value},{value})";
			} else if (trimmedExpression.StartsWith("OP", StringComparison.OrdinalIgnoreCase)) {
				var match = s_rxBracket1.Match(trimmedExpression, 2);

				if (match.Success)
					return $"OP({match.Groups[1].Value},{value})";
			}

			return $"{expression}={value}";
		}

		/// <summary>
		/// Captures the digits inside a parenthesis pair that ends the string, allowing spaces
		/// around them.
		/// </summary>
		static System.Text.RegularExpressions.Regex s_rxBracket1 = new System.Text.RegularExpressions.Regex(@"\(\s*(\d+)\s*\)$", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
	}

	/// <summary>
	/// Requires a non-blank class name that matches a class defined in the context. When the
	/// context has no class list, any non-blank name is accepted.
	/// </summary>
	internal class Class_ValueValidator : ValueValidator
	{
		AlarmsItemData _context;

		public Class_ValueValidator(AlarmsItemData context)
		{
			_context = context ?? throw new ArgumentNullException(nameof(context));
		}

		public override void ValidateAll(IList<DataValue> targets)
		{
			foreach (var dv in targets)
				ValidateValue(dv);
		}

		public override void ValidateValue(IRawValue value)
		{
			if (value == null)
				throw new ArgumentNullException(nameof(value));

			if (String.IsNullOrWhiteSpace(value.RawValue)) {
				value.SetValueError(Localizable.StrAlarmClassNeedsToBeSet, (int)ErrorSlot.ValueError);
				return;
			}

			var classes = _context.Classes;

			if (classes != null) {
				// The comparison is exact and case-sensitive on the raw text.
				if (!classes.Any(x => x.Name.RawValue == value.RawValue)) {
					value.SetValueError(Localizable.StrUnknownAlarmClass, (int)ErrorSlot.ValueError);
					return;
				}
			}

			value.SetValueError(null, (int)ErrorSlot.ValueError);
		}

		public override bool CheckCollisions => false;
	}

	/// <summary>
	/// Used with MCProgram/MCProgramBlock types.
	/// </summary>
	internal class Dummy_ValueValidator : ValueValidator
	{
		public override void ValidateAll(IList<DataValue> targets) { }

		/// <summary>
		/// Clears the value's error state through slot -1 and performs no check.
		/// </summary>
		public override void ValidateValue(IRawValue value) => value.SetValueError(null, -1);

		public override bool CheckCollisions => false;
	}
}
