/*
 * Two monitor values derived from other values. MonitorValue_Compound joins its children's numbers
 * into one value, shifting each child left by ShiftStep bits per position in dictionary
 * enumeration order. It caches the result until a child raises a DisplayValue change.
 * MonitorValue_Simple exposes one bit of its parent's value, chosen by info.index, and recomputes
 * it whenever the parent's DisplayValue changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.DrivesLib.Models
{
    /// <summary>
    /// This class represents a monitor value which is formed by several compound monitors.
    /// </summary>
    public class MonitorValue_Compound : DriveValue_Base
    {
        /// <summary>
        /// Maps each child to its last parsed value; adding the same child twice throws.
        /// </summary>
        private Dictionary<IValue, UInt64> _children = new Dictionary<IValue, ulong>();

        private readonly byte ShiftStep;

        private Int64? _cachedValue = null;

        private UInt64? _cachedValueU = null;

        /// <summary>
        /// The value is unsigned for enum_32bit, uint32_t and unit16_t; every other type uses the
        /// signed Int64 sum.
        /// </summary>
        private Boolean _isUnsignedValue = true;

        public MonitorValue_Compound(deviceParameter_t info, IParameterValueFormatter formatter, byte shiftStep, IEnumerable<ResourceManager> resourceManagers) : base(info, resourceManagers)
        {
            this.ShiftStep = shiftStep;
            Formatter = formatter;
            _isUnsignedValue = info.dataType == paramDataType_t.enum_32bit
                || info.dataType == paramDataType_t.uint32_t
                || info.dataType == paramDataType_t.unit16_t;
        }

        public void AddChild(IValue child)
        {
            _children.Add(child, GetValue(child));
            child.PropertyChanged += Child_PropertyChanged;
        }

        private void Child_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                IValue child = sender as IValue;
                if (child != null)
                {
                    _children[child] = GetValue(child);
                    _cachedValue = null;
                    _cachedValueU = null;
                    NotifyPropertyChanged("DisplayValue");
                }
            }
        }

        private ulong GetValue(IValue value)
        {
            UInt64 unsignedValue = 0;
            // TryParse leaves 0 on failure, so non-numeric or negative text counts as 0.
            UInt64.TryParse(value.DisplayValue, out unsignedValue);
            return unsignedValue;
        }

        public override string DisplayValue
        {
            get
            {
                if (_isUnsignedValue)
                {
                    if (_cachedValueU == null)
                    {
                        _cachedValueU = 0;
                        int shift = 0;
                        foreach (var cv in _children)
                        {
                            // For example, with ShiftStep 16 and children 0x1234 and 0x5678, the
                            // result is 0x1234 + (0x5678 << 16) = 0x56781234.
                            _cachedValueU += cv.Value << (shift * ShiftStep);
                            shift++;
                        }
                    }
                    return Formatter.FormatValue(_cachedValueU.ToString());
                }

                if (_cachedValue == null)
                {
                    _cachedValue = 0;
                    int shift = 0;
                    foreach (var cv in _children)
                    {
                        // Each child is cast to Int64 before shifting and kept in a cache separate
                        // from the unsigned one.
                        _cachedValue += ((Int64)cv.Value << (shift * ShiftStep));
                        shift++;
                    }
                }

                return Formatter.FormatValue(_cachedValue.ToString());
            }
        }


    }

    /// <summary>
    /// This class represents a simple monitor with a single bit value.
    /// </summary>
    public class MonitorValue_Simple : DriveValue_Base
    {
        private IValue _parent;
        private readonly UInt16 _mask;

        public MonitorValue_Simple(deviceParameter_t info, IValue parent, IParameterValueFormatter formatter = null, IEnumerable<ResourceManager> resourceManagers = null) : base(info, resourceManagers)
        {
            _parent = parent;
            if (formatter != null)
            {
                Formatter = formatter;
            }
            _parent.PropertyChanged += Parent_Value_PropertyChanged;

            UInt16 index = (UInt16)info.index;
            _mask = (UInt16)(1 << index);
        }

        private void Parent_Value_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "DisplayValue")
            {
                // The parent's display text is turned back into raw decimal before the bit is
                // masked out.
                SetValue(_parent.Formatter.ParseValue(_parent.DisplayValue));
            }
        }

        private void SetValue(string value)
        {
            UInt16 v = 0;
            // Text that does not parse as UInt16 (negative, or above 65535) leaves DisplayValue
            // unchanged.
            if (UInt16.TryParse(value, out v))
            {
                // For example, parent 10 (0b1010) with index 1 has mask 0b10, which gives 1.
                var b = ((v & _mask) > 0) ? 1 : 0;
                DisplayValue = Formatter.FormatValue(b.ToString());
                // The notification is raised on every successful parse, whether or not the bit
                // changed.
                NotifyPropertyChanged("DisplayValue");
            }
        }
    }
}
