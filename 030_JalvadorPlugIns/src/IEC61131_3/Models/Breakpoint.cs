using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
    /// <summary>
    /// A debugger breakpoint at a position of a program of an IEC project. The manager keeps the
    /// list and mirrors the enabled state into the running program; BkpID is the number the
    /// debugger reported when the breakpoint was hit, -1 otherwise.
    /// </summary>
    public class Breakpoint : CodeElement, IBreakpoint
    {
        private readonly BreakpointManager _manager;
        private bool _isEnabled;
        private int _bkpID = -1;

        public Breakpoint(BreakpointManager manager, IECContainer project, int codeLineBase)
            : base(project, codeLineBase)
        {
            _manager = manager;
            ElementTarget = Target.Program;
        }

        /// <summary>
        /// A breakpoint at the given location, in the location's line base.
        /// </summary>
        public Breakpoint(BreakpointManager manager, CodeElement location, IECContainer project)
            : this(manager, project, location.CodeLineBase)
        {
            CopyFrom(location);
            ElementTarget = Target.Program;
        }

        public bool IsBkpEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    NotifyPropertyChanged("IsBkpEnabled");
                }
            }
        }

        /// <summary>
        /// The program the breakpoint is in.
        /// </summary>
        public string BkpFile
        {
            get { return ProgramName; }
        }

        public int BkpLine
        {
            get { return GetLine(CodeLineBase); }
        }

        /// <summary>
        /// The breakpoint's line counted from the base given (0 for the editor's document lines,
        /// 1 for the line numbers shown).
        /// </summary>
        public int GetBkpLineAtBase(int lineBase)
        {
            return GetLine(lineBase);
        }

        /// <summary>
        /// The column of the breakpoint (0 for a whole line).
        /// </summary>
        public int BkpPos
        {
            get { return Col < 0 ? 0 : Col; }
        }

        public int BkpID
        {
            get { return _bkpID; }
            set
            {
                if (_bkpID != value)
                {
                    _bkpID = value;
                    NotifyPropertyChanged("BkpID");
                }
            }
        }

        public IBreakpointProvider BkpProvider
        {
            get { return _manager; }
        }

        public string DisplayLocation
        {
            get { return string.Format("{0}{1}", DocumentName, DocumentLocation); }
        }
    }
}
