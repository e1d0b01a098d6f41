/*
 * Handler that receives the program event arguments for a breakpoint.
 */
namespace Jalvador.SharedLibrary
{
	public delegate void ProgramBreakpointHandler(ProgramEventArgs e);
}
