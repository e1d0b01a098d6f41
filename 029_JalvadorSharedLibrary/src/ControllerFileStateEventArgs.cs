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
            Delete
        }

        public ControllerFileStateEventArgs(string fileName, State fileState)
        {
            FileName = fileName;
            FileState = fileState;
        }

        public string FileName { get; private set; }
        public State FileState { get; private set; }
    }
}
