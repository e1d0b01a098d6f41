/*
 * A named member of a system data type, with its own type, string length and dimensions.
 */
namespace Jalvador.SharedLibrary.Global
{
	public interface ISystemDataTypeMember
	{
		string Name { get; }
		ISystemDataType MemberType { get; }
		int StringLength { get; }
		string Dimensions { get; }
	}
}
