/*
 * A single check for whether something is supported by a named profile.
 */
namespace Jalvador.SharedLibrary.Global
{
	public interface ISupportedBy
	{
		bool IsSupportedBy(string profileName);
	}
}
