using System;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Tells that a file on the controller changed state.
    /// </summary>
    public class ControllerFileStateEventArgs : EventArgs
    {
        public enum State
        {
            Change,
            Changed,
            Download,
            Run,
            Delete,
            Unknown,
            Opened,
            Closed
        }

        public ControllerFileStateEventArgs(string fileName, State fileState)
        {
            FileName = fileName;
            FileState = fileState;
        }

        /// <summary>
        /// A state the controller reports on channel 9 for a file in one of its storages.
        /// </summary>
        public ControllerFileStateEventArgs(string fileName, Jalvador.CommunicationsLibrary.ProgramStorage_t storage, State fileState)
            : this(fileName, fileState)
        {
            Storage = storage;
        }

        public Jalvador.CommunicationsLibrary.ProgramStorage_t Storage { get; private set; }
        public string FileName { get; private set; }
        public State FileState { get; private set; }
    }
}
