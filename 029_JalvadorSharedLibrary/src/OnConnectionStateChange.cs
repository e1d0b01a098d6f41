/*
 * Event arguments carrying a connection's new state and, when known, its old one, together with
 * the matching handler signature.
 */
using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
  public class ConnectionStateChangeArgs : EventArgs
  {
    /// <summary>
    /// OldState is left at default(ConnectionState) here, so it holds no real prior state.
    /// </summary>
    public ConnectionStateChangeArgs(ConnectionState state)
    {
      NewState = state;
    }

    public ConnectionStateChangeArgs(ConnectionState oldState, ConnectionState newState)
    {
      OldState = oldState;
      NewState = newState;
    }

    /// <summary>
    /// The private setters mean both values are fixed once the constructor runs.
    /// </summary>
    public ConnectionState NewState { get; private set; }
    public ConnectionState OldState { get; private set; }
  }

  public delegate void OnConnectionStateChange(object sender, ConnectionStateChangeArgs e);
}
