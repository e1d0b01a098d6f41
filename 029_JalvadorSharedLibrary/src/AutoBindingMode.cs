/*
 * Binding modes; AutoOff and DISABLED are aliases for None, value 0.
 */
namespace Jalvador.SharedLibrary
{
    public enum AutoBindingMode
    {
        None,
        AutoOn,
        All,
        AutoOff = None,
        DISABLED = None
    }
}
