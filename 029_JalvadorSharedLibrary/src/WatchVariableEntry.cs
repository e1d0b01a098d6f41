/*
 * Models one node of a watch-variable tree shown in a WPF view. An expression is resolved through
 * an IWatchVariableContext into a base name and a display name; setting the context or the base
 * name rebuilds the children, which the context parses and CreateArrayEntries can generate for
 * array ranges. Incoming values go through Value, which resets the state to Normal and asks the
 * context for display text. User edits come back through DisplayValue and are converted to an
 * invariant-culture string according to the variable type. Pushed errors force the Failed state
 * and supply the shown text, and expansion changes propagate visibility to children and mark the
 * context for update.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.BaseLib;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class WatchVariableEntry : NotifyPropertyChangedBase
    {
        #region Constructors
        public WatchVariableEntry()
        {
            IsNotBeingEdited = true;
        }

        /// <summary>
        /// The parent is fixed at construction and decides both IsVisible and the entry's level
        /// inside an array.
        /// </summary>
        public WatchVariableEntry(WatchVariableEntry parent)
        {
            IsNotBeingEdited = true;
            _parent = parent;
        }
        #endregion

        /// <summary>
        /// Parses each dimension as either a range such as "2-5" or a single index such as "3" into
        /// a (start, end) pair. A dimension that is neither, or a range whose end is below its
        /// start, aborts with no children added. Children are generated only if some dimension
        /// spans more than one index: {"0-2","4"} gives (0,2),(4,4) and proceeds, while {"3","4"}
        /// stops.
        /// </summary>
        public static void CreateArrayEntries(string[] ranges, string array_name, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children, char arrayOpenBracket, char arrayCloseBracket)
        {
            var valid_ranges = new List<Tuple<uint, uint>>();
            var is_multi_dimensional = false;

            foreach (var dimension in ranges)
            {
                uint single_value = 0;
                var match = _rangeMatch.Match(dimension);
                // The && short-circuits, so the single-index parse runs only for text that is not
                // a range.
                if (match.Success == false && uint.TryParse(dimension, out single_value) == false)
                {
                    return;
                }

                if (match.Success == true)
                {
                    if (match.Groups["range_start"].Success == false || match.Groups["range_end"].Success == false)
                    {
                        return;
                    }

                    var start = (uint)0;
                    var end = (uint)0;

                    if (uint.TryParse(match.Groups["range_start"].Value, out start) == false ||
                        uint.TryParse(match.Groups["range_end"].Value, out end) == false)
                    {
                        return;
                    }

                    if (end < start)
                    {
                        return;
                    }

                    valid_ranges.Add(new Tuple<uint, uint>(start, end));
                    // "4-4" covers one index and so behaves exactly like "4".
                    is_multi_dimensional |= (start != end);
                }
                else
                {
                    valid_ranges.Add(new Tuple<uint, uint>(single_value, single_value));
                }
            }

            if (is_multi_dimensional)
            {
                CreateArrayEntries(valid_ranges, array_name, parent, children, arrayOpenBracket, arrayCloseBracket);
            }
        }

        /// <summary>
        /// Creates the children for one array level. The level is the number of ancestors of parent
        /// that share the array name prefix, and one child is made per index in that level's range.
        /// A level at or beyond the dimension count yields no children.
        /// </summary>
        static void CreateArrayEntries(IEnumerable<Tuple<uint, uint>> ranges, string array_name, WatchVariableEntry parent, ObservableCollection<WatchVariableEntry> children, char arrayOpenBracket, char arrayCloseBracket)
        {
            if (ranges.Count() > 0)
            {
                uint this_level = EntryLevelInArray(parent, array_name);

                // there should be no more than N-1, if we're managing a max of N dimensions at N-1 we're responsible
                // for generating the actual as it won't be a multi-dimensional watch entry
                if (this_level < (uint)ranges.Count())
                {
                    var start = ranges.ElementAt((int)this_level).Item1;
                    var end = ranges.ElementAt((int)this_level).Item2;


                    for (var p = start; p <= end; p++)
                    {
                        var new_child = new WatchVariableEntry(parent);
                        children.Add(new_child);
                        // The context is set before the expression so that UpdateName, triggered
                        // by the Expression setter, resolves the name through the context.
                        new_child.Context = parent.Context;
                        new_child.Expression = FormatArrayElementName(parent.ContextName, array_name, p, this_level, ranges, arrayOpenBracket, arrayCloseBracket);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the earlier levels as their range start, then the given index, then the later
        /// levels as "start-end" ranges. For context "C", base "arr", index 1, level 0, ranges
        /// (0,2),(0,3) and brackets '[' ']', this gives "C\arr[1,0-3]".
        /// </summary>
        private static string FormatArrayElementName(string contextName, string baseName, uint index, uint thisLevel, IEnumerable<Tuple<uint, uint>> ranges, char arrayOpenBracket, char arrayCloseBracket)
        {
            var name_builder = new StringBuilder();
            name_builder.Append(string.Format("{0}\\{1}{2}", contextName, baseName, arrayOpenBracket));

            for (uint r = 0; r < thisLevel; r++)
            {
                name_builder.Append(ranges.ElementAt((int)r).Item1);
                name_builder.Append(",");
            }

            name_builder.Append(index);

            for (uint r = thisLevel + 1; r < ranges.Count(); r++)
            {
                name_builder.Append(",");
                name_builder.Append(string.Format("{0}-{1}", ranges.ElementAt((int)r).Item1, ranges.ElementAt((int)r).Item2));
            }

            name_builder.Append(arrayCloseBracket);

            return name_builder.ToString();
        }

        /// <summary>
        /// Counts consecutive ancestors whose base name starts with array_name, and only when entry
        /// itself does too. For entry "arr[0,0-3]" under "arr[0-2,0-3]" under root "x", the result
        /// is 1. The test is a prefix match, so "arr2" also matches "arr".
        /// </summary>
        private static uint EntryLevelInArray(WatchVariableEntry entry, string array_name)
        {
            var level = (uint)0;

		    if (entry.BaseName.StartsWith(array_name) && entry.Parent != null && entry.Parent.BaseName.StartsWith(array_name))
		    {
			    while (entry.Parent != null && entry.Parent.BaseName.StartsWith(array_name))
			    {
                    level++;
				    entry = entry.Parent;
			    }
		    }

		    return level;
	    }

        #region Properties
        public void RaiseNameChanged()
        {
            NotifyPropertyChanged("Name");
        }

        #region Value

        /// <summary>
        /// Leaves notify only while IsNotBeingEdited is true; a parent has no value of its own and
        /// forwards the call to each child, so the notification reaches every leaf below it.
        /// </summary>
        public void RaiseValueChanged()
        {
            if (IsLeaf)
            {
                if (IsNotBeingEdited)
                {
                    NotifyPropertyChanged("Value");
                    NotifyPropertyChanged("DisplayValue");
                }
            }
            else
            {
                foreach (WatchVariableEntry child in Children)
                {
                    child.RaiseValueChanged();
                }
            }
        }
        
        #endregion Value

        #region Expression
        /// <summary>
        /// A changed expression re-derives BaseName and Name before Expression is notified; the
        /// BaseName assignment also rebuilds the children.
        /// </summary>
        public string Expression
        {
            get { return _expression; }
            set
            {
                if (_expression != value)
                {
                    _expression = value;
                    UpdateName();
                    NotifyPropertyChanged("Expression");
                }
            }
        }

       

        /// <summary>
        /// With a context and a non-empty expression, the context splits the expression into a base
        /// name and a formatted name; otherwise both take the raw expression. BaseName is assigned
        /// first and rebuilds the children.
        /// </summary>
        private void UpdateName()
        {
            if (Context != null && !string.IsNullOrEmpty(Expression))
            {
                string base_name;
                var formatted_name = Context.GetVariableFromExpression(Expression, out base_name);
                BaseName = base_name;
                Name = formatted_name;
                return;
            }

            this.BaseName = this.Expression;
            this.Name = this.Expression;
        }

        /// <summary>
        /// While a context is set, the getter recomputes the name from BaseName on every read and
        /// caches it, so a name assigned through the setter is returned only when there is no
        /// context.
        /// </summary>
        public string Name
        {
            get
            {
                // Context change must be immediately visible in results
                if (_context != null)
                {
                    return _name = _context.GenerateComposedVariableName(BaseName);
                }

                return _name;
            }
            set
            {
                if (_name != value)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                // Every assignment resets the stored state to Normal, even one with an unchanged
                // string, so an incoming value ends Fetching; held errors still make State report
                // Failed.
                this.State = ToolValueState.Normal;

                if (_value != value)
                {
                    _value = value;

                    // The display text is recomputed before notifying, so bindings that read
                    // DisplayValue get the new text.
                    UpdateDisplayValue(value);

                    if (IsNotBeingEdited)
                    {
                        RaiseValueChanged();
                        NotifyPropertyChanged("DisplayValue");
                    }
                }
            }
        }

        public string DisplayValue
        {
            get
            {
                string retVal;

                // Fetching and Failed replace the value with localized text, and Failed prefers
                // the description of the first error pushed.
                switch (this.State)
                {
                    case ToolValueState.Normal:
                        retVal = _displayValue;
                        break;

                    case ToolValueState.Fetching:
                        retVal = Jalvador.SharedLibrary.Properties.Localizable.StrFetching___;
                        break;

                    case ToolValueState.Failed:
                        retVal = _errors.FirstOrDefault()?.Description;

                        if (retVal == null)
                        {
                            retVal = Jalvador.SharedLibrary.Properties.Localizable.StrFailed;
                        }

                        break;

                    default:
                        retVal = _displayValue;
                        break;
                }

                return retVal;
            }
            set
            {
                if (_displayValue != value)
                {
                    _displayValue = value;

                    // only user edited values should update communications
                    if (IsNotBeingEdited == false)
                    {
                        // UpdatedValue returns null for text that does not parse for the variable
                        // type. If the converted value differs from the current one, the Value
                        // setter recomputes _displayValue from the context, so the text notified
                        // below can differ from what was typed.
                        Value = UpdatedValue(_displayValue);
                    }

                    NotifyPropertyChanged("DisplayValue");
                }
            }
        }

        /// <summary>
        /// Numeric types are parsed by ValueToInvariantStringConverter and re-formatted with
        /// InvariantCulture, strings pass through unchanged, and booleans go through
        /// ConvertBooleanToString. A null VariableType, a failed parse or an unlisted type yields
        /// null; for double, a parsed 1.5 comes back as "1.5".
        /// </summary>
        private string UpdatedValue(string displayValue)
        {
            if (VariableType == null)
            {
                return null;
            }

            if (VariableType.Type == typeof(double))
            {
                double new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<double>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(float))
            {
                float new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<float>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(SByte))
            {
                SByte new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<SByte>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(Byte))
            {
                Byte new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<Byte>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(Int16))
            {
                Int16 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<Int16>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(UInt16))
            {
                UInt16 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<UInt16>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(Int32))
            {
                Int32 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<Int32>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(UInt32))
            {
                UInt32 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<UInt32>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(Int64))
            {
                Int64 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<Int64>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(UInt64))
            {
                UInt64 new_value;
                if (ValueToInvariantStringConverter.ConvertFromString<UInt64>(displayValue, out new_value) == true)
                {
                    return new_value.ToString(CultureInfo.InvariantCulture);
                }
            }
            else if (VariableType.Type == typeof(string))
            {
                return displayValue;
            }
            else if (VariableType.Type == typeof(bool))
            {
                var value = ConvertBooleanToString(displayValue);
                if (value != null)
                {
                    return value;
                }
            }

            return null;
        }

        public bool IsReadOnly
        {
            get { return _isReadOnly; }
            set
            {
                if (_isReadOnly != value)
                {
                    _isReadOnly = value;
                    NotifyPropertyChanged("IsReadOnly");
                }
            }
        }

        /// <summary>
        /// Always derived from the context and empty without one; assigned values are ignored.
        /// </summary>
        public string Description
        {
            get
            {
                if (Context == null)
                {
                    return string.Empty;
                }
                else
                {
                    return Context.Description;
                }
            }
            set
            {}
        }

        /// <summary>
        /// Empty without a context; CreateArrayEntries uses it as the prefix of generated element
        /// names.
        /// </summary>
        public string ContextName
        {
            get
            {
                string contextName = string.Empty;
                if (Context != null)
                {
                    contextName = Context.Identifier;

                }
                return contextName;
            }
        }

        public IWatchVariableEntryType VariableType
        {
            get { return _variableType; }
            set
            {
                if (_variableType != value)
                {
                    _variableType = value;
                    NotifyPropertyChanged("VariableType");
                }
            }
        }
        #endregion Expression


        SymbolType_t _valueType;
        public SymbolType_t ValueType
        {
            get { return _valueType; }
            // Each change is forwarded to VariableType, so VariableType must be assigned before
            // ValueType; with it null, a change throws NullReferenceException.
            set
            {
                if (_valueType != value)
                {
                    _valueType = value;
                    VariableType.SetValueType(_valueType);
                }
            }
        }
        #endregion

        #region Hierarchy
        public IEnumerable<WatchVariableEntry> Children
        {
            get { return _children; }
        }

        public bool IsExpanded
        {
            get { return _isExpanded; }
            // Collapsing sets IsExpanded false on every child, and through their setters on the
            // whole subtree. In either direction each child is told that IsVisible may have
            // changed, and the context is flagged for an update.
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;

                    foreach (var child in Children)
                    {
                        if (value == false)
                        {
                          child.IsExpanded = false;
                        }

                        child.NotifyPropertyChanged("IsVisible");
                    }

                    NotifyPropertyChanged("IsExpanded");

                    if (Context != null)
                    {
                        Context.NeedsUpdate = true;
                    }
                }
            }
        }

        public WatchVariableEntry Parent
        {
            get { return _parent; }
        }

        public bool IsVisible
        {
            get
            {
                // Only the direct parent is checked; this relies on collapsing having already
                // propagated down through IsExpanded.
                return _parent == null || _parent.IsExpanded;
            }
        }
        #endregion Hierarchy

        #region UI Specific
        public bool IsNotBeingEdited { get; set; }
        #endregion

        public bool IsLeaf
        {
            get { return Children.Count() == 0; }
        }

        public bool IsParent
        {
            get { return Children.Count() > 0; }
        }

        public bool IsRoot
        {
            get { return _parent == null; }
        }

        #region Context
        public IWatchVariableContext Context
        {
            get { return _context; }
            // The old context releases this entry before the new one allocates it; the name and
            // children are then rebuilt against the new context.
            set
            {
                if (_context != value)
                {
                    if (_context != null)
                    {
                        _context.Release(this);
                    }

                    _context = value;

                    if (_context != null)
                    {
                        _context.Allocate(this);
                    }

                    UpdateName();
                    UpdateChildren();
                    NotifyPropertyChanged("Context");
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Each old child is released and given a null context, which makes that child rebuild its
        /// own, now empty, children, so the whole subtree is detached. The context then refills the
        /// list from BaseName; with no context or a blank base name the entry stays a leaf.
        /// </summary>
        private void UpdateChildren()
        {
            foreach (WatchVariableEntry child in _children)
            {
                child.Context?.Release(child);
                child.Context = null;
            }
            _children.Clear();

            if (Context != null && string.IsNullOrWhiteSpace(BaseName) == false)
            {
                Context.ParseChildren(BaseName, this, _children);
            }

            NotifyPropertyChanged("IsLeaf");
            NotifyPropertyChanged("IsParent");
            NotifyPropertyChanged("IsRoot");
        }
        #endregion Context

        #region Manage Errors & State
        /// <summary>
        /// Errors that IsWithing finds already present are ignored. State is captured before the
        /// add, so the switch to Failed is notified only for the first error.
        /// </summary>
        public void PushError(WatchVariableEntryError error)
        {
            var current_state = State;

            if (error.IsWithing(_errors) == false)
            {
                _errors.Add(error);

                if (current_state != this.State)
                {
                    NotifyPropertyChanged("State");
                }
            }
        }

        public void ClearErrors()
        {
            var current_state = State;

            // A copy is iterated so that errors can be removed inside the loop; errors that cannot
            // be cleared stay and keep the entry Failed, so State is notified only when the last
            // error goes.
            foreach (var error in _errors.ToList())
            {
                if (error.CanBeCleared == true)
                {
                    _errors.Remove(error);
                }
            }

            if (current_state != this.State)
            {
                NotifyPropertyChanged("State");
            }
        }

        public ToolValueState State
        {
            // Any held error overrides the stored state with Failed. The setter stores a new state
            // silently while errors exist, and it shows only after they are cleared.
            get { return _errors.Any() ? ToolValueState.Failed : _state; }
            set
            {
                if (_state != value)
                {
                    _state = value;

                    if (_errors.Any() == false)
                    {
                        NotifyPropertyChanged("State");
                    }
                }
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        protected override void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
        {
            base.NotifyPropertyChanged(propertyName);
        }
        #endregion

        #region Other
        /// <summary>
        /// Writes _value directly, so the state is not reset and the display text is not
        /// recomputed; the same text is pushed as a clearable error.
        /// </summary>
        public void SetInvalidValue(string invalidValue)
        {
            _value = invalidValue;
            SetInvalidMessage(invalidValue, true);
        }

        public void SetInvalidValue()
        {
            SetInvalidValue(Jalvador.SharedLibrary.Properties.Localizable.MsgInvalidValue);
        }

        /// <summary>
        /// Bypasses the Value setter, so DisplayValue and State keep their contents and only
        /// notifications are raised.
        /// </summary>
        public void ClearValue()
        {
            _value = null;
            RaiseValueChanged();
        }
        #endregion Other

        public void SetInvalidInContext(string message, bool canBeCleared)
        {
            SetInvalidMessage(message, canBeCleared);
        }

        /// <summary>
        /// Pushing the error makes State report Failed, so the RaiseValueChanged that follows makes
        /// leaves re-read a DisplayValue taken from the first error.
        /// </summary>
        public void SetInvalidMessage(string message, bool canBeCleared)
        {
            PushError(new WatchVariableEntryError(message, canBeCleared));
            RaiseValueChanged();
        }

        string _name = string.Empty;

        string _value = string.Empty;

        string _displayValue = string.Empty;

        /// <summary>
        /// A changed base name rebuilds the children right away, since the context parses them from
        /// it.
        /// </summary>
        public string BaseName
        {
            get
            {
                return _baseName;
            }

            set
            {
                if (_baseName != value)
                {
                    _baseName = value;
                    NotifyPropertyChanged("BaseName");
                    UpdateChildren();
                }
            }
        }

        ObservableCollection<WatchVariableEntry> _children = new ObservableCollection<WatchVariableEntry>();

        List<WatchVariableEntryError> _errors = new List<WatchVariableEntryError>();

        /// <summary>
        /// Starts as Fetching, so a new entry shows the fetching text until its first Value
        /// assignment.
        /// </summary>
        ToolValueState _state = ToolValueState.Fetching;

        string _expression;

        bool _isReadOnly;

        IWatchVariableEntryType _variableType;

        bool _isExpanded;

        WatchVariableEntry _parent;

        IWatchVariableContext _context;

        string _baseName = string.Empty;

        /// <summary>
        /// Anchored only at the start, so text after the end number is ignored; " 2 - 5" gives
        /// range_start 2 and range_end 5.
        /// </summary>
        static Regex _rangeMatch = new Regex("^\\s*(?'range_start'\\d+)\\s*\\-\\s*(?'range_end'\\d+)\\s*", RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// The context formats the display text, which is null when there is no context; if the
        /// context throws, the raw value is shown instead.
        /// </summary>
        private void UpdateDisplayValue(string value)
        {
            try
            {
                _displayValue = Context?.UpdateVariableValue(this);
            }
            catch
            {
                _displayValue = value;
            }
        }

        /// <summary>
        /// The localized true text, compared case-insensitively, or "-1" yields the converter's
        /// string for -1. Any other text, the localized false included, yields the string for 0;
        /// "yes", for example, gives 0.
        /// </summary>
        private string ConvertBooleanToString(string value)
        {
            if (value.Equals(Jalvador.SharedLibrary.Properties.Localizable.StrTrue, StringComparison.InvariantCultureIgnoreCase) == true || value == "-1")
            {
                return ValueToInvariantStringConverter.ConvertToString<int>(-1);
            }
            else if (value.Equals(Jalvador.SharedLibrary.Properties.Localizable.StrFalse, StringComparison.InvariantCultureIgnoreCase) == true || value != "-1")
            {
                return ValueToInvariantStringConverter.ConvertToString<int>(0);
            }

            return null;
        }
    };
}
