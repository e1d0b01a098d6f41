/*
 * Represents a type known only by its name. It matches that name ignoring case and reports 8 bits,
 * no members, an empty description and a null SystemType. Every value check answers false, and
 * every text conversion returns an empty string.
 */
using Jalvador.SharedLibrary.Global;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary.Global
{
    public class UnknowType : ISystemDataType
    {
        public string Description { get; } = string.Empty;

        public string Name { get; }

        public ushort SizeInBits { get; } = 8;

        public IEnumerable<ISystemDataTypeMember> Members { get; } = Enumerable.Empty<ISystemDataTypeMember>();

        public UnknowType(string name)
        {
            Name = name;
        }

        public Type SystemType => null;

        public bool AreConstantExpressionsEqual(string exp1, string exp2)
        {
            return false;
        }

        /// <summary>
        /// Returns false even for identical strings, so no value of this type equals another value
        /// or itself.
        /// </summary>
        public bool AreEqual(string value1, string value2)
        {
            return false;
        }

        public ISystemDataTypeMember FindMemberByName(string name)
        {
            return null;
        }

        public string GetValueFromConstantExpression(string value)
        {
            return string.Empty;
        }

        public bool IsExpressionValid(string value)
        {
            return false;
        }

        /// <summary>
        /// The only check here that can return true; it compares names ordinally, ignoring case.
        /// </summary>
        public bool IsMatchType(string typeName)
        {
            return string.Equals(Name, typeName, StringComparison.OrdinalIgnoreCase);
        }

        public bool IsMax(string value)
        {
            return false;
        }

        public bool IsMin(string value)
        {
            return false;
        }

        public bool IsValueValid(string value)
        {
            return false;
        }

        public string SizeFromTypeExpression(string expressoin, bool defaultValue = true)
        {
            return string.Empty;
        }
    }
}
