/*
 * Binds one typed configuration value, named by a parameter and a modifier, to two places: an
 * entry in an editor context's parameter list and the live system variable on the board.
 * Subclasses supply parsing, printing and comparison of T. Setting Value matches the value against
 * Values, raises change notifications and writes the printed text into the context entry. Changes
 * to that entry, and the context's add, remove and update events, come back in through
 * ReadParameterValue. The shared NotSetValue instance marks an unset parameter, and
 * _writingMCConfigParameter stops the entry's own change event from echoing a write back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
	public abstract class TypedMCConfigParameter<T> : NotifyPropertyChangedBase, ITypedMCConfigParameter
	{
		/// <summary>
		/// One choice for the parameter: the typed value plus a title and description for display.
		/// The one-argument constructor uses the value's text for both, or empty text when the
		/// value is null.
		/// </summary>
		public class ParameterValue
		{
			public T Value { get; private set; }
			public string Title { get; private set; }
			public string Description { get; private set; }

			public ParameterValue(T value, string title, string description)
			{
				Value = value;
				Title = title;
				Description = description;
			}

			public ParameterValue(T value, string title)
				: this(value, title, title)
			{ }

			public ParameterValue(T value)
				: this(value, value != null ? value.ToString() : string.Empty, value != null ? value.ToString() : string.Empty)
			{ }
		}

		private readonly bool _isEnumerated;

		/// <summary>
		/// This method parses a string into a typed value.
		/// </summary>
		/// <param name="valueToParse">The string to parse.</param>
		/// <param name="parsedValue">The parsed output value.</param>
		/// <returns>True if parsed successfully.</returns>
		public abstract bool ParseValue(string valueToParse, out T parsedValue);

		/// <summary>
		/// This method converts the typed parameter into a Mc command string.
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		public abstract string PrintValue(T value);

		/// <summary>
		/// Two individual parameter values can be compared using this function (e.g. trap X vs. current parameter.Value)
		/// </summary>
		/// <param name="value1"></param>
		/// <param name="value2"></param>
		/// <returns></returns>
		public abstract bool CompareValues(T value1, T value2);

		public TypedMCConfigParameter(string parameterName, string modifierName, T fallbackValue, ParameterValuesProvider parameters, bool isEnumerated)
		{
			_parameterName = parameterName;
			_modifierName = modifierName;
			FallbackValue = fallbackValue;
			_parameterValues = parameters;
			_isEnumerated = isEnumerated;
		}

		/// <summary>
		/// Runs once per closed type T. For int the unset marker holds -1, otherwise default(T), so
		/// RawValue of an unset int parameter reads -1.
		/// </summary>
		static TypedMCConfigParameter()
		{
			if (typeof(T) == typeof(int))
				NotSetValue = new ParameterValue((T)(object)-1, Localizable.StrNotSet);
			else
				NotSetValue = new ParameterValue(default(T), Localizable.StrNotSet);
		}

		public bool IsEnumerated
		{
			get { return _isEnumerated; }
		}

		protected IMCConfigParameter MCConfigParameter
		{
			get
			{
				return _mcConfigparameter;
			}
			set
			{
				// Moves the PropertyChanged subscription to the new entry. The previous entry is
				// then handed back through ReleaseParameter, but only while a context is bound.
				if (value != _mcConfigparameter)
				{
					if (_mcConfigparameter != null)
					{
						_mcConfigparameter.PropertyChanged -= OnMCConfigParameterPropertyChanged;
					}
					IMCConfigParameter prevParameter = _mcConfigparameter;
					_mcConfigparameter = value;
					if (_mcConfigparameter != null)
					{
						_mcConfigparameter.PropertyChanged += OnMCConfigParameterPropertyChanged;
					}
					if (prevParameter != null && _context != null)
					{
						_context.ReleaseParameter(prevParameter);
					}
					NotifyPropertyChanged("MCConfigParameter");
				}
			}
		}

		public void CopyValueTo(ITypedMCConfigParameter other)
		{
			// Copies only between parameters with the same T. Because it goes through the Value
			// setter, it also writes the value into the other parameter's own context.
			if (other is TypedMCConfigParameter<T> otherTyped)
			{
				otherTyped.Value = this.Value;
			}
		}

		/// <summary>
		/// The IMCConfigParameterEditor interface exposes the currently "edited" parameters.
		/// Connect this property to a view model that exposes the Parameters list in a data bindable format.
		/// </summary>
		/// <param name="context">IMCConfigParameterEditor interface of the viewmodel exposing a collection of parameters</param>
		public void BindToContext(IMCConfigParameterEditor context)
		{
			// Unsubscribes from the old context before switching, so its events no longer reach
			// this object.
			if (_context != null)
			{
				_context.ParametersUpdated -= OnCollectionChanged;
				_context.ParameterAdded -= OnParameterAdded;
				_context.ParameterRemoved -= OnParameterRemoved;
			}

			_context = context;

			if (_context != null)
			{
				_context.ParametersUpdated += OnCollectionChanged;
				_context.ParameterAdded += OnParameterAdded;
				_context.ParameterRemoved += OnParameterRemoved;
			}

			// With a context, this finds the matching entry and loads its value; with a null
			// context, it drops the bound entry.
			UpdateMCConfigParameter();
		}

		///<summary>
		/// Build the system variable and modifier for the given parameter name and modifier
		///</summary>
		public static bool FormatSystemVariable(IMCConfigParameterEditor context, string name, string modifier, out SystemVariable.Info_t sysVariable, out SystemVariable.Modifier_t sysModifier)
		{
			sysVariable = null;
			sysModifier = null;

			name = context.FormatParameterString(name);
			modifier = context.FormatParameterString(modifier);

			// A null list means the context does not know the parameter at all. This is the only
			// case that returns false.
			var validModifiers = context.ModifiersForParameter(name);
			if (validModifiers == null)
			{
				return false;
			}
			if (string.IsNullOrEmpty(modifier) == false)
			{
				var modifierName = string.Empty;

				IEnumerable<string> indices;
				// When the modifier has no indexer part, the whole string is used as the modifier
				// name.
				if (context.ParseParameterArrayIndexers(modifier, out modifierName, out indices) == false)
				{
					modifierName = modifier;
				}

				int index = 0;
				// The modifier is attached only when it is valid for the parameter and its first
				// index parses as an int. Otherwise sysModifier stays null, and the call still
				// succeeds.
				if (validModifiers.Contains(modifierName) && indices != null && indices.Count() > 0 && int.TryParse(indices.ElementAt(0), out index))
				{
					sysModifier = new SystemVariable.Modifier_t(modifierName, index);
				}
			}
			string varName;
			IEnumerable<string> varIndices;
			// An indexed parameter name becomes an InfoWithParam_t carrying all its indices; a
			// plain name becomes an Info_t.
			if (context.ParseParameterArrayIndexers(name, out varName, out varIndices))
			{
				sysVariable = new SystemVariable.InfoWithParam_t(varName, varIndices.ToArray());
			}
			else
			{
				sysVariable = new SystemVariable.Info_t(name);
			}
			return true;
		}

		///<summary>
		/// Read a value from the board using the system variable
		///</summary>
		public static string ReadSystemVariable(IMCConfigParameterEditor context, string name, string modifier)
		{
			SystemVariable.Info_t sysVariable = null;
			SystemVariable.Modifier_t sysModifier = null;
			if (FormatSystemVariable(context, name, modifier, out sysVariable, out sysModifier) == false)
			{
				return null;
			}
			// The get runs on another thread through CancelableOperation. A false result gives
			// null, as does a failed format.
			if (CancelableOperation.ExecuteWithResultInThread(oc => SystemVariable.ExecuteGet(context.Controller.CommandQueue, sysVariable, sysModifier, oc), new SimpleCommunicationsContext(), 500) == false)
			{
				return null;
			}
			return sysVariable.value;
		}

		///<summary>
		/// Write a value to the board using the system variable
		///</summary>
		public static void WriteSystemVariable(IMCConfigParameterEditor context, string name, string modifier, string value)
		{
			SystemVariable.Info_t sysVariable = null;
			SystemVariable.Modifier_t sysModifier = null;
			if (FormatSystemVariable(context, name, modifier, out sysVariable, out sysModifier) == false)
			{
				return;
			}
			sysVariable.value = value;
			// The outcome of the set is not checked, and the method returns nothing either way.
			CancelableOperation.ExecuteInThread(oc => SystemVariable.ExecuteSet(context.Controller.CommandQueue, sysVariable, sysModifier, oc), new SimpleCommunicationsContext(), 500);
		}

		/// <summary>
		/// ReadStartupValue reads the current value of the parameter to the context as a startup value.
		/// </summary>
		public void ReadStartupValue(IMCConfigParameterEditor context)
		{
			if (context != null)
			{
				// Reads the context's parameter entry, not the board. With no matching entry, the
				// value becomes NotSetValue.
				IMCConfigParameter parameter = FindMCConfigParameter(context);
				ReadMCConfigValue(parameter);
			}
		}

		/// <summary>
		/// ReadCurrentValue reads the current value of the parameter from the board.
		/// </summary>
		public void ReadCurrentValue(IMCConfigParameterEditor context)
		{
			if (context != null)
			{
				var result = ReadSystemVariable(context, PARAMETER_NAME, MODIFIER_NAME);
				// A null or blank reply from the board also becomes NotSetValue.
				ReadParameterValue(result);
			}
		}

		/// <summary>
		/// Apply the startup value of the current value to the given context
		/// </summary>
		/// <param name="context"></param>
		public void ApplyStartupValue(IMCConfigParameterEditor context)
		{
			// The try block is the whole body of the if, so a null context skips both the write
			// and the flag reset.
			if (context != null)
			try
			{
				// The flag is set while writing so the entry's Value change event does not re-read
				// the value being written.
				_writingMCConfigParameter = true;
				var paramValue = _parameterValue.Value;
				IMCConfigParameter parameter = null;

				// An unset value removes the parameter from that context instead of writing a
				// marker value.
				if (_parameterValue == NotSetValue)
				{
					parameter = FindMCConfigParameter(context);
					if (parameter != null) context.ReleaseParameter(parameter);
				}
				else
				{
					parameter = RequestMCConfigParameter(context);
					if (parameter != null) parameter.Value = PrintValue(paramValue);
				}
			}
			finally
			{
				_writingMCConfigParameter = false;
			}
		}
		/// <summary>
		/// Write the current value to the board
		/// </summary>
		public void ApplyCurrentValue(IMCConfigParameterEditor context)
		{
			if (context != null)
			{
				var paramValue = _parameterValue.Value;
				// An unset value is never written to the board.
				if (_parameterValue != NotSetValue)
				{
					WriteSystemVariable(context, PARAMETER_NAME, MODIFIER_NAME, PrintValue(paramValue));
				}
			}
		}

		public void Clear()
		{
			// Going through ForceApplyValue makes the notifications and the release of the bound
			// entry run even if the value is already unset.
			ForceApplyValue(NotSetValue);
		}

		public bool IsInitialized
		{
			get { return _context != null; }
		}

		private void OnParameterAdded(object sender, MCConfigEditorContextEventArgs e)
		{
			// Reacts only while nothing is bound, so an added entry can become the bound one; an
			// entry that is already bound is kept.
			if (e.Parameter != MCConfigParameter)
			{
				if (MCConfigParameter == null)
				{
					ReadMCConfigParameter();
				}
			}
		}

		private void OnParameterRemoved(object sender, MCConfigEditorContextEventArgs e)
		{
			// When the bound entry is removed, the list is searched again. The value is then
			// re-read from whatever entry now matches, or becomes NotSetValue if none does.
			if (e.Parameter == MCConfigParameter)
			{
				ReadMCConfigParameter();
			}
		}

		private void OnCollectionChanged(object sender, EventArgs e)
		{
			UpdateMCConfigParameter();
		}

		private void UpdateMCConfigParameter()
		{
			if (_context != null)
			{
				ReadMCConfigParameter();
			}
			else
			{
				MCConfigParameter = null;
			}
		}

		public string ParameterName
		{
			get { return _parameterName; }
		}

		/// <summary>
		/// Virtual so subclasses can match and address a name different from the public
		/// ParameterName.
		/// </summary>
		protected virtual string PARAMETER_NAME
		{
			get { return _parameterName; }
		}
		protected virtual string MODIFIER_NAME
		{
			get { return _modifierName; }
		}

		public bool Match(string parameterName)
		{
			// Case-insensitive, and compares only the public name, not the modifier.
			return (string.Compare(ParameterName, parameterName, true) == 0);
		}

		protected bool MatchParameter(IMCConfigParameter p, string parameterName, string modifierName)
		{
			// Names compare case-insensitively. An empty modifierName matches any modifier;
			// otherwise the entry's modifier text must equal it, ignoring case.
			if (string.Compare(p.Name, parameterName, true) == 0
			    && (string.IsNullOrEmpty(modifierName)
			        || (p.Modifier != null && string.Compare(p.Modifier.ToString(), modifierName, true) == 0)))
			{
				return true;
			}
			return false;
		}

		protected virtual IMCConfigParameter FindMCConfigParameter(IMCConfigParameterEditor context)
		{
			if (context != null)
			{
				// Returns the first matching entry in the context's order.
				foreach (IMCConfigParameter parameter in context.Parameters)
				{
					if (MatchParameter(parameter, PARAMETER_NAME, MODIFIER_NAME))
					{
						return parameter;
					}
				}
			}

			return null;
		}

		private IMCConfigParameter RequestMCConfigParameter(IMCConfigParameterEditor context)
		{
			return context.RequestParameter(PARAMETER_NAME, MODIFIER_NAME);
		}

		private void ReadMCConfigParameter()
		{
			MCConfigParameter = FindMCConfigParameter(_context);
			ReadMCConfigValue(MCConfigParameter);
		}

		protected void ReadParameterValue(string stringValue)
		{
			// While this object is writing to the entry, values coming back from it are ignored.
			if (_writingMCConfigParameter)
			{
				return;
			}
			T value;
			ParameterValue newValue = null;
			if (string.IsNullOrWhiteSpace(stringValue) == false && ParseValue(stringValue.Trim(), out value))
			{
				if (Values != null)
				{
					// Prefers the listed ParameterValue so its title is kept. For example, with
					// enumerated Values 0 "Off" and 1 "On" and fallback 0, reading "7" finds no
					// match and picks the "Off" entry.
					newValue = Values.FirstOrDefault(s => { return CompareValues(s.Value, value); });
					if (newValue == null && IsEnumerated)
					{
						newValue = Values.FirstOrDefault(s => { return CompareValues(s.Value, FallbackValue); });
					}
				}
				if (newValue == null)
				{
					// A value that is not in the list is kept only when the parameter is not
					// enumerated (or has no list), and it is titled with its own text.
					newValue = new ParameterValue(value);
				}
			}
			else
			{
				// Blank text, and text that ParseValue rejects, both mean unset.
				newValue = NotSetValue;
			}

			// apply is false, so a value that was read in is not written straight back.
			InternalSetParameterValue(newValue, false);
		}

		public static readonly ParameterValue NotSetValue;

        protected void ReadMCConfigValue(IMCConfigParameter parameter)
		{
			ReadParameterValue(parameter != null ? parameter.Value : string.Empty);
		}

		private void ApplyMCConfigParameterValue()
		{
			if (_context == null)
			{
				return;
			}
			try
			{
				using (new EditableObjectScopeHelper(_context))
				{
					_writingMCConfigParameter = true;
					if (_parameterValue == NotSetValue)
					{
						// Clearing the bound entry releases it through the MCConfigParameter
						// setter.
						MCConfigParameter = null;
					}
					else
					{
						IMCConfigParameter parameter = MCConfigParameter;
						// Every call requests the entry from the context. The branch below decides
						// whether that request is kept or released.
						IMCConfigParameter newParameter = RequestMCConfigParameter(_context);
						if (parameter == newParameter)
						{
							// Parameter already bound, release the additional request
							if (parameter != null)
							{
								_context.ReleaseParameter(parameter);
							}
						}
                        else
                        {
                            // New parameter
                            MCConfigParameter = newParameter;
                        }

						// The request may return null, and then nothing is written.
						if (MCConfigParameter != null)
						{
							var paramValue = _parameterValue.Value;
							MCConfigParameter.Value = PrintValue(paramValue);
						}
					}
				}
			}
			finally
			{
				_writingMCConfigParameter = false;
			}
		}

		private void OnMCConfigParameterPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only Value changes are read back; the entry's other property changes are ignored.
			if (e.PropertyName == "Value")
			{
				ReadMCConfigValue(MCConfigParameter);
			}
		}

		private void InternalSetParameterValue(ParameterValue value, bool apply)
		{
			if (Values != null && value != null)
			{
				// Swaps the incoming value for the matching entry of Values, so equal values share
				// one object and its title.
				var matchingValue = Values.FirstOrDefault(v => CompareValues(v.Value, value.Value));
				if (matchingValue != null)
				{
					value = matchingValue;
				}
			}
			if (_parameterValue != value)
			{
				// Skips the update when both values have the same set state and compare equal. The
				// set-state test keeps a real -1 for an int apart from the unset marker, which
				// also holds -1.
				if (_parameterValue != null
				    && value != null
				    && (_parameterValue == NotSetValue) == (value == NotSetValue)
				    && CompareValues(_parameterValue.Value, value.Value))
				{
					return;
				}
				_parameterValue = value;

				// Value, IsSet and RawValue all derive from _parameterValue, so all three are
				// raised together.
				NotifyPropertyChanged(nameof(Value));
				NotifyPropertyChanged(nameof(IsSet));
				NotifyPropertyChanged(nameof(RawValue));
				if (apply)
				{
					ApplyMCConfigParameterValue();
				}
			}
		}

		public void ForceApplyValue(ParameterValue value)
		{
			// Nulling the field bypasses both equality shortcuts in InternalSetParameterValue, so
			// the notifications and the write always run.
			_parameterValue = null;
			InternalSetParameterValue(value, true);
		}

		object ITypedMCConfigParameter.Value => Value;

		public ParameterValue Value
		{
			get { return _parameterValue; }
			// Unlike reads from the context or the board, the setter also writes to the context.
			set { InternalSetParameterValue(value, true); }
		}

		public T RawValue
		{
			// Falls back to the unset marker's value while no value has been stored.
			get { return _parameterValue != null ? _parameterValue.Value : NotSetValue.Value; }
		}

		public bool IsSet
		{
			// This is a reference comparison: only the shared NotSetValue instance counts as
			// unset, and a still-null value counts as set.
			get { return _parameterValue != NotSetValue; }
		}

		public readonly T FallbackValue;

		public IEnumerable<ParameterValue> Values
		{
			get
			{
				// The provider is called once and the list is cached. A null result is requested
				// again on the next access.
				if (_values == null && _parameterValues != null)
				{
					_values = (_parameterValues(false));
				}
				return _values;
			}
		}

		public IEnumerable<ParameterValue> SolidValues
		{
			get
			{
				if (_solidValues == null && _parameterValues != null)
				{
					// Same caching, for the list fetched with skipUnSetValues set to true.
					_solidValues = (_parameterValues(true));
				}
				return _solidValues;
			}
		}

		public delegate IEnumerable<ParameterValue> ParameterValuesProvider(bool skipUnSetValues);

		private readonly string _parameterName;
		private readonly string _modifierName;
		private readonly ParameterValuesProvider _parameterValues;

		protected IMCConfigParameterEditor _context;
		private IMCConfigParameter _mcConfigparameter;
		private ParameterValue _parameterValue;

		/// <summary>
		/// True only while this object writes to the context, and it makes ReadParameterValue
		/// return early.
		/// </summary>
		private bool _writingMCConfigParameter;

		private IEnumerable<ParameterValue> _values;
		private IEnumerable<ParameterValue> _solidValues;
    }
}
