namespace Jalvador.SharedLibrary
{
    public class ProgramEventArgs
    {
        public readonly int _processID;
        public readonly string _programName;
        public readonly int _programLine;
        public readonly int _programError;
        public readonly string _programErrorMsg;
        public readonly string _originalMessage;

        public ProgramEventArgs(int processID, string name, int line, int error, string errorMsg, string originalMessage)
        {
            _processID = processID;
            _programName = name;
            _programLine = line;
            _programError = error;
            _programErrorMsg = errorMsg;
            _originalMessage = originalMessage.Trim(new char[] { ' ', '\t', '\r', '\n', '\u0014' });
        }
    }
    public class ProgramStateEvent : ProgramEventArgs
    {
        /// <summary>
        /// Each value is set explicitly, so reordering the members leaves their numbers unchanged.
        /// </summary>
        public enum State
        {
            Running = 0,
            Paused = 1,
            Released = 2,
            Include = 3,
            Error = 4,
            // the controller's process handler names the states by what it does with them: Start
            // puts the process into step mode at the event's line (a program Paused there), Update
            // adds a process that started (Running), Stop takes it out of step mode (Released) and
            // End handles its error (Error)
            Start = Paused,
            Update = Running,
            Stop = Released,
            End = Error,
        };

        public readonly State _programState;

        public ProgramStateEvent(int processID, string name, int line, int error, string errorMsg, State state, string originalMessage)
              : base(processID, name, line, error, errorMsg, originalMessage)
        {
            _programState = state;
        }
    }
}
