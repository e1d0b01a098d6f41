/*
 * Handler signature that receives only BreakpointEventArgs and no sender argument.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void BreakpointEventDelegate(BreakpointEventArgs e);
}
