/*
 * Parameter value whose storage lives in an external object reached by reflection, either through
 * a property or through a pair of reader and writer methods, rather than on the drive. ToTarget
 * pushes DisplayValue into that object and FromTarget pulls it back as text, and each marks the
 * value synchronized when it runs. With setToDefault, each constructor loads the descriptor's
 * default and pushes it at once, with no communications context.
 */
using System.Collections.Generic;
using System.CodeDom.Compiler;
using Jalvador.SharedLibrary.XSD;
using Jalvador.SharedLibrary;
using System.Reflection;
using Jalvador.CommunicationsLibrary;
using System.Resources;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Models
{
    public class ExternalParameterValue : ParameterValue_Base
    {
        #region Fields
        private object _instance;
        private PropertyInfo _propertyInfo;
        private MethodInfo _reader;
        private MethodInfo _writer;
        #endregion
        #region Constructor

        /// <summary>
        /// Reader/writer overload: the writer is invoked with (DisplayValue, context) and the
        /// reader with (context), so their signatures must accept those argument lists.
        /// </summary>
        public ExternalParameterValue(deviceParameter_t info, object instance, MethodInfo reader, MethodInfo writer, bool setToDefault = true,
            IEnumerable<ResourceManager> resourceManagers = null)
            : base(info, resourceManagers)
        {
            _instance = instance;
            _reader = reader;
            _writer = writer;
            if (setToDefault)
            {
                DisplayValue = base.DisplayDefaultValue;
                ToTarget(null);
                State = ValueState.Sync;
            }
        }

        /// <summary>
        /// Property overload: the property receives DisplayValue, a string, so it must accept a
        /// string.
        /// </summary>
        public ExternalParameterValue(deviceParameter_t info, object instance, PropertyInfo propertyInfo, 
            bool setToDefault = true,
            IEnumerable<ResourceManager> resourceManagers = null)
            : base(info, resourceManagers)
        {
            _instance = instance;
            _propertyInfo = propertyInfo;
            if (setToDefault)
            {
                DisplayValue = base.DisplayDefaultValue;
                ToTarget(null);
                State = ValueState.Sync;
            }
        }
        #endregion

        /// <summary>
        /// Does nothing when no target object is set. Otherwise the property is used when present,
        /// else the writer, and State becomes Sync only when one of them ran.
        /// </summary>
        public void ToTarget(ICommunicationsContext context)
        {
            if (_instance != null)
            {
                if (_propertyInfo != null)
                {
                    _propertyInfo.SetValue(_instance, DisplayValue);
                    State = ValueState.Sync;
                } 
                else if (_writer != null)
                {
                    _writer.Invoke(_instance, new object[] { DisplayValue, context });
                    State = ValueState.Sync;
                }
            }
        }

        public void FromTarget(ICommunicationsContext context)
        {
            if (_instance != null)
            {
                if (_propertyInfo != null)
                {
                    // A null result stays null rather than becoming empty.
                    this.DisplayValue = _propertyInfo.GetValue(_instance)?.ToString();
                    State = ValueState.Sync;
                }
                else if (_reader != null)
                {
                    this.DisplayValue = _reader.Invoke(_instance, new object[] { context })?.ToString();
                    State = ValueState.Sync;
                }
            }
        }
        #region Implementation of IParameterValueInfo

        /// <summary>
        /// Valid when the descriptor has no valueInfo_i or the value is null. Otherwise the text,
        /// parsed through the formatter when there is one, must pass the descriptor's value check.
        /// </summary>
        public override bool IsValid
        {
            get
            {
                var value = Info.Item as valueInfo_i;

                return value == null || (DisplayValue == null || value.IsValidValue(this.Formatter != null ? this.Formatter.ParseValue(DisplayValue) : DisplayValue));
            }
        }

        #endregion
    }
}
