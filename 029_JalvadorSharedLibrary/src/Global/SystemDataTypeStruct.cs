/*
 * Defines a structure type from a member map. The constructor hands the members to the base with a
 * null description, and the parser accepts every expression, producing an empty string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Jalvador.SharedLibrary.Global
{
    [DebuggerDisplay("Structure: {Name}")]
    public class SystemDataTypeStruct : SystemDataType<string>
    {
        public SystemDataTypeStruct(string keyword, IDictionary<string, Tuple<ISystemDataType, int, string>> members, string description) : base(keyword, TryParse, members, null)
        {
        }

        /// <summary>
        /// Formats the name, a blank line, then each member key written twice as a tab-indented
        /// key: key line inside braces; a non-blank description is returned as is.
        /// </summary>
        private static string GetDescription(string description, string name, IDictionary<string, string> members)
        {
            if (!string.IsNullOrWhiteSpace(description))
            {
                return description;
            }

            StringBuilder typeDescription = new StringBuilder();
            typeDescription.AppendLine(name).AppendLine();

            typeDescription.AppendLine("{");
            foreach (var member in members)
            {
                typeDescription.Append("\t").Append(member.Key).Append(": ").AppendLine(member.Key);
            }
            typeDescription.Append("}");

            return typeDescription.ToString();
        }

        private static bool TryParse(string expression, out string value)
        {
            value = string.Empty;
            return true;
        }
    }
}
