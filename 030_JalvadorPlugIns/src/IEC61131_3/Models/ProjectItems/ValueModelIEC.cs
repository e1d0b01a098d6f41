/*
 * Wraps a value model so that values typed by an IEC system data type are converted and validated
 * as IEC constant expressions. The constructor converts the incoming raw value out of expression
 * form and the Value getter formats it back. ValidateValue checks the raw text against the data
 * type's expression rule instead of using the base validation. Without a system data type, all
 * three defer to the base model.
 */
using System;
using Jalvador.CustomControlsLib.ViewModels;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Interfaces;
using IECConstantExpressionsDataFormatter = Jalvador.PlugIns.IEC61131_3.Services.IECDataFormatter;

namespace Jalvador.PlugIns.IEC61131_3.Models.ProjectItems
{
    public class ValueModelIEC : ValueModel
    {
        private ISystemDataType _valueSystemDataType;
        private readonly string _path;

        public override object Value
        {
            get
            {
                // Formats the stored RawValue on every read, so RawValue stays in converted form
                // and only the exposed Value is an expression.
                if (ValueSystemDataType != null)
                {
                    IECConstantExpressionsDataFormatter formatter = ServiceManager.GetService<IECConstantExpressionsDataFormatter>();
                    return formatter.ToIECConstantExpresions(ValueSystemDataType.Name, RawValue);
                }
                return base.Value;
            }
        }

        /// <summary>
        /// IEC value system data type
        /// </summary>
        public ISystemDataType ValueSystemDataType
        {
            get { return _valueSystemDataType; }
            set
            {
                // Only a different instance triggers revalidation; assigning the same reference
                // does nothing.
                if (!ReferenceEquals(_valueSystemDataType, value))
                {
                    _valueSystemDataType = value;
                    ValidateValue(this);
                }
            }
        }
        /// <summary>
        /// A path to the value within the terminal instance tree. E.g: axis.cyclicSetPoint.value.
        /// </summary>
        public string Path
        {
            get { return _path; }
        }
        /// <summary>
        /// Contains a reference to parameter with type definition. Can be null.
        /// </summary>
        public IHasTypeDefinition Parameter { get; private set; }

        public ValueModelIEC(object value, Type valueType, ISystemDataType valueSystemDataType,
                             string path, IHasTypeDefinition parameter, bool allowEmptyValue = false)
            : base(value, valueType, allowEmptyValue)
        {
            // This is assigned before the raw value is converted below, so the setter's validation
            // sees the value as it was passed to the base constructor.
            ValueSystemDataType = valueSystemDataType;
            _path = path;

            if (ValueSystemDataType != null)
            {
                var formatter = ServiceManager.GetService<IECConstantExpressionsDataFormatter>();
                RawValue = formatter.GetValueFromConstantExpressions(valueSystemDataType.Name, RawValue);
            }

            Parameter = parameter;
        }

        public override void ValidateValue(IRawValueModel value)
        {
            if (ValueSystemDataType != null)
            {
                // Uses this model's data type but checks the argument's raw text and sets the
                // error on the argument. Empty text falls to the base empty-value rule.
                if (string.IsNullOrEmpty(value.RawValue))
                {
                    ValidateNullOrEmptyValue(value);
                }
                else
                {
                    if (!ValueSystemDataType.IsExpressionValid(value.RawValue))
                        value.SetValueError(Jalvador.SharedLibrary.Properties.Localizable.MsgInvalidValue, 0);
                    else
                        value.SetValueError(null, 0);
                }
                // Returning here stops the base validation from replacing the IEC result.
                return;
            }

            base.ValidateValue(value);
        }
    }
}
