/*
 * A system data type that validates, compares and sizes values and expressions given as text, maps
 * itself to a .NET type, and lists its named members.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// System data type - could be a primitive, STRING, or REAL
	/// </summary>
	public interface ISystemDataType
	{
		string Name { get; }
		string Description { get; }
		/// <summary>
		/// Because SizeInBits is a ushort, one type's size cannot exceed 65535 bits.
		/// </summary>
		ushort SizeInBits { get; }
		bool IsValueValid(string value);
		bool IsMatchType(string typeName);
		string SizeFromTypeExpression(string expressoin, bool defaultValue = true);
		bool IsExpressionValid(string value);
		bool AreEqual(string value1, string value2);
		string GetValueFromConstantExpression(string value);
		bool AreConstantExpressionsEqual(string exp1, string exp2);
		bool IsMax(string value);
		bool IsMin(string value);
		System.Type SystemType { get; }
		IEnumerable<ISystemDataTypeMember> Members { get; }
		/// <summary>
		/// Looks up a member by name among Members.
		/// </summary>
		ISystemDataTypeMember FindMemberByName(string name);
	}
}
