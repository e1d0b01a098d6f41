/*
 * Three access modes; ReadWrite is zero and is therefore the default.
 */
namespace Jalvador.SharedLibrary
{
	public enum ProgramSectionAccessMode
	{
		ReadWrite,
		Read,
		OpenCreate
	}
}
