/*
 * Describes a position in a program of an IEC project (program name, line, column, SFC child
 * details and variable or type flags) and persists it to XML. The XML key names are passed in per
 * instance, so subclasses such as Bookmark reuse the logic with their own names. An empty key for
 * any field other than program name, line and column switches that field off for both loading and
 * saving. LoadFromXml reads a version number and dispatches to ReadV0, which reads child elements,
 * or ReadVCurrent, which reads attributes; SaveAsXml always writes the attribute form tagged
 * version 1. Every property setter raises PropertyChanged only when the value actually changes.
 */
namespace Jalvador.PlugIns.IECProjectProvider.Controls
{
    using System;
    using System.Linq;
    using System.Xml;
    using Jalvador.BaseLib;
    using Jalvador.PlugIns.IECProjectProvider.IEC61331;
    using Jalvador.SharedLibrary;

    public class CodeElement : NotifyPropertyChangedBase
    {
        private IProject _container;
        private int _defaultVersion;
        /// <summary>
        /// The version attribute name is fixed here, unlike the other keys, which the constructor
        /// sets.
        /// </summary>
        public readonly string s_keyCodeElementVersion = "CodeElementVersion";
        /// <summary>
        /// Key names are per-instance readonly fields despite the s_ prefix.
        /// </summary>
        public readonly string s_keyCol;
        public readonly string s_keyIsSFCChild;
        public readonly string s_keyIsType;
        public readonly string s_keyIsVariable;
        public readonly string s_keyLine;
        public readonly string s_keyProgramName;
        public readonly string s_keySFCChildID;
        public readonly string s_keySFCChildType;
        public readonly string s_keyVariableName;
        /// <summary>
        /// -1 marks line and column as unset until they are loaded or assigned.
        /// </summary>
        private int _col = -1;
        private bool _isSFCChild;
        private bool _isType;
        private bool _isVariable;
        private int _line = -1;
        private string _programName = string.Empty;
        private string _projectName = string.Empty;
        private int _sfcChildID;
        /// <summary>
        /// Starts as L2I_INVALID, the same value an empty SFC child type in the XML loads as.
        /// </summary>
        private EditSFC.Level2Item _sfcChildType = EditSFC.Level2Item.L2I_INVALID;
        private string _variableName = string.Empty;

        /// <summary>
        /// All keys are empty and the default version is 1, so a LoadFromXml without a version
        /// attribute takes the attribute path. ProjectName comes from the project's display name,
        /// which the Project property later matches against the container's items.
        /// </summary>
        public CodeElement(IECProject project)
            : this(string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, 1, project.Project)
        {
            this.ProjectName = project.DisplayName;
        }

        /// <summary>
        /// defaultVersion decides which reader LoadFromXml uses when the XML has no
        /// CodeElementVersion attribute.
        /// </summary>
        public CodeElement(string keyProgramName, string keyLine, string keyCol, string keyIsSFCChild, string keySFCChildType, string keySFCChildID, string keyIsVariable, string keyVariableName, string keyIsType, int defaultVersion, IProject container)
        {
            this.s_keyProgramName = keyProgramName;
            this.s_keyLine = keyLine;
            this.s_keyCol = keyCol;
            this.s_keyIsSFCChild = keyIsSFCChild;
            this.s_keySFCChildType = keySFCChildType;
            this.s_keySFCChildID = keySFCChildID;
            this.s_keyIsVariable = keyIsVariable;
            this.s_keyVariableName = keyVariableName;
            this.s_keyIsType = keyIsType;
            this._defaultVersion = defaultVersion;
            this._container = container;
        }

        /// <summary>
        /// Any exception yields false, so parse errors thrown in ReadV0 surface as false; fields
        /// set before the failure keep their new values.
        /// </summary>
        public virtual bool LoadFromXml(XmlElement element)
        {
            try
            {
                // Starts at the default and is replaced by a CodeElementVersion attribute.
                // int.TryParse writes 0 on failure, so an unparsable attribute also leaves 0:
                // CodeElementVersion="x" makes num 0 and selects ReadV0.
                int num = this._defaultVersion;
                foreach (XmlAttribute attribute in element.Attributes)
                {
                    if ((attribute.Name == this.s_keyCodeElementVersion) && int.TryParse(attribute.Value, out num))
                    {
                        break;
                    }
                }
                // Only version 0 uses the child-element format; any other number, such as 1 or 7,
                // goes to ReadVCurrent.
                if (num == 0)
                {
                    return this.ReadV0(element);
                }
                return this.ReadVCurrent(element);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads each child element by name; later duplicates overwrite earlier ones and unknown
        /// names are skipped. Program name, line and column must have content or the read fails,
        /// while a missing element just keeps the current value, such as -1 for line. Variable and
        /// type flags are not part of this format.
        /// </summary>
        private bool ReadV0(XmlElement element)
        {
            foreach (XmlElement element2 in element.ChildNodes.OfType<XmlElement>())
            {
                if (element2.Name == this.s_keyProgramName)
                {
                    if (element2.FirstChild == null)
                    {
                        return false;
                    }
                    this.ProgramName = element2.FirstChild.Value;
                }
                else if (element2.Name == this.s_keyLine)
                {
                    if (element2.FirstChild == null)
                    {
                        return false;
                    }
                    // int.Parse throws on non-numeric text, which LoadFromXml turns into false.
                    this.Line = int.Parse(element2.FirstChild.Value);
                }
                else if (element2.Name == this.s_keyCol)
                {
                    if (element2.FirstChild == null)
                    {
                        return false;
                    }
                    this.Col = int.Parse(element2.FirstChild.Value);
                }
                else if (!string.IsNullOrEmpty(this.s_keyIsSFCChild) && (element2.Name == this.s_keyIsSFCChild))
                {
                    // SFC fields are optional: empty or missing content falls back to false, 0 and
                    // L2I_INVALID.
                    if ((element2.FirstChild != null) && !string.IsNullOrEmpty(element2.FirstChild.Value))
                    {
                        this.IsSFCChild = bool.Parse(element2.FirstChild.Value);
                    }
                    else
                    {
                        this.IsSFCChild = false;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keySFCChildID) && (element2.Name == this.s_keySFCChildID))
                {
                    if ((element2.FirstChild != null) && !string.IsNullOrEmpty(element2.FirstChild.Value))
                    {
                        this.SFCChildID = int.Parse(element2.FirstChild.Value);
                    }
                    else
                    {
                        this.SFCChildID = 0;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keySFCChildType) && (element2.Name == this.s_keySFCChildType))
                {
                    if ((element2.FirstChild != null) && !string.IsNullOrEmpty(element2.FirstChild.Value))
                    {
                        // Stored as the enum's integer value, matching what SaveAsXml writes.
                        this.SFCChildType = (EditSFC.Level2Item)int.Parse(element2.FirstChild.Value);
                    }
                    else
                    {
                        this.SFCChildType = EditSFC.Level2Item.L2I_INVALID;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Reads attributes by name. Line, column and the flags are parsed straight into the
        /// backing fields and raise no PropertyChanged, while ProgramName and SFCChildType go
        /// through their setters and do. An empty value for an optional field means its default; a
        /// non-empty value that does not parse makes the whole read return false.
        /// </summary>
        private bool ReadVCurrent(XmlElement element)
        {
            foreach (XmlAttribute attribute in element.Attributes)
            {
                if (attribute.Name == this.s_keyProgramName)
                {
                    this.ProgramName = attribute.Value;
                }
                else if (attribute.Name == this.s_keyLine)
                {
                    // On failure TryParse has already written 0 into the field, so Line="12x"
                    // returns false and leaves _line at 0, not -1.
                    if (!int.TryParse(attribute.Value, out this._line))
                    {
                        return false;
                    }
                }
                else if (attribute.Name == this.s_keyCol)
                {
                    if (!int.TryParse(attribute.Value, out this._col))
                    {
                        return false;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keyIsSFCChild) && (attribute.Name == this.s_keyIsSFCChild))
                {
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        this._isSFCChild = false;
                    }
                    else if (!bool.TryParse(attribute.Value, out this._isSFCChild))
                    {
                        return false;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keySFCChildID) && (attribute.Name == this.s_keySFCChildID))
                {
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        this._sfcChildID = 0;
                    }
                    else if (!int.TryParse(attribute.Value, out this._sfcChildID))
                    {
                        return false;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keySFCChildType) && (attribute.Name == this.s_keySFCChildType))
                {
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        this.SFCChildType = EditSFC.Level2Item.L2I_INVALID;
                    }
                    else
                    {
                        int result = 0;
                        if (!int.TryParse(attribute.Value, out result))
                        {
                            return false;
                        }
                        this.SFCChildType = (EditSFC.Level2Item)result;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keyIsVariable) && (attribute.Name == this.s_keyIsVariable))
                {
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        this._isVariable = false;
                    }
                    else if (!bool.TryParse(attribute.Value, out this._isVariable))
                    {
                        return false;
                    }
                }
                else if (!string.IsNullOrEmpty(this.s_keyVariableName) && (attribute.Name == this.s_keyVariableName))
                {
                    // Taken as is, including an empty value.
                    this._variableName = attribute.Value;
                }
                else if (!string.IsNullOrEmpty(this.s_keyIsType) && (attribute.Name == this.s_keyIsType))
                {
                    if (string.IsNullOrEmpty(attribute.Value))
                    {
                        this._isType = false;
                    }
                    else if (!bool.TryParse(attribute.Value, out this._isType))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        public virtual void SaveAsXml(XmlWriter sw)
        {
            // Always version 1, so the result reloads through ReadVCurrent even for an element
            // whose default version is 0.
            sw.WriteAttributeString(this.s_keyCodeElementVersion, "1");
            sw.WriteAttributeString(this.s_keyProgramName, this.ProgramName);
            sw.WriteAttributeString(this.s_keyLine, this.Line.ToString());
            sw.WriteAttributeString(this.s_keyCol, this.Col.ToString());
            if (!string.IsNullOrEmpty(this.s_keyIsSFCChild))
            {
                // bool.ToString gives True or False, which bool.TryParse reads back ignoring case.
                sw.WriteAttributeString(this.s_keyIsSFCChild, this.IsSFCChild.ToString());
            }
            if (!string.IsNullOrEmpty(this.s_keySFCChildID))
            {
                sw.WriteAttributeString(this.s_keySFCChildID, this.SFCChildID.ToString());
            }
            if (!string.IsNullOrEmpty(this.s_keySFCChildType))
            {
                // Written as the enum's integer, matching the int parse on load.
                sw.WriteAttributeString(this.s_keySFCChildType, ((int)this.SFCChildType).ToString());
            }
            if (!string.IsNullOrEmpty(this.s_keyIsVariable))
            {
                sw.WriteAttributeString(this.s_keyIsVariable, this.IsVariable.ToString());
            }
            if (!string.IsNullOrEmpty(this.s_keyVariableName))
            {
                sw.WriteAttributeString(this.s_keyVariableName, this.VariableName);
            }
            if (!string.IsNullOrEmpty(this.s_keyIsType))
            {
                sw.WriteAttributeString(this.s_keyIsType, this.IsType.ToString());
            }
        }

        /// <summary>
        /// Computed by CompilerNode.FormatCodeLocation on every access. BreakpointManager compares
        /// this string, ignoring case, to tell breakpoints apart.
        /// </summary>
        public string CodeLocation
        {
            get
            {
                return CompilerNode.FormatCodeLocation(this);
            }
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
            get
            {
                return this._isType;
            }
            set
            {
                if (this._isType != value)
                {
                    this._isType = value;
                    base.NotifyPropertyChanged("IsType");
                }
            }
        }

        public bool IsVariable
        {
            get
            {
                return this._isVariable;
            }
            set
            {
                if (this._isVariable != value)
                {
                    this._isVariable = value;
                    base.NotifyPropertyChanged("IsVariable");
                }
            }
        }

        public int Line
        {
            get
            {
                return this._line;
            }
            set
            {
                if (this._line != value)
                {
                    this._line = value;
                    base.NotifyPropertyChanged("Line");
                }
            }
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

        /// <summary>
        /// Neither XML method reads or writes this. The IECProject constructor sets it; otherwise
        /// it stays empty until assigned.
        /// </summary>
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
        /// Resolved on each access by scanning the container's items for an IECProject whose
        /// display name equals ProjectName, ignoring case. The first match wins, and null means
        /// none matched.
        /// </summary>
        public IECProject Project
        {
            get
            {
                IProject container = this._container;
                foreach (IECProject project2 in container.Items.OfType<IECProject>())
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

        public EditSFC.Level2Item SFCChildType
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
    }
}
