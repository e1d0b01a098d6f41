/*
 * Extends ValueModel for the global table editor. When a system data type is supplied, the value
 * stays as raw text and is validated as an expression by that type rather than by the base type
 * conversion. Without a system data type, Value and ValidateValue defer to the base class.
 */
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.SharedLibrary.Global;
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Tools.GlobalData
{
    /// <summary>
    /// Value model for Global Table editor
    /// </summary>
    public class ValueModelGlobal : ValueModel
    {
        private ISystemDataType _valueSystemDataType;

        /// <summary>
        /// With a system data type, the raw text itself is the value, so expressions are never
        /// converted to valueType here.
        /// </summary>
        public override object Value
        {
            get
            {
                return ValueSystemDataType == null ? base.Value : RawValue;
            }
        }

        public ISystemDataType ValueSystemDataType
        {
            get
            {
                return _valueSystemDataType;
            }
            set
            {
                if (_valueSystemDataType != value)
                {
                    _valueSystemDataType = value;
                    // Changing the type revalidates the current text immediately, so the error
                    // state matches the new type.
                    ValidateValue(this);
                }
            }
        }

        public IHasTypeDefinition Parameter { get; private set; }

        public ValueModelGlobal(string value, Type valueType, ISystemDataType valueSystemDataType, IHasTypeDefinition parameter, bool allowEmptyValue = false)
            : base(value, valueType, allowEmptyValue)
        {
            // The type is assigned first so the system-type path is active. RawValue is then set
            // to the original text only in that case.
            ValueSystemDataType = valueSystemDataType;
            if (ValueSystemDataType != null)
            {
                RawValue = value;
            }
            Parameter = parameter;
        }

        public override void ValidateValue(IRawValueModel value)
        {
            if (ValueSystemDataType != null)
            {
                // Empty text goes to the empty-value rule. Non-empty text is valid exactly when
                // the type accepts it as an expression, and passing a null message clears any
                // previous error.
                if (string.IsNullOrEmpty(value.RawValue))
                {
                    ValidateNullOrEmptyValue(value);
                }
                else
                {
                    if (!ValueSystemDataType.IsExpressionValid(value.RawValue))
                    {
                        value.SetValueError(SharedLibrary.Properties.Localizable.MsgInvalidValue, 0);
                    }
                    else
                    {
                        value.SetValueError(null, 0);
                    }
                }
            }
            else
            {
                base.ValidateValue(value);
            }
        }
    }
}
