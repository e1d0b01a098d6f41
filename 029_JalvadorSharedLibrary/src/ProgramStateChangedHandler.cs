/*
 * Handler that receives a program state event.
 */
namespace Jalvador.SharedLibrary
{
	public delegate void ProgramStateChangedHandler(ProgramStateEvent e);
}
