/*
 * Defines an enumeration type whose values are its members. To parse an expression, it takes the
 * type currently registered in SystemDataTypes under the enumeration's keyword and looks the
 * expression up as a member name there. When no description is given, one is built from the
 * keyword and the member names.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Jalvador.SharedLibrary.Global
{
    [DebuggerDisplay("Enum: {Name}")]
    public class SystemDataTypeEnum : SystemDataType<ISystemDataTypeMember>
    {
        /// <summary>
        /// Values of the enumeration are parsed by member name, through the type registered
        /// under the enumeration's name.
        /// </summary>
        public SystemDataTypeEnum(string keyword, IDictionary<string, Tuple<ISystemDataType, int, string>> members, string description)
            : base(keyword, (string expression, out ISystemDataTypeMember value) => TryParseInternal(keyword, expression, out value), members, GetDescription(description, keyword, members))
        {
        }

        /// <summary>
        /// For keyword COLOR with members RED and GREEN this yields COLOR, an opening brace, RED
        /// and GREEN, each on its own line, then a closing brace.
        /// </summary>
        private static string GetDescription(string description, string name, IDictionary<string, Tuple<ISystemDataType, int, string>> members)
        {
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            var typeDescription = new StringBuilder();
            typeDescription.AppendLine(name);

            typeDescription.AppendLine("{");
            foreach (var member in members)
            {
                typeDescription.AppendLine(member.Key);
            }
            typeDescription.Append("}");

            return typeDescription.ToString();
        }

        /// <summary>
        /// No constructor here assigns MinValue or MaxValue, so both read null.
        /// </summary>
        public override ISystemDataTypeMember MinValue { get; }

        public override ISystemDataTypeMember MaxValue { get; }

        /// <summary>
        /// Any member type name resolves to this enumeration itself.
        /// </summary>
        protected override ISystemDataType GetMemberTypeByTypeName(string name)
        {
            return this;
        }

        #region Private Method

        private static bool TryParseInternal(string enumName, string expression, out ISystemDataTypeMember value)
        {
            value = SystemDataTypes.GetTypeByName(enumName)?.FindMemberByName(expression);
            return value != null;
        }
        #endregion Private Method
    }
}
