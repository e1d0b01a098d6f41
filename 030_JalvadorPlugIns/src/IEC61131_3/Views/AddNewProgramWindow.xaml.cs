/*
 * Collects the name, description, language and execution type for a new POU in an IECContainer,
 * and binds to itself as DataContext. The execution type lives in one field, and the four IsX
 * bool? properties are views of it: setting one to true replaces the type and notifies all four,
 * so the radio buttons stay in step. The enabled flags come from whether the project is a library,
 * whether the type is Action, and whether the language is SFC. The constructor and the language
 * setter move the type off choices that are not allowed. Name edits are checked by the name
 * generator service, which drives an error tooltip and the Add button.
 */
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Themes;

using IconSet = Jalvador.SharedLibrary.Themes.IconSet;
namespace Jalvador.PlugIns.IEC61131_3.Views
{
	/// <summary>
	/// Interaction logic for AddNewProgramWindow.xaml
	/// </summary>
	public partial class AddNewProgramWindow : TWindow, System.ComponentModel.INotifyPropertyChanged, IHelp
	{
		public AddNewProgramWindow(IECContainer project, POUType pouType)
		{
			_project = project;
			// Runs before InitializeComponent, so only state is set here. Main, SubProgram and
			// UDFB are taken only when their enabled flag allows it.
			K5ExecStyle = pouType;
			AddInOutVarsToUDFB = Settings.Default.AddInOUtVarsToUDFB;

			this.DataContext = this;

			// Assigned to the field rather than the property, so no notification or validation
			// runs before the controls exist.
			_programName = ServiceManager.GetService<IECNameGenerator>().GenerateNewProgramOrTypeName("Untitled", _project);
			// When the type is still Main but Main is disabled (a library project), it falls back
			// to SubProgram, or to UDFB when SubProgram is disabled too.
			if (IsAction == false && IsMainProgramEnabled == false && IsMainProgram == true)
			{
				if (IsSubProgramEnabled == false)
				{
					IsUDFB = true;
				}
				else
				{
					IsSubProgram = true;
				}
			}

			// Called after the state is settled, so the bindings read the final values on first
			// load.
			InitializeComponent();

			// The tooltip is opened by hand in ShowNameProblemTooltip, so it is closed explicitly
			// when the window goes away.
			this.Closed += (o, e) =>
			{
				_tooltipWrongName.IsOpen = false;
			};
			_tooltipWrongName.Content = _tooltipContent;
			// The generated name is preselected so that typing replaces it at once.
			if (!string.IsNullOrWhiteSpace(__programName?.Text))
			{
				__programName.Select(0, __programName.Text.Length);
				__programName.Focus();
			}

			// Locking the type here also goes through the IsExecutionTypeChangedAllowed setter,
			// which uses __btnSFC, so it must come after InitializeComponent.
			if (IsAction == true)
			{
				this.IsExecutionTypeChangedAllowed = false;
				this.Title = Localizable.StrAddAction;
			}
		}

		public string HelpKeyword => "MotionPerfect/Creating_a_New_Project";

		private ToolTip _tooltipWrongName = new ToolTip();
		private IconAndMessage _tooltipContent = new IconAndMessage(IconSet.ProhibitedIcon24, null);
		/// <summary>
		/// The message is replaced on every call, but placement is set and the tooltip opened only
		/// when it is not already showing.
		/// </summary>
		void ShowNameProblemTooltip(object message)
		{
			_tooltipContent.Content = message;
			if (_tooltipWrongName.IsOpen == false)
			{
				_tooltipWrongName.Placement = PlacementMode.Bottom;
				_tooltipWrongName.PlacementTarget = __programName;
				_tooltipWrongName.IsOpen = true;
			}
		}

		private bool _isLanguageSelectionChangeAllowed = true;
		public void DisableLanguageSelection()
		{
			this.IsLanguageSelectionChangeAllowed = false;
		}

		public bool IsLanguageSelectionChangeAllowed
		{
			get => _isLanguageSelectionChangeAllowed;
			private set
			{
				if (_isLanguageSelectionChangeAllowed != value)
				{
					_isLanguageSelectionChangeAllowed = value;
					NotifyPropertyChanged(nameof(IsLanguageSelectionChangeAllowed), IsLanguageSelectionChangeAllowed);
				}
			}
		}

		private bool _openVariablesEditor = true;
		private string _programName = "Untitled";
		private string _programDesc = "";
		private IECContainer _project;
		private bool _isExecutionTypeChangedAllowed = true;
		private POULanguage _programLanguage;
		private POUType _programExecType;
		private bool _addInOutVarsToUDFB;

		/// <summary>
		/// An empty or null message from the service means the name is valid. Before the window is
		/// initialized, no control is touched. A duplicate name with the OverWriteName flag
		/// re-enables Add, relabelled as Overwrite, while the error tooltip still shows.
		/// </summary>
		private void ValidateProgramName()
		{
			var errMsg = ServiceManager.GetService<IECNameGenerator>().ValidateNewProgramOrTypeName(ProgramName, Project, null);
			if (!string.IsNullOrEmpty(errMsg))
			{
				if (this.IsInitialized)
				{
					__btnAdd.IsEnabled = false;
					if (this.HasDuplicateProgramName && GenerateOption.HasFlag(ProgramFactoryFlags.OverWriteName))
					{
						__btnAdd.IsEnabled = true;
						__btnAdd.Content = Jalvador.SharedLibrary.Properties.Localizable.StrOverwrite;
					}
					ShowNameProblemTooltip(errMsg);
				}
			}
			else
			{
				if (this.IsInitialized)
				{
					_tooltipWrongName.IsOpen = false;
					__btnAdd.IsEnabled = true;
				}
			}
		}

		public POULanguage K5Language
        {
            get { return this.ProgramLanguage; }
            set { this.ProgramLanguage = value; }
        }

		/// <summary>
		/// The getter returns the stored type. In the setter, Main, SubProgram and UDFB are applied
		/// only when enabled, so a disallowed value leaves the current type unchanged; Action is
		/// always applied.
		/// </summary>
		public POUType K5ExecStyle
		{
			get => _programExecType;
			set
			{
				if (value == POUType.Main)
				{
					if (IsMainProgramEnabled == true)
					{
						IsMainProgram = true;
					}
				}

				if (value == POUType.SubProgram)
				{
					if (IsSubProgramEnabled == true)
					{
						IsSubProgram = true;
					}
				}

				if (value == POUType.UDFB)
				{
					if (IsUDFBEnabled == true)
					{
						IsUDFB = true;
					}
				}

				if (value == POUType.Action)
				{
					IsAction = true;
				}
			}
		}

		/// <summary>
		/// Each distinct value is announced first and then validated, so the tooltip and Add button
		/// follow every edit.
		/// </summary>
		public string ProgramName
		{
			get => _programName;
			set
			{
				if (_programName != value)
				{
					_programName = value;
					NotifyPropertyChanged(nameof(ProgramName), ProgramName);
					ValidateProgramName();
				}
			}
		}



		/// <summary>
		/// True when the project already holds a program under the current name;
		/// ValidateProgramName uses it to decide on Overwrite.
		/// </summary>
		public bool HasDuplicateProgramName
        {
            get { return _project.FindProgram(this.ProgramName) != null; }
        }

        public ProgramFactoryFlags GenerateOption { get; set; }

		public IECContainer Project => _project;

		public string ProgramDesc
		{
			get => _programDesc;
			set
			{
				if (_programDesc != value)
				{
					_programDesc = value;
					NotifyPropertyChanged(nameof(ProgramDesc), ProgramDesc);
				}
			}
		}



		/// <summary>
		/// The three enabled flags are re-announced because IsSubProgramEnabled depends on the
		/// language. If SFC is chosen while SubProgram is selected, the type moves to Main, or to
		/// UDFB when Main is disabled.
		/// </summary>
		public POULanguage ProgramLanguage
		{
			get => _programLanguage;
			set
			{
				_programLanguage = value;
				NotifyPropertyChanged(nameof(ProgramLanguage), ProgramLanguage);
				NotifyPropertyChanged(nameof(IsMainProgramEnabled), IsMainProgramEnabled);
				NotifyPropertyChanged(nameof(IsSubProgramEnabled), IsSubProgramEnabled);
				NotifyPropertyChanged(nameof(IsUDFBEnabled), IsUDFBEnabled);
				if (IsSubProgram == true && ProgramLanguage == POULanguage.SFC)
				{
					if (IsMainProgramEnabled == false)
					{
						IsUDFB = true;
					}
					else
					{
						IsMainProgram = true;
					}
				}
			}
		}

		public bool OpenVariablesEditor
		{
			get => _openVariablesEditor;
			set
			{
				if (value != _openVariablesEditor)
				{
					_openVariablesEditor = value;
					NotifyPropertyChanged(nameof(OpenVariablesEditor), OpenVariablesEditor);
				}
			}
		}

		/// <summary>
		/// Setting false or null leaves the type as it is, although notifications still fire; the
		/// selection only moves when another flag is set true.
		/// </summary>
		public bool? IsMainProgram
		{
			get => (_programExecType == POUType.Main);
			set
			{
				if (value != this.IsMainProgram)
				{
					if (value.GetValueOrDefault() == true)
					{
						_programExecType = POUType.Main;
					}
					NotifyPropertyChanged(nameof(IsAction), IsAction);
					NotifyPropertyChanged(nameof(IsSubProgram), IsSubProgram);
					NotifyPropertyChanged(nameof(IsUDFB), IsUDFB);
					NotifyPropertyChanged(nameof(IsMainProgram), IsMainProgram);
				}
			}
		}

		/// <summary>
		/// Once locked while the type is SubProgram or Action, the SFC language button is
		/// collapsed. It needs the controls created, so it is valid only after InitializeComponent.
		/// </summary>
		public bool IsExecutionTypeChangedAllowed
		{
			get => _isExecutionTypeChangedAllowed;
			private set
			{
				if (_isExecutionTypeChangedAllowed != value)
				{
					_isExecutionTypeChangedAllowed = value;
					NotifyPropertyChanged(nameof(IsExecutionTypeChangedAllowed), IsExecutionTypeChangedAllowed);
					if (value == false)
					{
						if (IsSubProgram == true || IsAction == true)
						{
							__btnSFC.Visibility = Visibility.Collapsed;
						}
					}
				}
			}
		}
		public void DisableProgramTypeChange()
		{
			this.IsExecutionTypeChangedAllowed = false;
		}

		/// <summary>
		/// The empty setter lets two-way bindings write here without effect; the value is always
		/// derived.
		/// </summary>
		public bool? IsMainProgramEnabled
		{
			get => _project.IsLibrary == false && IsAction == false;
			set { }
		}

		public bool? IsSubProgram
		{
			get => (_programExecType == POUType.SubProgram);
			set
			{
				if (value != IsSubProgram)
				{
					if (value.GetValueOrDefault() == true)
					{
						_programExecType = POUType.SubProgram;
					}

					NotifyPropertyChanged(nameof(IsAction), IsAction);
					NotifyPropertyChanged(nameof(IsMainProgram), IsMainProgram);
					NotifyPropertyChanged(nameof(IsUDFB), IsUDFB);
					NotifyPropertyChanged(nameof(IsSubProgram), IsSubProgram);
				}
			}
		}
		

		public bool IsActionEnabled
        {
            get => IsAction == true;
        }

		/// <summary>
		/// SubProgram is unavailable for actions and for SFC, matching the fallback in the
		/// ProgramLanguage setter.
		/// </summary>
		public bool? IsSubProgramEnabled
		{
			get => IsAction == false
							&& _programLanguage != POULanguage.SFC;
			set { }
		}

		public bool? IsUDFB
		{
			get => (_programExecType == POUType.UDFB);
			set
			{
				if (value != IsUDFB)
				{
					if (value.GetValueOrDefault() == true)
					{
						_programExecType = POUType.UDFB;
					}

					NotifyPropertyChanged(nameof(IsAction), IsAction);
					NotifyPropertyChanged(nameof(IsMainProgram), IsMainProgram);
					NotifyPropertyChanged(nameof(IsSubProgram), IsSubProgram);
					NotifyPropertyChanged(nameof(IsUDFB), IsUDFB);
				}
			}
		}

		public bool? IsAction
		{
			get => (_programExecType == POUType.Action);
			set
			{
				if (value != IsAction)
				{
					if (value.GetValueOrDefault() == true)
					{
						_programExecType = POUType.Action;
					}
					NotifyPropertyChanged(nameof(IsAction), IsAction);
					NotifyPropertyChanged(nameof(IsMainProgram), IsMainProgram);
					NotifyPropertyChanged(nameof(IsSubProgram), IsSubProgram);
					NotifyPropertyChanged(nameof(IsUDFB), IsUDFB);
				}
			}
		}

		public bool AddInOutVarsToUDFB
		{
			get => _addInOutVarsToUDFB;
			set
			{
				if (_addInOutVarsToUDFB != value)
				{
					_addInOutVarsToUDFB = value;
					NotifyPropertyChanged(nameof(AddInOutVarsToUDFB), AddInOutVarsToUDFB);
				}
			}
		}

		public bool? IsUDFBEnabled
		{
			get => IsAction == false;
			set { }
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// The value argument is ignored; only the property name is raised.
		/// </summary>
		private void NotifyPropertyChanged(string property, object value)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(property));
			}
		}

		#region Component Events

		private void __btnAdd_Click(object sender, RoutedEventArgs e)
		{
			// The preference is saved only when its checkbox is enabled, so a hidden or disabled
			// option never overwrites the stored choice.
			if (__cbAddInOutVars.IsEnabled)
			{
				Settings.Default.AddInOUtVarsToUDFB = AddInOutVarsToUDFB;
				Settings.Default.Save();
			}

			DialogResult = true;
            Close();
        }

        #endregion Conmponent Events

        private void OnLanguageSelected(object sender, RoutedEventArgs e)
        {
        }
    }
}
