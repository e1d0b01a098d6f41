/*
 * A single parameter value made of per-child digit slots, so each child value edits one slot.
 * _value holds the slots with index 0 as the rightmost slot. A private handler, picked by
 * childIsTwoDigits, splits whole text into slots and joins slots back into text, using one
 * character or two per slot. Setting DisplayValue splits the text into slots. Setting a slot
 * through the indexer rebuilds the text. Either way, _cachedValue is rebuilt from the slots,
 * RawValue is updated and change notifications reach every child.
 */
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    public class ParameterValue_Compound : ParameterValue_Base
    {
        /// <summary>
        /// One entry per child, in the same order as _children. Entries are null until a value is
        /// split or assigned.
        /// </summary>
        private List<string> _value = new List<string>();
        private List<ParameterValue_Child> _children = new List<ParameterValue_Child>();
        private ChildDigitsHandler _childDigitsHandler;
        /// <summary>
        /// The display text, always rebuilt from _value, so it can differ from the text that was
        /// set, for example by gaining zero padding.
        /// </summary>
        private string _cachedValue = string.Empty;
        private ValueState _valueState;

        public ParameterValue_Compound(deviceParameter_t info, IParameterValueFormatter formatter, IEnumerable<ResourceManager> resourceManagers)
            : base(info, resourceManagers)
        {
            // The formatter passed in replaces any formatter the base constructor set.
            Formatter = formatter;

            _childDigitsHandler = info.childIsTwoDigits ? (ChildDigitsHandler)new Child2DigitsHandler() : new Child1DigitsHandler();
        }

        public override string DisplayValue
        {
            get
            {
                return _cachedValue;
            }
            set
            {
                if (_cachedValue != value)
                {
                    // The new text is split into slots and the text is rebuilt from them. The
                    // getter then returns the rebuilt text, not necessarily the text that was
                    // assigned.
                    ParseAndCacheValue(value);
                    State = ValueState.Modified;
                    RaiseValueChanged(-1);
                }
            }
        }

        void UpdateRawValue(string displayValue)
        {
            // If parsing throws, or there is no formatter or the text is blank, RawValue receives
            // the display text unchanged.
            if (Formatter != null && !string.IsNullOrWhiteSpace(displayValue))
            {
                try
                {
                    RawValue = Formatter.ParseValue(displayValue);
                }
                catch
                {
                    RawValue = displayValue;
                }
            }
            else
            {
                RawValue = displayValue;
            }
        }

        public override ValueState State
        {
            get
            {
                return _valueState;
            }
            set
            {
                if (_valueState != value)
                {
                    // Only non-Modified states (such as a reset) are pushed down to every child.
                    // Children become Modified one by one, only when their own slot changes, in
                    // ProcessNewValue or the indexer.
                    if (_children.Any() && value != ValueState.Modified)
                    {
                        foreach (var child in _children)
                        {
                            child.State = value;
                        }
                    }
                    _valueState = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        public int AddChild(ParameterValue_Child child)
        {
            // Adds an empty slot first so that slots and children stay index-aligned. Each call
            // spreads the default text over all the children added so far, so the last call leaves
            // the final split.
            _value.Add(null);
            _children.Add(child);
            if (!string.IsNullOrWhiteSpace(DisplayDefaultValue))
            {
                _childDigitsHandler.ProcessDefaultValue(DisplayDefaultValue, _children);
            }
            return _children.Count - 1;
        }

        public string this[int i]
        {
            get
            {
                return _value[i];
            }
            set
            {
                // The handler reduces the text a child editor proposes to the newly typed
                // character(s). The slot, the parent and that child are marked Modified only if
                // the result differs from the stored slot.
                var val = _childDigitsHandler.GenerateNewChildValue(_value[i], value);
                if (_value[i] != val)
                {
                    _value[i] = val;
                    CacheValue();
                    State = ValueState.Modified;
                    _children[i].State = ValueState.Modified;
                    RaiseValueChanged(i);
                }
            }
        }

        public override string DisplayValueRange
        {
            get
            {
                var valueInfo = Info.Item as valueInfo_i;
                if (valueInfo == null)
                {
                    return string.Empty;
                }
                try
                {
                    // The range is shown zero-padded to the full width of the slots. Any exception
                    // from formatting gives an empty range.
                    return _childDigitsHandler.FormatDisplayValueRange(valueInfo, Formatter, _value.Count);
                }
                catch (System.Exception)
                {
                    return string.Empty;
                }
            }
        }

        public override bool IsValid
        {
            get
            {
                // Only a parameter whose Item is valueInfo_i is checked. Every child must be
                // valid, and the text must not be longer than the slots can hold.
                return Info.Item is valueInfo_i ? _children.All(child => child.IsValid) && _childDigitsHandler.IsCachedValueValid(_cachedValue, _children.Count) : true;
            }
        }

        private void RaiseValueChanged(int index)
        {
            NotifyPropertyChanged("DisplayValue");
            NotifyPropertyChanged("IsValid");
            NotifyPropertyChanged("IsValueDefault");

            foreach (var child in _children)
            {
                child.RaiseValueChanged();
                // Children copy the parent's state unless the parent is Modified, so that a
                // Modified parent never marks untouched children.
                if (State != ValueState.Modified)
                {
                    child.State = State;
                }
            }
        }

        private void CacheValue()
        {
            _cachedValue = _childDigitsHandler.ConstructCacheValue(_value, _children);
            UpdateRawValue(_cachedValue);
        }

        private void ParseAndCacheValue(string value)
        {
            _childDigitsHandler.ProcessNewValue(value, _value, _children);
            CacheValue();
        }

        public override object Clone()
        {
            var newObject = base.Clone() as ParameterValue_Compound;
            newObject._value = _value.ToList();
            // Children are cloned against the new object, and the slot list is copied, so editing
            // the clone does not touch this object's lists.
            newObject._children = _children.Select(item => item.Clone(newObject)).ToList();
            // Whenever the copied text is not already empty, this runs the normal setter: every
            // slot becomes "0", the text is rebuilt from those slots and the clone is marked
            // Modified.
            newObject.DisplayValue = string.Empty;
            return newObject;
        }

        #region ChildDigitsHandlers

        /// <summary>
        /// One implementation for each slot width. All of them treat index 0 as the rightmost slot
        /// of the text.
        /// </summary>
        private abstract class ChildDigitsHandler
        {
            public abstract void ProcessDefaultValue(string defVal, List<ParameterValue_Child> children);
            public abstract string GenerateNewChildValue(string oldValue, string suggestedValue);
            public abstract void ProcessNewValue(string newValue, List<string> value, List<ParameterValue_Child> children);
            public abstract string ConstructCacheValue(List<string> value, List<ParameterValue_Child> children);
            public abstract bool IsCachedValueValid(string value, int childrenCount);
            public abstract string FormatDisplayValueRange(valueInfo_i valueInfo, IParameterValueFormatter formatter, int valueCount);
        }

        private class Child1DigitsHandler : ChildDigitsHandler
        {
            public override void ProcessDefaultValue(string defVal, List<ParameterValue_Child> children)
            {
                if (string.IsNullOrEmpty(defVal))
                {
                    return;
                }

                List<string> value = new List<string>();
                for (int ii = 0; ii < children.Count; ++ii)
                {
                    value.Add("0");
                }
                // Characters are placed right to left. The default "7" with 3 children gives slots
                // ["7","0","0"], and "123" gives ["3","2","1"].
                int lastPosition = System.Math.Min(defVal.Length, children.Count) - 1;
                for (int ii = lastPosition; ii >= 0; --ii)
                {
                    value[lastPosition - ii] = defVal[ii].ToString();
                }
                for (int ii = 0; ii < System.Math.Min(children.Count, value.Count); ++ii)
                {
                    children[ii].DisplayDefaultValue = value[ii];
                }
            }

            public override string GenerateNewChildValue(string oldValue, string suggestedValue)
            {
                // Text of one character or less, including empty or null text, is stored as it is.
                if (string.IsNullOrWhiteSpace(suggestedValue) || suggestedValue.Length < 2)
                {
                    return suggestedValue;
                }
                string newValue = string.Empty;
                if (string.IsNullOrWhiteSpace(oldValue))
                {
                    newValue = suggestedValue;
                }
                else if (suggestedValue.StartsWith(oldValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    newValue = suggestedValue.Substring(oldValue.Length);
                }
                else if (suggestedValue.EndsWith(oldValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    newValue = suggestedValue.Substring(0, suggestedValue.Length - oldValue.Length);
                }
                else
                {
                    // Neither end matches, so everything before the first character that differs
                    // from the old value is dropped, and the end may then be trimmed by comparing
                    // tails. With old "3" and text "47", the difference is at 0, so "47" remains
                    // and the last step keeps "7".
                    int index1 = -1;
                    int len = System.Math.Min(suggestedValue.Length, oldValue.Length);
                    for (int ii = 0; ii < len; ++ii)
                    {
                        if (suggestedValue[ii] != oldValue[ii])
                        {
                            index1 = ii;
                            break;
                        }
                    }
                    if (index1 > -1)
                    {
                        newValue = suggestedValue.Substring(index1);
                    }
                    index1 = -1;
                    len = System.Math.Min(newValue.Length, oldValue.Length);
                    if (newValue.Length > 0)
                    {
                        for (int ii = 1; ii < len; ++ii)
                        {
                            if (newValue[newValue.Length - ii] != oldValue[oldValue.Length - ii])
                            {
                                index1 = ii;
                                break;
                            }
                        }
                    }
                    if (index1 > 0)
                    {
                        newValue = newValue.Substring(0, newValue.Length - index1);
                    }
                }
                // A single-digit slot keeps only the last remaining character.
                if (newValue.Length > 1)
                {
                    newValue = newValue.Substring(newValue.Length - 1);
                }
                return newValue;
            }

            public override void ProcessNewValue(string newValue, List<string> value, List<ParameterValue_Child> children)
            {
                // Snapshot taken before the slots are zeroed, so the changed slots can be found
                // afterwards.
                var oldValue = value.ToList();
                for (int ii = 0; ii < value.Count; ++ii)
                {
                    value[ii] = "0";
                }

                if (!string.IsNullOrWhiteSpace(newValue))
                {
                    // "42" with 3 slots gives ["2","4","0"]. Blank text leaves every slot "0" and
                    // marks no child.
                    int lastPosition = System.Math.Min(newValue.Length, value.Count) - 1;
                    for (int ii = lastPosition; ii >= 0; --ii)
                    {
                        var newVal = newValue[ii].ToString();
                        if (newVal != value[lastPosition - ii])
                        {
                            value[lastPosition - ii] = newVal;
                        }
                    }
                    // Only slots that received a character are compared. A child is marked
                    // Modified only if its slot differs from the snapshot.
                    for (int ii = 0; ii <= lastPosition; ++ii)
                    {
                        if (value[ii] != oldValue[ii])
                        {
                            children[ii].State = ValueState.Modified;
                        }
                    }
                }
            }

            public override string ConstructCacheValue(List<string> value, List<ParameterValue_Child> children)
            {
                var newValueSb = new System.Text.StringBuilder(children.Count);
                // Joins the slots from highest to lowest, so ["2","4","0"] becomes "042". A null
                // slot adds nothing.
                for (int ii = value.Count - 1; ii >= 0; --ii)
                {
                    var val = value[ii];
                    newValueSb.Append(val);
                }
                return newValueSb.ToString();
            }

            public override bool IsCachedValueValid(string value, int childrenCount)
            {
                // One character per child at most.
                return value.Length <= childrenCount;
            }

            public override string FormatDisplayValueRange(valueInfo_i valueInfo, IParameterValueFormatter formatter, int valueCount)
            {
                var minValue = formatter.FormatValue(valueInfo.minAsString);
                var maxValue = formatter.FormatValue(valueInfo.maxAsString);
                // PadLeft only lengthens. With 3 slots, min "5" and max "77" give "005 ~ 077", and
                // a longer string is left as it is.
                var minString = minValue.Length == valueCount ? minValue : minValue.PadLeft(valueCount, '0');
                var maxString = maxValue.Length == valueCount ? maxValue : maxValue.PadLeft(valueCount, '0');
                return string.Format("{0} ~ {1}", minString, maxString);
            }
        }

        private class Child2DigitsHandler : ChildDigitsHandler
        {
            public override void ProcessDefaultValue(string defVal, List<ParameterValue_Child> children)
            {
                if (string.IsNullOrEmpty(defVal))
                {
                    return;
                }

                List<string> value = new List<string>();
                for (int ii = 0; ii < children.Count; ++ii)
                {
                    value.Add("0");
                }
                // Pairs are taken from the right. "1234" with 2 children gives ["34","12"], and
                // the odd-length "123" gives ["23","1"], because the last piece is clamped to
                // start at 0.
                int lastPosition = System.Math.Min((defVal.Length + 1) / 2, children.Count);
                for (int ii = 0, index = defVal.Length - 2; ii < lastPosition; ++ii, index -= 2)
                {
                    string v = defVal.Substring(System.Math.Max(index, 0), System.Math.Min(2, index + 2));
                    // A leading zero is dropped from a pair, so "0502" gives ["2","5"].
                    if (v.Length == 2 && v[0] == '0')
                    {
                        v = v.Substring(1);
                    }
                    value[ii] = v;
                }
                for (int ii = 0; ii < System.Math.Min(children.Count, value.Count); ++ii)
                {
                    children[ii].DisplayDefaultValue = value[ii];
                }
            }

            public override string GenerateNewChildValue(string oldValue, string suggestedValue)
            {
                // Text of two characters or less is stored as it is. The rest works as in the
                // one-digit handler, but keeps up to two characters.
                if (string.IsNullOrWhiteSpace(suggestedValue) || suggestedValue.Length <= 2)
                {
                    return suggestedValue;
                }

                string newValue = string.Empty;
                if (string.IsNullOrWhiteSpace(oldValue))
                {
                    newValue = suggestedValue;
                }
                else if (suggestedValue.StartsWith(oldValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    newValue = suggestedValue.Substring(oldValue.Length);
                }
                else if (suggestedValue.EndsWith(oldValue, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    newValue = suggestedValue.Substring(0, suggestedValue.Length - oldValue.Length);
                }
                else
                {
                    int index1 = -1;
                    int len = System.Math.Min(suggestedValue.Length, oldValue.Length);
                    for (int ii = 0; ii < len; ++ii)
                    {
                        if (suggestedValue[ii] != oldValue[ii])
                        {
                            index1 = ii;
                            break;
                        }
                    }
                    if (index1 > -1)
                    {
                        newValue = suggestedValue.Substring(index1);
                    }
                    index1 = -1;
                    len = System.Math.Min(newValue.Length, oldValue.Length);
                    if (newValue.Length > 0)
                    {
                        for (int ii = 1; ii < len; ++ii)
                        {
                            if (newValue[newValue.Length - ii] != oldValue[oldValue.Length - ii])
                            {
                                index1 = ii;
                                break;
                            }
                        }
                    }
                    if (index1 > 0)
                    {
                        newValue = newValue.Substring(0, newValue.Length - index1);
                    }
                }
                // A two-digit slot keeps the last two remaining characters.
                if (newValue.Length > 2)
                {
                    newValue = newValue.Substring(newValue.Length - 2);
                }
                return newValue;
            }

            public override void ProcessNewValue(string newValue, List<string> value, List<ParameterValue_Child> children)
            {
                var oldValue = value.ToList();
                for (int ii = 0; ii < value.Count; ++ii)
                {
                    value[ii] = "0";
                }

                if (!string.IsNullOrWhiteSpace(newValue))
                {
                    // Same pairing from the right as the default split, capped at the slot count.
                    // Only slots reached here are compared with the snapshot.
                    int lastPosition = System.Math.Min((newValue.Length + 1) / 2, value.Count);
                    for (int ii = 0, index = newValue.Length - 2; ii < lastPosition; ++ii, index -= 2)
                    {
                        string v = newValue.Substring(System.Math.Max(index, 0), System.Math.Min(2, index + 2));
                        if (v.Length == 2 && v[0] == '0')
                        {
                            v = v.Substring(1);
                        }
                        if (v != value[ii])
                        {
                            value[ii] = v;
                        }
                    }
                    for (int ii = 0; ii < lastPosition; ++ii)
                    {
                        if (value[ii] != oldValue[ii])
                        {
                            children[ii].State = ValueState.Modified;
                        }
                    }
                }
            }

            public override string ConstructCacheValue(List<string> value, List<ParameterValue_Child> children)
            {
                var newValueSb = new System.Text.StringBuilder(children.Count);
                for (int ii = value.Count - 1; ii >= 0; --ii)
                {
                    var val = value[ii];
                    // Every slot is padded to two characters and a null slot becomes "00", so
                    // ["2","5"] becomes "0502".
                    newValueSb.Append(val?.PadLeft(2, '0') ?? "00");
                }
                return newValueSb.ToString();
            }

            public override bool IsCachedValueValid(string value, int childrenCount)
            {
                // Two characters per child at most.
                return value.Length <= childrenCount * 2;
            }

            public override string FormatDisplayValueRange(valueInfo_i valueInfo, IParameterValueFormatter formatter, int valueCount)
            {
                var minValue = formatter.FormatValue(valueInfo.minAsString);
                var maxValue = formatter.FormatValue(valueInfo.maxAsString);
                // With 2 slots, a min of "5" is shown as "0005".
                int targetLen = valueCount * 2;
                var minString = minValue.Length == targetLen ? minValue : minValue.PadLeft(targetLen, '0');
                var maxString = maxValue.Length == targetLen ? maxValue : maxValue.PadLeft(targetLen, '0');
                return string.Format("{0} ~ {1}", minString, maxString);
            }
        }

        #endregion
    }
}
