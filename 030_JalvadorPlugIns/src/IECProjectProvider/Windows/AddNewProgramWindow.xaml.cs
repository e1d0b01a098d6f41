/*
 * A WPF dialog that collects the name, description, language and execution style for a new program
 * in an IECProject, and binds to its own properties as data context. The constructor seeds a
 * generated name and picks the first allowed execution style. After that, each ProgramName change
 * is validated against the project: a failure disables the Add button and shows a tooltip under
 * the name box. The three exclusive execution-style flags share one field, and changing the
 * language re-evaluates which styles are enabled; clicking Add sets DialogResult to true and
 * closes.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using System.Windows.Media.Imaging;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;

namespace Jalvador.PlugIns.IECProjectProvider.Windows
{
    /// <summary>
    /// Interaction logic for AddNewProgramWindow.xaml
    /// </summary>
    public partial class AddNewProgramWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Built in code rather than XAML and opened or closed by hand; its content object is
        /// reused and only its message changes between validations.
        /// </summary>
        ToolTip _tooltipWrongName = new ToolTip();
        /// <summary>
        /// Pairs a fixed prohibited icon with a message that stays null until a validation problem
        /// supplies one.
        /// </summary>
        IconAndMessage _tooltipContent = new IconAndMessage(new BitmapImage(new Uri("/JalvadorSharedLibrary;component/Images/ProhibitedIcon.png", UriKind.RelativeOrAbsolute)), null);

        IECProject _project;
        bool _openVariablesEditor;

        string _programName = "Untitled";
        string _programDesc = "";
        /// <summary>
        /// _programExecType backs IsMainProgram, IsSubProgram, IsUDFB and K5ExecStyle; since each
        /// flag getter compares against this single field, exactly one flag reads true at any time.
        /// </summary>
        ProgramType _programLanguage;
        ProgramExecutionType _programExecType;

        public AddNewProgramWindow(IECProject project)
        {
            _project = project;

            // Set before InitializeComponent so the XAML bindings resolve against this window's
            // properties as soon as they load.
            DataContext = this;

            // Written to the field directly, so no change notification or validation runs before
            // the controls exist.
            _programName = IECControllerItemFactory.NameGenerator.GenerateNewProgramOrTypeName("Untitled", _project);

            // Main is the default, but IsMainProgramEnabled is false for library projects, so the
            // checks below override it: a library project falls back to SubProgram, or to UDFB if
            // SubProgram is also disabled for the current language.
            IsMainProgram = true;

            if (IsMainProgramEnabled == false && IsSubProgramEnabled == false)
            {
                IsUDFB = true;
            }
            else if (IsMainProgramEnabled == false)
            {
                IsSubProgram = true;
            }
            
            // Runs after the defaults are set; ValidateProgramName checks IsInitialized so it
            // leaves the button and tooltip alone until this has finished.
            InitializeComponent();

            // The tooltip is not part of the window's visual tree, so it is closed here explicitly
            // when the window closes.
            Closed += (o, e) =>
            {
                _tooltipWrongName.IsOpen = false;
            };
            _tooltipWrongName.Content = _tooltipContent;
        }

        #region Name problem tooltip

        /// <summary>
        /// The message is replaced on every call, but placement is set and the tooltip opened only
        /// when it is closed, so a tooltip already showing just changes its text.
        /// </summary>
        void ShowNameProblemTooltip(object message)
        {
            //hey this workaround is insane
            //this is the only way I found to correctly calculate the tooltip placement and size
            //both BeginInit/EndInit and ApplyTemplate() don't work (think cause of the database foreground task)
            //also tooltip.Content content.GetBindingExpression(ContentProperty).UpdateTarget(); do not work

            //Tooltip appears on the top left corner (0,0) and stays there, then it jumps to desired location

            _tooltipContent.Content = message;

            if (!_tooltipWrongName.IsOpen)
            {
                _tooltipWrongName.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _tooltipWrongName.PlacementTarget = __programName;
                _tooltipWrongName.IsOpen = true;
            }
        }
        #endregion
        #region  Language selection

        /// <summary>
        /// Lets the caller hide the language choice, typically after fixing the language through
        /// K5Language or ProgramLanguage.
        /// </summary>
        public void DisableLanguageSelection()
        {
            __groupLanguages.Visibility = System.Windows.Visibility.Collapsed;
        }

        #endregion

        /// <summary>
        /// A null or empty message from the name generator means the name is acceptable; any other
        /// text is shown as the reason and blocks Add.
        /// </summary>
        void ValidateProgramName()
        {
            string problemMessage = IECControllerItemFactory.NameGenerator.ValidateNewProgramOrTypeName(ProgramName, Project, null);

            if (!string.IsNullOrEmpty(problemMessage))
            {
                if (IsInitialized)
                {
                    __btnAdd.IsEnabled = false;

                    ShowNameProblemTooltip(problemMessage);
                }
            }
            else
            {
                if (IsInitialized)
                {
                    _tooltipWrongName.IsOpen = false;

                    __btnAdd.IsEnabled = true;
                }
            }
        }

        #region Properties

        /// <summary>
        /// Forwards to ProgramLanguage, so it gets the same notifications and the SFC style
        /// correction.
        /// </summary>
        public ProgramType K5Language
        {
            get
            {
                return ProgramLanguage;
            }
            set
            {
                ProgramLanguage = value;
            }
        }

        /// <summary>
        /// Each requested style is applied only if that style is enabled; for example, asking for
        /// SubProgram while the language is SFC leaves the current style as it was, with no error.
        /// </summary>
        public ProgramExecutionType K5ExecStyle
        {
            get
            {
                return _programExecType;
            }
            set
            {
                if (value == ProgramExecutionType.Main)
                {
                    if (IsMainProgramEnabled == true)
                        IsMainProgram = true;
                }

                if (value == ProgramExecutionType.SubProgram)
                {
                    if (IsSubProgramEnabled == true)
                        IsSubProgram = true;
                }

                if (value == ProgramExecutionType.UDFB)
                {
                    if (IsUDFBEnabled == true)
                        IsUDFB = true;
                }
            }
        }

        public string ProgramName
        {
            get
            {
                return _programName;
            }
            set
            {
                if (_programName != value)
                {
                    _programName = value;
                    // Listeners are notified of the new name before validation updates the button
                    // and tooltip.
                    NotifyPropertyChanged("ProgramName", ProgramName);

                    ValidateProgramName();
                }
            }
        }

        public IECProject Project
        {
            get
            {
                return _project;
            }
        }

        public string ProgramDesc
        {
            get
            {
                return _programDesc;
            }
            set
            {
                if (_programDesc != value)
                {
                    _programDesc = value;
                    NotifyPropertyChanged("ProgramDesc", ProgramDesc);
                }
            }
        }

        /// <summary>
        /// The setter notifies even when the value is unchanged, and re-raises the three Enabled
        /// flags because IsSubProgramEnabled depends on the language.
        /// </summary>
        public ProgramType ProgramLanguage
        {
            get
            {
                return _programLanguage;
            }
            set
            {
                _programLanguage = value;
                NotifyPropertyChanged("ProgramLanguage", ProgramLanguage);

                NotifyPropertyChanged("IsMainProgramEnabled", IsMainProgramEnabled);
                NotifyPropertyChanged("IsSubProgramEnabled", IsSubProgramEnabled);
                NotifyPropertyChanged("IsUDFBEnabled", IsUDFBEnabled);

                // SFC cannot be a SubProgram, so an existing SubProgram choice is moved to Main,
                // or to UDFB when Main is not allowed; for example, a library project switched to
                // SFC ends up as UDFB.
                if (IsSubProgram == true && ProgramLanguage == ProgramType.SFC)
                {
                    if (IsMainProgramEnabled == false)
                    {
                        IsUDFB = true;
                        return;
                    }
                    
                    IsMainProgram = true;
                }
            }
        }

        public bool OpenVariablesEditor
        {
            get
            {
                return _openVariablesEditor;
            }
            set
            {
                if (value != _openVariablesEditor)
                {
                    _openVariablesEditor = value;
                    NotifyPropertyChanged("OpenVariablesEditor", OpenVariablesEditor);
                }
            }
        }

        /// <summary>
        /// Nullable so it can bind to a radio button's IsChecked; setting false or null changes
        /// nothing and only raises notifications, so a style is left only when another flag is set
        /// true. All three flags are notified because they share one field.
        /// </summary>
        public bool? IsMainProgram
        {
            get
            {
                return _programExecType == ProgramExecutionType.Main;
            }
            set
            {
                if (value != IsMainProgram)
                {
                    if (value == true)
                    {
                        _programExecType = ProgramExecutionType.Main;
                    }

                    NotifyPropertyChanged("IsSubProgram", IsSubProgram);
                    NotifyPropertyChanged("IsUDFB", IsUDFB);
                    NotifyPropertyChanged("IsMainProgram", IsMainProgram);
                }
            }
        }

        /// <summary>
        /// The empty setter lets two-way bindings write without effect; Main is never allowed in
        /// library projects.
        /// </summary>
        public bool? IsMainProgramEnabled
        {
            get
            {
                return !_project.IsLibrary;
            }
            set
            { }
        }

        public bool? IsSubProgram
        {
            get
            {
                return _programExecType == ProgramExecutionType.SubProgram;
            }
            set
            {
                if (value != IsSubProgram)
                {
                    if (value == true)
                    {
                        _programExecType = ProgramExecutionType.SubProgram;
                    }

                    NotifyPropertyChanged("IsMainProgram", IsMainProgram);
                    NotifyPropertyChanged("IsUDFB", IsUDFB);
                    NotifyPropertyChanged("IsSubProgram", IsSubProgram);
                }
            }
        }

        /// <summary>
        /// SubProgram is disallowed only for SFC.
        /// </summary>
        public bool? IsSubProgramEnabled
        {
            get
            {
                return _programLanguage != ProgramType.SFC;
            }
            set
            { }
        }

        public bool? IsUDFB
        {
            get
            {
                return _programExecType == ProgramExecutionType.UDFB;
            }
            set
            {
                if (value != IsUDFB)
                {
                    if (value == true)
                    {
                        _programExecType = ProgramExecutionType.UDFB;
                    }

                    NotifyPropertyChanged("IsMainProgram", IsMainProgram);
                    NotifyPropertyChanged("IsSubProgram", IsSubProgram);
                    NotifyPropertyChanged("IsUDFB", IsUDFB);
                }
            }
        }

        /// <summary>
        /// UDFB is always allowed, which keeps the constructor's last fallback valid in every
        /// project.
        /// </summary>
        public bool? IsUDFBEnabled
        {
            get
            {
                return true;
            }
            set
            { }
        }


        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged with the property name only, and does nothing when there are no
        /// subscribers.
        /// </summary>
        void NotifyPropertyChanged(string property, object value)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        #endregion

        /// <summary>
        /// Add is disabled while the name is invalid, so reaching this handler means the last
        /// validation passed; DialogResult true reports acceptance to the ShowDialog caller.
        /// </summary>
        private void __btnAdd_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
            Close();
        }
    }
}
