/*
 * Builds tools whose names carry a parameter value, so one factory can create many tools of the
 * same control type. CreateRefName turns a value into a name by appending an XML-name-encoded
 * suffix to a prefixed base, and ParseToolName reverses that. CheckToolName, IsSupported and
 * CreateInstance all rest on ParseToolName, and CreateInstance passes the recovered value to the
 * supplied creator delegate. The factory's own name is the one built from the type's default
 * value.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Xml;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.Functionalities;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Factory class that creates a tool of a certain control type depending on the some parameter.
    /// </summary>
    public class ToolFactoryWithParam<TControl, TParam> : ToolFactoryBase where TControl : IToolControl
    {
        protected readonly string _toolNameBase;
        private Func<TParam, TControl> _creator;
        /// <summary>
        /// Static, so every factory with the same generic arguments shares one converter; it turns
        /// values to and from invariant-culture strings.
        /// </summary>
        private static readonly TypeConverter _converterParam = TypeDescriptor.GetConverter(typeof(TParam));

        public ToolFactoryWithParam(ToolPositionSettings defaultPosition, Func<TParam, TControl> creator, KnownFunctionalities supportedFunctionalities = KnownFunctionalities.None)
            : this(defaultPosition, ConnectionState.ConnTool, creator, supportedFunctionalities)
        {
        }

        public ToolFactoryWithParam(ToolPositionSettings defaultPosition, ConnectionState requiredState, Func<TParam, TControl> creator, KnownFunctionalities supportedFunctionalities = KnownFunctionalities.None)
            : this(typeof(TControl).Name, defaultPosition, requiredState, creator, supportedFunctionalities)
        {
        }

        public ToolFactoryWithParam(string toolName, ToolPositionSettings defaultPosition, ConnectionState requiredState, Func<TParam, TControl> creator, KnownFunctionalities supportedFunctionalities = KnownFunctionalities.None)
            : base(defaultPosition, requiredState, supportedFunctionalities)
        {
            // All constructors chain here, so every factory holds a creator delegate.
            if (creator == null) throw new ArgumentNullException("creator");
            
            _toolNameBase = MakeToolControlName(toolName);
            _creator = creator;
        }

        public virtual string CreateRefName(TParam param)
        {
            string valueStr = _converterParam.ConvertToString(null, CultureInfo.InvariantCulture, param);
            // The leading underscore keeps the value out of the first position, where
            // EncodeLocalName would escape a character such as a digit that cannot start a name.
            // With int and base "tool_Chart", 3 gives "3", then "_3", then "tool_Chart_3"; the
            // string "a b" gives "_a_x0020_b".
            string encodedValueStr = XmlConvert.EncodeLocalName("_" + valueStr);

            return _toolNameBase + encodedValueStr;
        }

        /// <summary>
        /// Generates tool name. Each call must return the same name.
        /// </summary>
        public override string CreateToolName()
        {
            // For int this is the name for 0, e.g. "tool_Chart_0".
            return CreateRefName(default(TParam));
        }

        /// <summary>
        /// Returns null on success, with the value in param, or a message naming the prefix or the
        /// suffix as wrong; a null or empty name throws instead.
        /// </summary>
        protected virtual string ParseToolName(string toolName, out TParam param)
        {
            if (string.IsNullOrEmpty(toolName))
                throw new ArgumentException(Localizable.StrNullOrEmptyToolName, "toolName");

            if (!toolName.StartsWith(_toolNameBase))
            {
                param = default(TParam);
                return Localizable.StrIncorrectToolNamePrefix;
            }

            // Drops the base and then the underscore added by CreateRefName before decoding:
            // "tool_Chart_3" leaves "3", and "tool_Chart_a_x0020_b" decodes to "a b".
            string encodedValueStr = toolName.Substring(_toolNameBase.Length).Substring(1);
            string valueStr = XmlConvert.DecodeName(encodedValueStr);

            // A value that cannot be converted reaches the suffix error branch.
            object value;
            try
            {
                value = _converterParam.ConvertFromString(null, CultureInfo.InvariantCulture, valueStr);
            }
            catch (Exception)
            {
                value = null;
            }
            // A conversion that throws or gives null lands in the suffix branch, since null is not
            // a TParam.
            if (value is TParam)
            {
                param = (TParam)value;

                return null;
            }
            else
            {
                param = default(TParam);

                return Localizable.StrIncorrectToolNameSuffix;
            }
        }

        protected override void CheckToolName(string toolName)
        {
            TParam param;
            string error = ParseToolName(toolName, out param);
            // Any message from the parse becomes an exception here, so a name that IsSupported
            // rejects also fails every call that checks its name.
            if (error != null)
                throw new ApplicationException(string.Format(Localizable.StrInvalidToolName_0_InContextOf_1_, toolName, GetType().Name));
        }

        /// <summary>
        /// Creates instance of the tool content control.
        /// </summary>
        public override IToolControl CreateInstance(string toolName)
        {
            CheckToolName(toolName);
            TParam param;
            string error = ParseToolName(toolName, out param);
            if (error != null)
                return null;
            if (_creator != null)
            {
                return _creator(param);
            }
            return null;
        }

        public override bool IsSupported(string toolName)
        {
            TParam param;
            return ParseToolName(toolName, out param) == null;
        }
    }
}
