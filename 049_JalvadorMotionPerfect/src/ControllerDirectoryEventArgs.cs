using System;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Event data describing a change of a file in the controller directory.
    /// </summary>
    public class ControllerDirectoryEventArgs : EventArgs
    {
        /// <summary>
        /// Unknown covers a change that is neither a creation nor a deletion.
        /// </summary>
        public enum State
        {
            Create,
            Delete,
            Unknown
        }

        /// <summary>
        /// The values are fixed at construction; the setters are private.
        /// </summary>
        public ControllerDirectoryEventArgs(string name, ProgramStorage_t storage, State state)
        {
            FileName = name;
            FileStorage = storage;
            FileState = state;
        }

        public State FileState { get; private set; }

        public string FileName { get; private set; }

        public ProgramStorage_t FileStorage { get; private set; }
    }
}
