/*
 * Describes one find/replace hit that points at a global data type or variable, raising change
 * notifications for its settable properties. It holds a single match built from the whole search
 * string. For display, the location is shown as the group name plus the element name in
 * parentheses. Select opens the editor tool window that matches the target kind and asks it to
 * navigate to Target.
 */
namespace Jalvador.SharedLibrary.Global
{
    using Jalvador.SharedLibrary.Interfaces;
    using BaseLib;
    using System;
    using System.Windows;

    public class GlobalData_FindReplaceResult : NotifyPropertyChangedBase, IFindReplaceResult, ILocationPresentation
    {
        #region Public enums

        /// <summary>
        /// Select tests these values for exact equality, so only Type or Variable on its own
        /// chooses an editor window.
        /// </summary>
        public enum TargetType
        {
            None = 0,
            Type = 0x2,
            Variable = 0x4,
        }
        #endregion

        #region Public properties

        public TargetType ElementTargetType
        {
            get { return _targetType; }
            set
            {
                if (_targetType != value)
                {
                    _targetType = value;
                    NotifyPropertyChanged("ElementTargetType");
                }
            }
        }

        public IGlobalItem Target
        {
            get { return _target; }
            set
            {
                if (_target != value)
                {
                    _target = value;
                    NotifyPropertyChanged("Target");
                }
            }
        }

        public string GroupName
        {
            get
            {
                return _groupName;
            }
            set
            {
                if (_groupName != value)
                {
                    _groupName = value;
                    NotifyPropertyChanged("GroupName");
                }
            }
        }

        public string ElementName
        {
            get
            {
                return _elementName;
            }
            set
            {
                if (_elementName != value)
                {
                    _elementName = value;
                    NotifyPropertyChanged("ElementName");
                }
            }
        }
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GlobalData_FindReplaceResult class.
        /// </summary>
        public GlobalData_FindReplaceResult(string searchString)
        {
            // The single match is built from the search string, offset 0 and the string's length,
            // e.g. "Motor", 0, 5.
            _matches = new TextSegment[] { new TextSegment(searchString, 0, searchString.Length) };
        }
        #endregion

        #region IFindReplaceResult implementation

        public TextSegment[] Matches { get { return _matches; } }

        private TargetType _targetType = TargetType.None;

        private IGlobalItem _target = null;

        private TextSegment[] _matches;
        private string _groupName = String.Empty;

        private string _elementName = String.Empty;

        public FindReplaceResultStatus Status
        {
            get { return _status; }
            set
            {
                if (_status != value)
                {
                    _status = value;
                    NotifyPropertyChanged("Status");
                }
            }
        }
        private FindReplaceResultStatus _status;
        #endregion

        #region ILocationPresentation implementation
        /// <summary>
        /// Gets or sets the icon for the page presenter.
        /// </summary>
        public ResourceKey DocumentIconKey
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the name of the page presenter.
        /// </summary>
        public string DocumentName
        {
            // The group name serves as the document name.
            get { return GroupName; }
        }

        /// <summary>
        /// Gets the description of the page presenter.
        /// </summary>
        public object DocumentLocation
        {
            get {
                // For example, "Speed" is shown as "(Speed)", and an empty element name shows
                // nothing.
                if (!string.IsNullOrEmpty(ElementName))
                    return string.Format("({0})", ElementName);
                return string.Empty;
            }
        }

        public DataTemplate DocumentLocationTemplate
        {
            get { return null; }
        }

        /// <summary>
        /// Switches to the Document and tries to select the location represented
        /// by the <see cref="ILocationPresentation"/>.
        /// </summary>
        public void AttemptTarget(IDocumentControl dc)
        {
        }

        /// <summary>
        /// Select 
        /// </summary>
        public bool Select()
        {
            // Stays empty when the target type is None.
            string toolWindowId = string.Empty;
            if (ElementTargetType == TargetType.Variable)
                toolWindowId = "tool_GlobalVariablesEditorControl";
            else if (ElementTargetType == TargetType.Type)
                toolWindowId = "tool_GlobalDataTypesEditorControl";
            // The opened window is used only if it implements INavigator<IGlobalItem>. Otherwise,
            // or if NavigateTo returns false, the result is false.
            return (MPSingletons.MainWindow.OpenToolWindow(toolWindowId, true) as INavigator<IGlobalItem>)?.NavigateTo(Target) ?? false;
        }
        #endregion
    }
}
