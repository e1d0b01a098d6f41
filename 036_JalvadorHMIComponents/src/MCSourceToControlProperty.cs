/*
 * Represents a data source bound to a named control's property, written as
 * "%page:control.property%.bit". With no property, it stands for a global HMI variable or a bare
 * control. The factory methods parse that text into ControlName, PropertyName and BitNumber, and
 * ToExecRead rebuilds it. The write and toggle expressions wrap the read form. ValidateNodeData
 * asks the validator context whether the name is a global variable or a control, and then whether
 * the property exists; it sets the validity flags, IsGlobalVar and ValueType from the answers.
 * ApplyControlNameChange rewrites ControlName when a control is renamed.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;

using Jalvador.TGDLib;

using Properties = Jalvador.HMIComponents.Properties;

namespace Jalvador.HMIComponents
{
	public class MCSourceToFixedControlProperty : MCSourceBase, INameChangeDependant
	{
		#region Implementation

		private string _controlName;
		private bool _hasValidControlName;
		private string _propertyName;
		private bool _hasValidPropertyName;

		private bool _isGlobalVar;

		/// <summary>
		/// Separates page from control: "Main:Btn" splits into page "Main" and control "Btn".
		/// </summary>
		public const string PageRef = ":";

		// A control property is set whole, never bit by bit.
		public override bool CanSetBit => false;

		/// <summary>
		/// An EDIT file control name.
		/// </summary>
		public string ControlName
		{
			get
			{
				return _controlName;
			}
			set
			{
				// The flag becomes true on any assignment, even an unchanged or empty value, so
				// objects built by the factory methods always count as explicitly set.
				IsControlNameSet = true;
				if (_controlName != value)
				{
					_controlName = value;
					NotifyPropertyChanged("ControlName");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// Flag to tell a dataprovider node this property has been explicitly set, as opposed to an NID_MCODE node which
		/// is always a self-reference. This determines which node attribute to set, either ControlName or ControlRef
		/// </summary>
		public bool IsControlNameSet { get; private set; }

		/// <summary>
		/// This corresponds to the underlying IsValid flag in this node type. 
		/// </summary>
		public bool HasValidControlName
		{
			get
			{
				return _hasValidControlName;
			}
			set
			{
				if (_hasValidControlName != value)
				{
					_hasValidControlName = value;
					NotifyPropertyChanged("HasValidControlName");
				}
			}
		}

		/// <summary>
		/// A TGD Osprey Control Property name, or an EDIT file variable name.
		/// </summary>
		public string PropertyName
		{
			get
			{
				return _propertyName;
			}
			set
			{
				if (_propertyName != value)
				{
					_propertyName = value;
					NotifyPropertyChanged("PropertyName");
					FireValidationEvent();
				}
			}
		}

		/// <summary>
		/// This corresponds to the underlying IsValid flag in this node type. 
		/// </summary>
		public bool HasValidPropertyName
		{
			get
			{
				return _hasValidPropertyName;
			}
			set
			{
				if (_hasValidPropertyName != value)
				{
					_hasValidPropertyName = value;
					NotifyPropertyChanged("HasValidPropertyName");
				}
			}
		}

		public bool IsGlobalVar
		{
			get
			{
				return _isGlobalVar;
			}
			set
			{
				if (_isGlobalVar != value)
				{
					_isGlobalVar = value;
					NotifyPropertyChanged("IsGlobalVar");
				}
			}
		}

		/// <summary>
		/// Only the first colon splits. "Main:Btn" gives "Main" and "Btn", and ":Btn" gives "" and
		/// "Btn". Text without a colon gives a null page and the whole text as control, and null
		/// input gives null for both.
		/// </summary>
		public static void SplitControlName(string pageAndControl, out string page, out string control)
		{
			if (pageAndControl != null)
			{
				int n = pageAndControl.IndexOf(PageRef);
				if (n >= 0)
				{
					page = pageAndControl.Substring(0, n);
					control = pageAndControl.Substring(n + 1);
					return;
				}
			}
			page = null;
			control = pageAndControl;
		}

		/// <summary>
		/// Unlike SplitControlName, a leading colon (n == 0) returns null rather than an empty page
		/// name.
		/// </summary>
		public static string GetPageName(string pageAndControl)
		{
			if (pageAndControl != null)
			{
				int n = pageAndControl.IndexOf(PageRef);
				if (n > 0)
				{
					return pageAndControl.Substring(0, n);
				}
			}
			return null;
		}

		/// <summary>
		/// With no property, the stored _controlName is returned and the argument is not used.
		/// Otherwise ("Btn", "Text") gives "Btn.Text".
		/// </summary>
		private string GetRefString(string controlName)
		{
			if (string.IsNullOrEmpty(PropertyName))
			{
				return _controlName;
			}
			return controlName + "." + _propertyName;
		}
		#endregion

		public override string TGDString
		{
			get
			{
				return ToExecRead();
			}
		}

		public override string UIString
		{
			get
			{
				// An empty control part gets a friendly label: "" splits to a null page and shows
				// Str_my, and ":" splits to an empty page and shows Str_page. "Main:" is shown
				// unchanged.
				string page, ctrl;
				SplitControlName(_controlName, out page, out ctrl);

				string name;
				if (string.IsNullOrEmpty(ctrl))
				{
					if (page == null)
					{
						name = Properties.Localizable.Str_my;
					}
					else if (string.IsNullOrEmpty(page))
					{
						name = Properties.Localizable.Str_page;
					}
					else
					{
						name = _controlName;
					}
				}
				else
				{
					name = _controlName;
				}

				// With bit 3 this gives "%Btn.Text%.3", and without a bit number it gives
				// "%Btn.Text%".
				return String.Format(HasBitNumber ? "%{0}%.{1}" : "%{0}%", GetRefString(name), _bitNumber);
			}
		}

		public override string ToExecRead()
		{
			return String.Format(HasBitNumber ? "%{0}%.{1}" : "%{0}%", GetRefString(ControlName), _bitNumber);
		}

		public override string ToExecWrite(string value)
		{
			return String.Format(FmtEqual, ToExecRead(), value);
		}

		public override string ToToggleExpression()
		{
			// For "%X%" this gives "%X%=(%X%=0)", which assigns back the result of comparing the
			// current value with zero.
			return String.Format("{0}=({0}=0)", ToExecRead());
		}

		public override bool ValidateNodeData(IValidatorContext validator, string contextControlName, SearchPath location)
		{
			// A name that was explicitly set but left empty refers to the control itself, so the
			// context control's name is used.
			string ctrlName = IsControlNameSet && String.IsNullOrEmpty(ControlName) ? contextControlName : ControlName;

			bool isGlobal = false;
			bool isControl = false;
			Jalvador.CommunicationsLibrary.EDPROG.VariableType valueType = Jalvador.CommunicationsLibrary.EDPROG.VariableType.Invalid;
            bool isPropNameEmpty = string.IsNullOrEmpty(PropertyName);

			if (isPropNameEmpty)
			{
				// Only a reference with no property can name a global HMI variable; a property
				// forces a control lookup.
				isGlobal = validator.MC.HasGlobalHmiVariable(ctrlName, out valueType);
			}

			if (!isGlobal)
			{
				isControl = validator.HasControl(ctrlName, _error);
			}

			HasValidControlName = isControl || isGlobal;
			if (HasValidControlName)
			{
                bool isControl2;
                // The property counts as valid for a global variable, for a property or variable
                // the control has, or for a bare control reference when AllowControlReference is
                // set.
                HasValidPropertyName = isGlobal
										|| validator.HasControlPropertyOrVariable(ctrlName, PropertyName, false, out valueType, out isControl2, null)
										|| AllowControlReference && isPropNameEmpty // Popup names are not referenced in EDIT vars, but is considered valid
										;
				if (!HasValidPropertyName)
				{
					AddError(String.Format(Properties.Localizable.StrUnknownPropertyOrVariableX, PropertyName ?? Properties.Localizable.Str_Unspecified_));
				}
			}
			else
			{
				HasValidPropertyName = false;
			}

			IsGlobalVar = isGlobal;

			// ValueType is only updated on success. Otherwise it keeps its earlier value, and
			// HasValidValueType is false.
			if (HasValidPropertyName)
			{
				HasValidValueType = true;
				ValueType = valueType;
			}
			else
			{
				HasValidValueType = false;
			}

			return HasValidControlName && HasValidPropertyName;
		}

		public override bool IsEditable
		{
			get
			{
				return true;
			}
		}

		public override bool IsValueValid(IValidatorContext validator, string contextControlName, string value)
		{
			if (!IsValid)
				return false;

			if (String.IsNullOrEmpty(PropertyName))
			{
                // With no property and AllowControlReference set, no value is accepted. Otherwise
                // ControlName itself, not the context control, is checked as a global variable.
                if (AllowControlReference) // BitState need to have an ID, so can't be fully a variable / constant
                    return false;
                else
					return validator.MC.IsValueValidForGlobalVariable(value, ControlName);
			}
			else
			{
				return validator.IsValueValidForControlProperty(
					value,
					String.IsNullOrEmpty(ControlName) ? contextControlName : ControlName, 
					PropertyName
					);
			}
		}

		#region Factory Methods

		/// <summary>
		/// \G anchors the match at the start position, and $ makes the reference run to the end of
		/// the string. Group 2 is an optional "page:" plus the control name, group 3 is the
		/// property, and group 4 is the bit. "%Main:Btn.Text%.2" gives "Main:Btn", "Text" and "2",
		/// and "%%" matches with both names empty. A digit run beyond Int32 range makes Int32.Parse
		/// throw.
		/// </summary>
		static Regex _regexMCSourceParser = new Regex(@"\G\s*%(((?:\w*:)?(?:\w*))(?:\.(\w+))?)%(?:\s*\.\s*(\d+))?\s*$", RegexOptions.Compiled | RegexOptions.CultureInvariant);

		public static MCSourceBase CreateFromTGDBinding(string mcSource)
		{
			Match m;
			if (!(m = _regexMCSourceParser.Match(mcSource)).Success)
				return null;
			MCSourceToFixedControlProperty mcs = new MCSourceToFixedControlProperty();
			mcs.ControlName = m.Groups[2].Value;
			mcs.PropertyName = m.Groups[3].Value;
			if (m.Groups[4].Success)
				mcs.BitNumber = Int32.Parse(m.Groups[4].Value);
			return mcs;
		}

		/// <summary>
		/// Shares the same compiled regex. Through \G, CreateFromExpression only matches a
		/// reference beginning at start, after optional whitespace.
		/// </summary>
		static Regex _regexBASICSourceParser = _regexMCSourceParser;

		public static MCSourceBase CreateFromExpression(string s, int start)
		{
			Match m;
			if (!(m = _regexBASICSourceParser.Match(s, start)).Success)
				return null;
			MCSourceToFixedControlProperty mcs = new MCSourceToFixedControlProperty();
			mcs.ControlName = m.Groups[2].Value;
			mcs.PropertyName = m.Groups[3].Value;
			if (m.Groups[4].Success)
				mcs.BitNumber = Int32.Parse(m.Groups[4].Value);
			return mcs;
		}
		#endregion

		#region INameChangeDependant Members

		/// <summary>
		/// An empty ControlName is a self-reference and is left alone. It returns true only when
		/// ReplaceControlName reports a replacement and the name is updated.
		/// </summary>
		public virtual bool ApplyControlNameChange(string oldName, string newName)
		{
			bool rc = false;
			String resultName;

			if (!String.IsNullOrEmpty(ControlName))
			{
				if (Utilities.ReplaceControlName(ControlName, oldName, newName, out resultName))
				{
					ControlName = resultName;
					rc = true;
				}
			}

			return rc;
		}

		#endregion

        /// <summary>
        /// When true, an empty property denotes a bare control reference: it passes validation but
        /// accepts no value.
        /// </summary>
        public bool AllowControlReference { get; set; }
    }
}
