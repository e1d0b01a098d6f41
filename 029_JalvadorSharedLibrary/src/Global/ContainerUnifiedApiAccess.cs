/*
 * Five access levels with no explicit values, so read_write_all is zero and is therefore the
 * default.
 */
namespace Jalvador.SharedLibrary.Global
{
	public enum ContainerUnifiedApiAccess
	{
		read_write_all,
		read_all,
		write_all,
		custom,
		none
	}
}
