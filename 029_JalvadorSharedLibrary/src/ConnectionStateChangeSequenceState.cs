/*
 * Phases of a connection state change sequence: Enter, Middle, Exit, numbered 0 to 2.
 */
namespace Jalvador.SharedLibrary
{
    public enum ConnectionStateChangeSequenceState
    {
        Enter,
        Middle,
        Exit,
    }
}
