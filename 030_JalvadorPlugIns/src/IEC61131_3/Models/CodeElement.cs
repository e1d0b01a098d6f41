namespace Jalvador.PlugIns.IEC61131_3.Models
{
    using System;
    using System.Linq;
    using System.Windows;
    using Jalvador.BaseLib;
    using Jalvador.PlugIns.IEC61131_3.Services;
    using Jalvador.SharedLibrary;
    using Jalvador.SharedLibrary.Interfaces;

    /// <summary>
    /// A position in program code (program, line, column, optional SFC child, ladder network or
    /// variable) of one IEC project. The line is kept independent of its base: SetLine takes a line
    /// counted from a base, GetLine gives it counted from any base, -1 when it is not set.
    /// CodeElementSerializer saves and loads it as XML.
    /// </summary>
    public class CodeElement : NotifyPropertyChangedBase, ILocationPresentation
    {
        /// <summary>
        /// What the element points at; a program in one language is Program with the language bit.
        /// </summary>
        [Flags]
        public enum Target
        {
            None = 0,
            Program = 0x1,
            Program_ST = Program | 0x2,
            Program_LD = Program | 0x4,
            Program_FBD = Program | 0x8,
            Program_FFLD = Program | 0x10,
            Program_SFC = Program | 0x20,
            Variable = 0x100,
            Type = 0x200,
            Task = 0x400,
            Bindings = 0x800,
            SpyList = 0x1000,
            Recipe = 0x2000,
            GlobalDefines = 0x4000,
            Define = 0x8000,
            Global = 0x10000,
        }

        /// <summary>
        /// The base of the line numbers of an element: a line of a program body counts from 0, a
        /// line of the project's compiler output from 1.
        /// </summary>
        public enum Level
        {
            Line = 0,
            Project = 1,
        }

        private IProject _container;
        private int _codeLineBase;
        private int _col = -1;
        private bool _isSFCChild;
        private int _line = -1;
        private string _programName = string.Empty;
        private string _projectName = string.Empty;
        private int _sfcChildID = -1;
        private IECObjectPOU_SFC.Level2Item _sfcChildType = IECObjectPOU_SFC.Level2Item.L2I_INVALID;
        private string _variableName = string.Empty;
        private int _networkId = -1;
        private bool _isInNetworkHeader;
        private Target _elementTarget = Target.Program;

        public CodeElement(IProject container, int codeLineBase)
        {
            this._container = container;
            this._codeLineBase = codeLineBase;
        }

        public CodeElement(IECContainer project, int codeLineBase)
            : this(project?.Project, codeLineBase)
        {
            if (project != null)
                this.ProjectName = project.DisplayName;
        }

        public CodeElement(IECContainer project, Level level)
            : this(project, (int)level)
        {
        }

        public CodeElement(IECContainer project)
            : this(project, 0)
        {
        }

        /// <summary>
        /// The base the element's own line numbers count from.
        /// </summary>
        public int CodeLineBase
        {
            get { return this._codeLineBase; }
        }

        /// <summary>
        /// The line counted from lineBase; -1 when no line is set.
        /// </summary>
        public int GetLine(int lineBase)
        {
            return this._line < 0 ? -1 : this._line + lineBase;
        }

        /// <summary>
        /// Sets the line given counted from lineBase; a negative line, or one below the base, clears
        /// it.
        /// </summary>
        public void SetLine(int line, int lineBase)
        {
            int value = (line < 0 || line < lineBase) ? -1 : line - lineBase;
            if (this._line != value)
            {
                this._line = value;
                base.NotifyPropertyChanged("Line");
            }
        }

        /// <summary>
        /// Sets the line given in the element's own base.
        /// </summary>
        public void SetLine(int line)
        {
            this.SetLine(line, this._codeLineBase);
        }

        /// <summary>
        /// The line in the element's own base.
        /// </summary>
        public int Line
        {
            get { return this.GetLine(this._codeLineBase); }
            set { this.SetLine(value, this._codeLineBase); }
        }

        /// <summary>
        /// The compiler's text of the location ("Program(line,col)").
        /// </summary>
        public string CodeLocation
        {
            get
            {
                return CompilerNode.FormatCodeLocation(this);
            }
        }

        /// <summary>
        /// The element of a location the host gives: the program it names (an IEC program's
        /// own line base), its line and column.
        /// </summary>
        public static CodeElement FromCodeLocation(CodeLocation location)
        {
            if (location is null)
                return null;
            IECObject item = location.Location as IECObject;
            IECObjectPOU program = item as IECObjectPOU;
            CodeElement result = new CodeElement(item?.Container, program != null ? program.CodeLineBase : 0);
            result.ProgramName = location.Location?.DisplayName;
            result.Line = location.Line;
            result.Col = location.Column;
            return result;
        }

        public static CodeElement FromCodeLocation(CodeElement location)
        {
            CodeElement result = new CodeElement(location._container, location.CodeLineBase);
            result.CopyFrom(location);
            return result;
        }

        /// <summary>
        /// Takes the position, program and target of another element.
        /// </summary>
        public void CopyFrom(CodeElement other)
        {
            this.ProjectName = other.ProjectName;
            this.ProgramName = other.ProgramName;
            this.SetLine(other.GetLine(0), 0);
            this.Col = other.Col;
            this.IsSFCChild = other.IsSFCChild;
            this.SFCChildID = other.SFCChildID;
            this.SFCChildType = other.SFCChildType;
            this.NetworkId = other.NetworkId;
            this.IsInNetworkHeader = other.IsInNetworkHeader;
            this.VariableName = other.VariableName;
            this.ElementTarget = other.ElementTarget;
            this.Instance = other.Instance;
            this.Caller = other.Caller;
        }

        /// <summary>
        /// True when the other element points at the same line of the same program body (the same
        /// SFC child and ladder network included); program names compare ignoring case.
        /// </summary>
        public virtual bool HasSameLocation(CodeElement other)
        {
            return other != null &&
                   string.Compare(this.ProgramName, other.ProgramName, true) == 0 &&
                   this.IsSFCChild == other.IsSFCChild &&
                   (!this.IsSFCChild || (this.SFCChildID == other.SFCChildID && this.SFCChildType == other.SFCChildType)) &&
                   this.NetworkId == other.NetworkId &&
                   this.IsInNetworkHeader == other.IsInNetworkHeader &&
                   this.GetLine(0) == other.GetLine(0);
        }

        public int Col
        {
            get
            {
                return this._col;
            }
            set
            {
                if (this._col != value)
                {
                    this._col = value;
                    base.NotifyPropertyChanged("Col");
                }
            }
        }

        public bool IsSFCChild
        {
            get
            {
                return this._isSFCChild;
            }
            set
            {
                if (this._isSFCChild != value)
                {
                    this._isSFCChild = value;
                    base.NotifyPropertyChanged("IsSFCChild");
                }
            }
        }

        public bool IsType
        {
            get { return this.ElementTarget == Target.Type; }
        }

        public bool IsVariable
        {
            get { return this.ElementTarget == Target.Variable; }
        }

        public Target ElementTarget
        {
            get
            {
                return this._elementTarget;
            }
            set
            {
                if (this._elementTarget != value)
                {
                    this._elementTarget = value;
                    base.NotifyPropertyChanged("ElementTarget");
                }
            }
        }

        /// <summary>
        /// The ladder network the line is counted in; -1 for a line of the whole body.
        /// </summary>
        public int NetworkId
        {
            get { return this._networkId; }
            set
            {
                if (this._networkId != value)
                {
                    this._networkId = value;
                    base.NotifyPropertyChanged("NetworkId");
                }
            }
        }

        /// <summary>
        /// True for a position in the header of a ladder network rather than in its body.
        /// </summary>
        public bool IsInNetworkHeader
        {
            get { return this._isInNetworkHeader; }
            set
            {
                if (this._isInNetworkHeader != value)
                {
                    this._isInNetworkHeader = value;
                    base.NotifyPropertyChanged("IsInNetworkHeader");
                }
            }
        }

        /// <summary>
        /// True when the line is counted from the start of a ladder network.
        /// </summary>
        public bool IsRelativeToNetwork
        {
            get { return this._networkId >= 0; }
        }

        public string ProgramName
        {
            get
            {
                return this._programName;
            }
            set
            {
                if (this._programName != value)
                {
                    this._programName = value;
                    base.NotifyPropertyChanged("ProgramName");
                }
            }
        }

        public string ProjectName
        {
            get
            {
                return this._projectName;
            }
            set
            {
                if (this._projectName != value)
                {
                    this._projectName = value;
                    base.NotifyPropertyChanged("ProjectName");
                }
            }
        }

        /// <summary>
        /// The instance of a function block the location was reached through, and the program that
        /// called it (call stacks and compiler messages of instances).
        /// </summary>
        public string Instance { get; set; }

        public string Caller { get; set; }

        /// <summary>
        /// Finds the project by name, ignoring case; returns null when no project carries
        /// ProjectName.
        /// </summary>
        public IECContainer Project
        {
            get
            {
                IProject container = this._container;
                if (container == null)
                    return null;
                foreach (IECContainer project2 in container.Items.OfType<IECContainer>())
                {
                    if (string.Compare(project2.DisplayName, this.ProjectName, true) == 0)
                    {
                        return project2;
                    }
                }
                return null;
            }
        }

        public int SFCChildID
        {
            get
            {
                return this._sfcChildID;
            }
            set
            {
                if (this._sfcChildID != value)
                {
                    this._sfcChildID = value;
                    base.NotifyPropertyChanged("SFCChildID");
                }
            }
        }

        public IECObjectPOU_SFC.Level2Item SFCChildType
        {
            get
            {
                return this._sfcChildType;
            }
            set
            {
                if (this._sfcChildType != value)
                {
                    this._sfcChildType = value;
                    base.NotifyPropertyChanged("SFCChildType");
                }
            }
        }

        public string VariableName
        {
            get
            {
                return this._variableName;
            }
            set
            {
                if (this._variableName != value)
                {
                    this._variableName = value;
                    base.NotifyPropertyChanged("VariableName");
                }
            }
        }

        #region ILocationPresentation

        public ResourceKey DocumentIconKey { get; set; }

        /// <summary>
        /// The program (or variable group, type ...) the location is in, within its project.
        /// </summary>
        public virtual string DocumentName
        {
            get
            {
                if (string.IsNullOrEmpty(this.ProjectName))
                    return this.ProgramName;
                if (string.IsNullOrEmpty(this.ProgramName))
                    return this.ProjectName;
                return string.Format("{0}.{1}", this.ProjectName, this.ProgramName);
            }
        }

        /// <summary>
        /// "(line,col)" in the element's own base, the column left out when there is none, or the
        /// variable name for a variable.
        /// </summary>
        public virtual object DocumentLocation
        {
            get
            {
                if (this.ElementTarget == Target.Variable)
                    return this.VariableName;
                int line = this.GetLine(this.CodeLineBase);
                if (line < 0)
                    return string.Empty;
                string sfc = CompilerNode.FormatSFCLocation(this, true);
                string position = this.Col >= 0 ? string.Format("({0},{1})", line, this.Col) : string.Format("({0})", line);
                return string.IsNullOrEmpty(sfc) ? position : sfc + position;
            }
        }

        public DataTemplate DocumentLocationTemplate
        {
            get { return null; }
        }

        /// <summary>
        /// Opens the editor of the location's object and selects the location in it.
        /// </summary>
        public bool Select()
        {
            return ServiceManager.GetService<IECNavigator>().NavigateToElement(this) != null;
        }

        public void AttemptTarget(IDocumentControl dc)
        {
            this.Select();
        }

        #endregion
    }
}
