/*
 * Holds an action that writes a value into an MCSourceBase target, read from either the legacy
 * "VS;target;value" form or an "Exec;" expression, and written back in whichever of the two forms
 * fits. Parsing goes from CreateFromTGDAction through TryCreateFromExpressionWithComment into
 * CreateFromExpression, which first tries the special bit and indexed patterns in
 * ParseExpressionSpecialCase and then falls back to a generic "target = value" split. The Target
 * setter subscribes to the target's validation events, so validating either object re-validates
 * the other. Two reentrancy flags stop that mutual validation from recursing. TGDString emits the
 * legacy form only when CompatibleWithOldSyntax holds.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Group = System.Text.RegularExpressions.Group;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.TGDLib;

namespace Jalvador.HMIComponents
{
	/// <summary>
	/// A EventActionBase derivative that designates an MCSource to set its value and what the value
	/// should be.  Should be pretty activator friendly.
	/// </summary>
	/// <remarks>
	/// Since this class did not previously use an expression value to express itself and the
	/// TGD string form of the action was of a custom form, we cannot<emph>replace/</emph> or
	/// simply <emph>extend</emph> that syntax since the custom prefix was already being
	/// used:
	/// VS;VarExpression;setvalue.  The best we can do is to generate a form for the new
	/// code supported here, let the code that generates the TGD string select which of the
	/// two forms to use for a given configuration of this.  In addition to this, the code
	/// constructing the object from its generated form is also forced to be previous backward
	/// compatible and new extended syntax is only supported when "expression" style nodes are
	/// written.
	/// </remarks>
	public class EventActionSetVariable : EventActionBase, INameChangeDependant
	{
		/// <summary>
		/// This regular expression splits an expression (must be right-trimmed)
		/// takes the content on the left and the content to the right of an
		/// equals sign.  The content on the right is the literal value to set 'on
		/// the target'.  This must be combined with the parser for both the
		/// value and the MCSource for this to be successful.
		/// </summary>
		private static Regex s_exprParser = new Regex(
			@"\G\s*(.*?)\s*=\s*(.*?)\s*$",
			RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant
			);

		/// <summary>
		/// Plain TABLE(index, value); group 1 is the index and group 2 the value. A bit form such
		/// as "TABLE(3, TABLE(3) OR (1 &lt;&lt; 2))" would also match here, so the bit parser must
		/// be tried first.
		/// </summary>
		private static Regex s_special_TABLE_Parser = new Regex(
			@"\G\s*TABLE\s*\(\s*(\d+)\s*,\s*(.+?)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Bit set or clear on a TABLE entry; \1 forces the inner index to equal the outer one, and
		/// the conditional (?(2)\s*\)|) demands a closing parenthesis only when the optional
		/// opening one (group 2) was present. Example: "TABLE(5,(TABLE(5) AND NOT (1&lt;&lt;3)))"
		/// gives index 5, operator group 3 "AND NOT", bit group 4 "3".
		/// </summary>
		private static Regex s_special_TABLEBit_Parser = new Regex(
			@"\G\s*TABLE\s*\(\s*(\d+)\s*,(\s*\()?\s*TABLE\s*\(\s*\1\s*\)\s*(AND\s+NOT|OR)\s*\(\s*1\s*<<\s*(\d+)\s*\)(?(2)\s*\)|)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);
		/// <summary>
		/// OP(index, value), which ParseExpressionSpecialCase maps to a digital output at that
		/// index.
		/// </summary>
		private static Regex s_special_OP_Parser = new Regex(
			@"\G\s*OP\s*\(\s*(\d+)\s*,\s*(.+?)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Program-variable writers come in "New" (null argument) and "Old" variants; each pair is
		/// tried new first, then old, and both must expose a group named value.
		/// </summary>
		private static Regex s_patternNumericNewProgramVariable = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex(null, @"\s*(?'value'.+?)\s*");
		private static Regex s_patternNumericOldProgramVariable = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex("4", @"\s*(?'value'.+?)\s*");
		/// <summary>
		/// Bit variants rely on the back-reference so the variable read on the right is the one
		/// written, and capture set_op and bit_to_set.
		/// </summary>
		private static Regex s_patternNumericNewBitProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex(null, @"\s*{0}\s*(?'set_op'AND\s+NOT|OR)\s*\(\s*1\s*<<\s*(?'bit_to_set'\d+)\s*\)\s*", "3");
		private static Regex s_patternNumericOldBitProgramVariable = MCSourceToProgramVariable.ConstructLOOKUPParserWithBackRefRegex("4", @"\s*{0}\s*(?'set_op'AND\s+NOT|OR)\s*\(\s*1\s*<<\s*(?'bit_to_set'\d+)\s*\)\s*", "3");
		/// <summary>
		/// String variants capture only the text between the quotes, so callers widen the group by
		/// one character on each side to include them.
		/// </summary>
		private static Regex s_patternStringNewProgramVariable = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex(null, @"\s*""(?'value'.*)""\s*");
		private static Regex s_patternStringOldProgramVariable = MCSourceToProgramVariable.ConstructWriteLOOKUPParserRegex("6", @"\s*""(?'value'.*)""\s*");

		/// <summary>
		/// The name and index on the right must repeat those on the left via \k; "DV_A(2)=DV_A(2)
		/// OR (1&lt;&lt;4)" gives name DV_A, index 2, bit 4.
		/// </summary>
		private static Regex s_special_DV_Bit_Parser = new Regex(
			@"\G\s*(?<name>DV_\w+)\s*\(\s*(?<index>\d+)\s*\)\s*=\s*\k<name>\s*\(\s*\k<index>\s*\)\s*(?<set_op>AND\s+NOT|OR)\s*\(\s*1\s*<<\s*(?<bit_to_set>\d+)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		/// <summary>
		/// Same read-modify-write shape as the DV_ pattern, but for AOUT, which becomes an analog
		/// output target.
		/// </summary>
		private static Regex s_special_AOUT_Bit_Parser = new Regex(
			@"\G\s*AOUT\s*\(\s*(?<index>\d+)\s*\)\s*=\s*AOUT\s*\(\s*\k<index>\s*\)\s*(?<set_op>AND\s+NOT|OR)\s*\(\s*1\s*<<\s*(?<bit_to_set>\d+)\s*\)\s*$",
			RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

		private MCSourceBase _target = null;
		private string       _value  = null;
		private bool         _hasValidValue = default(bool);

		/// <summary>
		/// Reentrancy guards: one is set while reacting to the target's Validated event, the other
		/// while ValidateNodeData runs.
		/// </summary>
		private bool _isInOnTargetValidated = default(bool);
		private bool _isInValidationCore    = default(bool);

		public MCSourceBase Target
		{
			get { return _target; }
			set
			{
				// The old target's handlers are removed before the new one's are added, so a
				// replaced target no longer triggers this action's validation.
				if (_target != value)
				{
					if (_target != null)
					{
						_target.Validated -= OnTargetValidated;
						_target.ValidationEvent -= OnTargetValidationEvent;
					}

					_target = value;

					if (_target != null)
					{
						_target.Validated += OnTargetValidated;
						_target.ValidationEvent += OnTargetValidationEvent;
					}

					NotifyPropertyChanged("Target");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Forwards the target's request for re-validation as this action's own.
		/// </summary>
		private void OnTargetValidationEvent(object sender, EventArgs e)
		{
			FireValidationEvent();
		}

		public string Value
		{
			get { return _value; }
			set
			{
				if (_value != value)
				{
					_value = value;
					NotifyPropertyChanged("Value");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// When validated, whether the <see cref="Value"/> is valid based on the type provided by the target source
		/// object.
		/// </summary>
		public bool HasValidValue
		{
			get { return _hasValidValue; }
			set
			{
				if (_hasValidValue != value)
				{
					_hasValidValue = value;
					NotifyPropertyChanged("HasValidValue");
				}
			}
		}

		/// <summary>
		/// Runs when the target is validated on its own, and re-validates this action against the
		/// same validator. The flag makes a nested call return at once, and also tells
		/// ValidateNodeData not to validate the target again.
		/// </summary>
		private void OnTargetValidated(object sender, ValidatedEventArgs e)
		{ 
			if (!_isInOnTargetValidated)
			{
				try
				{
					_isInOnTargetValidated = true;
					ValidateAgainst(e.Validator, e.ContextControlName, null, null);
				}
				finally
				{
					_isInOnTargetValidated = false;
				}
			}
		}

		/// <summary>
		/// A re-entrant call skips the work and returns a result based on the current state. The
		/// result is true only when a target exists, the target is valid, and the value is valid
		/// for it.
		/// </summary>
		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			if (!_isInValidationCore)
			{
				try
				{
					_isInValidationCore = true;
					// Errors are cleared first so that only the findings of this pass remain.
					_error.Clear();
					if (_target == null)
					{
						HasValidValue = false;
					}
					else
					{
						if (!_isInOnTargetValidated)
						{
							// Even though direct binding to the Validated event
							// of the target may seem "redundant", it is necessary
							// to preserve the search path in the NodeValidationDelegate
							// as passed to us, since the diagnostics window uses the
							// NodeValidationDelegate to populate path information.
							_target.ValidateAgainst(validator, contextControlName, location, null);
						}

						HasValidValue = _target.IsValueValid(validator, contextControlName, Value);
						// A value error is added only when the target itself is valid; otherwise
						// the target's own errors, surfaced through PrivateValidationErrors,
						// describe the problem.
						if (!HasValidValue && _target.IsValid)
						{
							AddError(String.Format(Properties.Localizable.StrInvalidValueX, Value == null ? Properties.Localizable.Str_Unspecified_ : Value));
						}
					}
				}
				finally
				{
					_isInValidationCore = false;					
				}
			}

			return _target != null && _target.IsValid && HasValidValue;
		}

		/// <summary>
		/// Yields this action's errors first and then the target's, skipping either source when it
		/// is null.
		/// </summary>
		public override IEnumerable<string> PrivateValidationErrors
		{
			get
			{
				if (base.PrivateValidationErrors != null)
				{
					foreach (string privateValidationError in base.PrivateValidationErrors)
					{
						yield return privateValidationError;
					}
				}

				if (_target != null && _target.PrivateValidationErrors != null)
				{
					foreach (string targetValidationError in _target.PrivateValidationErrors)
					{
						yield return targetValidationError;
					}
				}
			}
		}

		public static EventActionBase CreateFromTGDAction(string s)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			try
			{
				// Old syntax is "VS;target;value". The value is everything after the second ';',
				// including any further ';'.
				if (s.StartsWith("VS;", StringComparison.OrdinalIgnoreCase))
				{
					// A count of 3 keeps further semicolons in the value, so "VS;x;a;b" gives
					// parts "VS", "x" and "a;b". A string such as "VS;x" throws, and the catch
					// below turns that into null.
					string[] parts = s.Split(new[] { ';' }, 3);
					if (parts.Length < 3)
					{
						throw new ApplicationException(string.Format(Properties.Localizable.StrInvalidFormatForVSAction_0_, s));
					}

					var	target = MCSourceBase.FromTGDBinding(parts[1].Trim(), false);
					if (target == null)
						return null;

					// Setting through the properties subscribes to the target's events and raises
					// change notifications.
					return new EventActionSetVariable()
					{
						Target = target,
						Value = parts[2].Trim()
					};
				}
				else if (s.StartsWith("Exec;", StringComparison.OrdinalIgnoreCase))
				{
					// Offset 5 skips the "Exec;" prefix.
					return EventActionBase.TryCreateFromExpressionWithComment(s, 5, CreateFromExpression);
				}
			}
			catch (Exception)
			{ 
				// NOP
			}

			// Reached for any other prefix and for any exception thrown above.
			return null;
		}

		/// <summary>
		/// This method creates an EventActionSetVariable object from unstringified <paramref name="s"/> starting at <paramref name="start"/> and having
		/// <paramref name="count"/> many characters.
		/// </summary>
		/// <param name="s"></param>
		/// <param name="start"></param>
		/// <param name="count"></param>
		/// <returns></returns>
		private static EventActionSetVariable ParseExpressionSpecialCase(string s, int start, int count)
		{
			// Order matters: each bit form is tried before the plain form that would also accept
			// it. Results set _value directly, bypassing the Value setter's notifications.
			if (string.IsNullOrEmpty(s))
				return null;

			Match match;
			if ((match = s_special_TABLEBit_Parser.Match(s, start, count)).Success)
			{
				// \d+ can exceed int's range; int.Parse then throws, and CreateFromExpression's
				// catch turns that into null.
				int index   = int.Parse(match.Groups[1].Value);
				int bitnum  = int.Parse(match.Groups[4].Value);
				// OR sets the bit, so the value becomes "1"; AND NOT clears it, giving "0".
				return new EventActionSetVariable
				{
					Target = new MCSourceToTABLE { Index = index, BitNumber = bitnum },
					_value  = "OR".Equals(match.Groups[3].Value, StringComparison.OrdinalIgnoreCase) ? "1" : "0"
				};
			}
			else if ((match = s_special_DV_Bit_Parser.Match(s, start, count)).Success)
			{
				int index      = int.Parse(match.Groups["index"].Value);
				int bit_to_set = int.Parse(match.Groups["bit_to_set"].Value);

				EventActionSetVariable	action = new EventActionSetVariable();

				string	dv_name = match.Groups["name"].Value;
				action.Target = new MCSourceToDV_XXX { Name = dv_name, Index = index, BitNumber = bit_to_set };
				action._value = "OR".Equals(match.Groups["set_op"].Value, StringComparison.OrdinalIgnoreCase) ? "1" : "0";
				return action;
			}
			else if ((match = s_special_AOUT_Bit_Parser.Match(s, start, count)).Success)
			{
				int index      = int.Parse(match.Groups["index"].Value);
				int bit_to_set = int.Parse(match.Groups["bit_to_set"].Value);

				return new EventActionSetVariable
				{
					Target = new MCSourceToAIN { IOType = MCSourceToAIN.AnalogIOType.OUT, Index = index, BitNumber = bit_to_set },
					_value = "OR".Equals(match.Groups["set_op"].Value, StringComparison.OrdinalIgnoreCase) ? "1" : "0"
				};
			}
			else if ((match = s_special_TABLE_Parser.Match(s, start, count)).Success)
			{
				var value_grp = match.Groups[2];
				// GetConstValue returns null when the text is not a constant, which rejects this
				// case; otherwise escapes in the constant are undone.
				string value = Serializers.GetConstValue(s, value_grp.Index, value_grp.Length);
				if (value == null)
					return null;
				int index;
				if (!int.TryParse(match.Groups[1].Value, out index))
					return null;

				var mcsource_prog = new MCSourceToTABLE()
					{
						Index = index
					};

				return new EventActionSetVariable
					{
						Target = mcsource_prog,
						_value = Utilities.UnescapeSpecialChars(value, 0, -1)
					};
			}
			else if ((match = s_special_OP_Parser.Match(s, start, count)).Success)
			{
				var value_grp = match.Groups[2];
				string value = Serializers.GetConstValue(s, value_grp.Index, value_grp.Length);
				if (value == null)
					return null;
				int index;
				if (!int.TryParse(match.Groups[1].Value, out index))
					return null;

				var mcsource_prog = new MCSourceToIN_OUT()
					{
						IOType = MCSourceToIN_OUT.DigitalIOType.OUT,
						Index = index,
						IsRange = false
					};

				return new EventActionSetVariable
					{
						Target = mcsource_prog,
						_value = Utilities.UnescapeSpecialChars(value, 0, -1)
					};
			}
			else if ((match = s_patternStringNewProgramVariable.Match(s, start, count)).Success ||
				     (match = s_patternStringOldProgramVariable.Match(s, start, count)).Success)
			{
				var value_grp = match.Groups["value"];
				// Index - 1 and Length + 2 widen the captured text to include its surrounding
				// quotes, so GetConstValue sees a quoted string literal.
				string value = Serializers.GetConstValue(s, value_grp.Index - 1, value_grp.Length + 2);
				if (value == null)
					return null;
				MCSourceToProgramVariable mcsource_prog = MCSourceToProgramVariable.CreateFromExpression(match) as MCSourceToProgramVariable;

				if (mcsource_prog != null)
				{
					return new EventActionSetVariable
						{
							Target = mcsource_prog,
							_value = Utilities.UnescapeSpecialChars(value, 0, -1)
						};
				}
			}
			// This is a separate if, not an else-if, so a string match whose program variable
			// cannot be built falls through to the numeric tests.
			if ((match = s_patternNumericNewBitProgramVariable.Match(s, start, count)).Success ||
				     (match = s_patternNumericOldBitProgramVariable.Match(s, start, count)).Success)
			{
				MCSourceToProgramVariable mcsource_prog = MCSourceToProgramVariable.CreateFromExpression(match) as MCSourceToProgramVariable;
				if (mcsource_prog != null)
				{
					mcsource_prog.BitNumber = int.Parse(match.Groups["bit_to_set"].Value);

					return new EventActionSetVariable
						{
							Target = mcsource_prog,
							_value = "OR".Equals(match.Groups["set_op"].Value, StringComparison.OrdinalIgnoreCase) ? "1" : "0"
						};
				}
			}
			if ((match = s_patternNumericNewProgramVariable.Match(s, start, count)).Success ||
				     (match = s_patternNumericOldProgramVariable.Match(s, start, count)).Success)
			{
				var value_grp = match.Groups["value"];
				string value = Serializers.GetConstValue(s, value_grp.Index, value_grp.Length);
				if (value == null)
					return null;
				MCSourceToProgramVariable mcsource_prog = MCSourceToProgramVariable.CreateFromExpression(match) as MCSourceToProgramVariable;

				if (mcsource_prog != null)
				{
					return new EventActionSetVariable
						{
							Target = mcsource_prog,
							_value = Utilities.UnescapeSpecialChars(value, 0, -1)
						};
				}
			}
			return null;
		}

		/// <summary>
		/// Special cases are tried first; otherwise the lazy pattern splits at the first '=', so "a
		/// = b = c" gives target "a" and value "b = c". Any exception yields null.
		/// </summary>
		public static EventActionBase CreateFromExpression(string s, int start, int count)
		{
			if (string.IsNullOrEmpty(s))
				return null;
			try
			{
				EventActionSetVariable	event_action_set_variable = ParseExpressionSpecialCase(s, start, count);
				if (event_action_set_variable != null)
					return event_action_set_variable;
				Match match;
				if (!(match = s_exprParser.Match(s, start, count)).Success)
				{
					return null;
				}

				MCSourceBase source = MCSourceBase.FromExpression(match.Groups[1].Value, 0, false);
				if (source == null)
					return null;
				Group value_grp = match.Groups[2];
				string value = Serializers.GetConstValue(s, value_grp.Index, value_grp.Length);
				if (value == null)
					return null;

				return new EventActionSetVariable
					{
						Target = source,
						Value = Utilities.UnescapeSpecialChars(value, 0, -1)
					};
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// True only with no bit number and no comment, for a non-special system variable, VR,
		/// TABLE or program variable target. A numeric target also needs a value that parses as an
		/// invariant-culture double; "abc" on a numeric target forces the Exec form.
		/// </summary>
		private bool CompatibleWithOldSyntax
		{
			get
			{
				if (_target != null &&
					!_target.HasBitNumber &&
					NoCommentSuffix)
				{
					if (_target is MCSourceToSystemVariableBase systemVarRef &&
						!systemVarRef.IsSpecialToken ||
						_target is MCSourceToVR ||
						_target is MCSourceToTABLE ||
						_target is MCSourceToProgramVariable)
					{
						double	d_value;
						return !_target.IsNumericValueType || double.TryParse(_value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d_value);
					}
				}
				return false;
			}
		}

		public override string TGDString
		{
			get
			{
				if (CompatibleWithOldSyntax)
					return "VS;" + _target.TGDString + ";" + Value;

				return "Exec;" + ExpressionString + CommentSuffix;
			}
		}

		/// <summary>
		/// String-typed targets show the value in single quotes; a missing target shows "(?)".
		/// </summary>
		public override string UIString
		{
			get { return string.Format(Properties.Localizable.StrSet_0_To_1_, _target == null ? "(?)" : _target.UIStringWrite, _target != null && _target.HasValidValueType && _target.IsStringValueType ? "'" + Value + "'" : Value); }
		}

		/// <summary>
		/// Empty when there is no target. A value is quoted and escaped if it is not a recognised
		/// constant, is a string constant, or the target is string-typed; on a numeric target "12"
		/// stays 12, while abc becomes "abc". A null value passes an empty string to ToExecWrite.
		/// </summary>
		public override string ExpressionString
		{
			get
			{
				if (_target == null)
					return string.Empty;

				String value;
				if (_value != null)
				{
					TypeCode	parsed_constant = Serializers.DetectConst(_value, 0, _value.Length);
					if (parsed_constant == TypeCode.Empty ||
						parsed_constant == TypeCode.String ||
						_target.IsStringValueType)
					{
						value = "\"" + Utilities.EscapeSpecialChars(_value, false, 0, _value.Length) + "\"";
					}
					else
					{
						value = _value;
					}
				}
				else
				{
					value = String.Empty;
				}

				return _target.ToExecWrite(value);
			}
		}

		/// <summary>
		/// Always yields exactly one element, which is null when no target is set.
		/// </summary>
		public override IEnumerable<MCSourceBase> MCSourceRefs
		{
			get
			{
				yield return Target;
			}
		}

		/// <summary>
		/// The clone gets its own copy of the target through the Target setter, which subscribes
		/// the clone's handlers. This instance's handlers are removed from the copy first so the
		/// copy cannot call back into the original.
		/// </summary>
		public override EventActionBase Clone()
		{
			var clone = base.Clone() as EventActionSetVariable;

			if (_target != null)
			{
				var cloned_target = _target.Clone();
				cloned_target.Validated -= OnTargetValidated;
				cloned_target.ValidationEvent -= OnTargetValidationEvent;

				clone.Target = cloned_target;
			}

			return clone;
		}

		/// <summary>
		/// Only the target is renamed, and only when it implements INameChangeDependant; Value is
		/// left as it is.
		/// </summary>
		public virtual bool ApplyControlNameChange(string oldName, string newName)
		{
			bool	has_change = false;
			var	target_control_name_change_dependant = Target as INameChangeDependant;
			if (target_control_name_change_dependant != null)
				has_change |= target_control_name_change_dependant.ApplyControlNameChange(oldName, newName);

			return has_change;
		}
	} // EventActionSetVariable
}
