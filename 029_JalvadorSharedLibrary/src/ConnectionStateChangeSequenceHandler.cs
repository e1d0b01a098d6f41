/*
 * Handler signature for each step of a connection state change sequence.
 */
namespace Jalvador.SharedLibrary
{
    public delegate void ConnectionStateChangeSequenceHandler(object sender, ConnectionStateChangeSequenceArgs e);
}
