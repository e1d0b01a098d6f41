using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Tells which step of a connection state change sequence has been reached.
    /// </summary>
    public class ConnectionStateChangeSequenceArgs : EventArgs
    {
        public ConnectionStateChangeSequenceArgs(ConnectionStateChangeSequenceState sequenceState)
        {
            SequenceState = sequenceState;
        }

        public ConnectionStateChangeSequenceState SequenceState { get; private set; }
    }
}
