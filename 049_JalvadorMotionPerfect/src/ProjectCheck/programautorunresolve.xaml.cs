namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System;
	using System.ComponentModel;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows;
	using System.Windows.Controls;
	using Jalvador.MotionPerfect;
	using Jalvador.MotionPerfect.LocalResources;
	using Jalvador.SharedLibrary;
	using Jalvador.SharedLibrary.XSD;
	using Jalvador.Themes;

	/// <summary>
	/// Dialog used to resolve differences in autorunProcess between a controller and
	/// a program to be synch'ed
	/// </summary>
	public partial class ProgramAutorunResolve : TWindow, INotifyPropertyChanged, IDataErrorInfo, Jalvador.SharedLibrary.IHelp
	{

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Controller_Tree";
            }
        }

		#region Definitions
        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion

        #region Validation and Error Handling
        string IDataErrorInfo.Error
        {
            get
            {
                // WPF treats any non-empty string as an error, so a null ValueError has to become
                // an empty string here.
                return this.ValueError ?? string.Empty;
            }
        }

        /// <summary>
        /// Queried for "StartupProcess" because the combo binding sets ValidatesOnDataErrors; the
        /// OK button's trigger watches the resulting Validation.HasError.
        /// </summary>
        string IDataErrorInfo.this[string itemName]
        {
            get
            {
                switch (itemName)
                {
                    case "StartupProcess":
                        return this.ValueError ?? string.Empty;

                    default:
                        break;
                }
                return string.Empty;
            }
        }
        #endregion

        /// <summary>
        /// Backing field for ComboItems property.
        /// </summary>
        private ProcessAffinityItem[] _comboItems;
        /// <summary>
        /// Collection of processes that can be autorun.
        /// </summary>
        /// <remarks>
        /// This is an array of objects, which is bound to the drop-down list of process numbers in
        /// the resolution dialog.
        /// </remarks>
        public IEnumerable<ProcessAffinityItem> ComboItems
        {
            get
            {
                return _comboItems;
            }
        }

		/// <summary>
		/// Reference to controller object for which the program and the particular items
		/// belong.
		/// </summary>
		public Controller Controller { get; private set; }

        /// <summary>
        /// Selected process number; -65535 if project should just use controller value
        /// </summary>
        public int StartupProcess
        {
            get { return (int)GetValue(StartupProcessProperty); }
            set { SetValue(StartupProcessProperty, value); }
        }
        public static readonly DependencyProperty StartupProcessProperty =
            DependencyProperty.Register("StartupProcess", typeof(int), typeof(ProgramAutorunResolve), new FrameworkPropertyMetadata(OnStartupProcessChanged));

        /// <summary>
        /// Yields 0 whenever IsAutorun is false, either for the -65535 sentinel or for an
        /// out-of-range number. A selection of -1 passes through unchanged.
        /// </summary>
        public int AutorunProcess
        {
            get { return IsAutorun ? StartupProcess : 0; }
        }

        public bool IsAutorun
        {
            get
            {
                // Is autorun if not the use-local value (-65535) and a valid selection
                return (StartupProcess != -65535 &&
                    IsValidSelection(StartupProcess));
            }
        }

        /// <summary>
        /// Autorun process number of the value that the Controller pane has
        /// </summary>
        private int _controllerProcess;
        /// <summary>
        /// Autorun process number of the value that the Project pane has
        /// </summary>
        private int _projectProcess;

        /// <summary>
        /// StartupProcess is a dependency property, so this callback raises PropertyChanged for the
        /// two Match flags; without it the DataTriggers on the Use buttons would never re-evaluate
        /// their enabled state.
        /// </summary>
        private static void OnStartupProcessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
            (d as ProgramAutorunResolve).NotifyPropertyChanged("MatchesControllerProcess");
            (d as ProgramAutorunResolve).NotifyPropertyChanged("MatchesProjectProcess");
		}

        /// <summary>
        /// True if matches the value in the controller array.
        /// </summary>
		public bool MatchesControllerProcess
		{
            get { return _controllerProcess == this.StartupProcess; }
        }
        
        /// <summary>
        /// True if matches the value in the project array.
        /// </summary>
		public bool MatchesProjectProcess
		{
            get { return _projectProcess == this.StartupProcess; }
        }

		/// <summary>
		/// Determine if given process number is on the list of valid choices
		/// </summary>
		/// <param name="process"></param>
		/// <returns></returns>
		private bool IsValidSelection(int process)
        {
            // Accepts -1, the -65535 sentinel, and FirstProcessIndex up to but not including
            // FirstProcessIndex + MaxProcesses. For example, with 5 and 10 the accepted range is
            // 5..14.
            return (process == -1 ||
                process == -65535 ||
                (process >= this.Controller.StaticData.Programs.FirstProcessIndex &&
                process < (this.Controller.StaticData.Programs.FirstProcessIndex +
                this.Controller.StaticData.Programs.MaxProcesses)));
        }
            
		/// <summary>
		/// Initializes a new instance of the <see cref="ProgramAutorunResolve" /> class.
		/// </summary>
		/// <param name="ctrl">The controller.</param>
		/// <param name="program">The program.</param>
		/// <param name="selectProjectValue">Value passed to determine which value should be
		/// used, value from the local project (project) or from the value in the controller
		/// (controller).  The literal true refers to the value in the project.  The literal
		/// false refers to the value in the controller, and null indicates that the next
		/// available process number is selected.</param>
        /// <exception cref="System.ArgumentNullException">Thrown if ctrl is null.</exception>
		public ProgramAutorunResolve(Controller ctrl, IRunnableItem program, bool? selectProjectValue)
		{
            IRunnableItem controllerProgram = program.RemoteState as IRunnableItem;

			if (ctrl == null)
				throw new ArgumentNullException("ctrl");

            this.Controller = ctrl;
            _controllerProcess = controllerProgram.AutorunProcess;
            _projectProcess = program.AutorunProcess;

            // Set before InitializeComponent so the XAML bindings resolve against this window as
            // they are created.
            this.DataContext = this;

            // ******* Setup for Processors *************
            // Create collection and update based upon state of the controller
			_comboItems = ProcessAffinityItem.GenerateProcessList(this.Controller.StaticData.Programs, StringTable.StrNoAutorun);

            // Determine startup process for next available process if selectProjectValue not specified
            if (selectProjectValue == null)
            {
                // Starts from FirstProcessIndex and takes the highest ProcessNum in the list that
                // no other program already uses. For example, if FirstProcessIndex is 2, the list
                // goes up to 9 and 9 is in use, startup is 8.
                int startup = this.Controller.StaticData.Programs.FirstProcessIndex;
                foreach (var item in _comboItems)
                {
                    UpdateComboListItem(item);
                    if (!item.IsUsed && startup < item.ProcessNum)
                        startup = item.ProcessNum;
                }
                StartupProcess = startup;
            }
            else
            {
                // Only reached with a non-null value: true picks the project number, false picks
                // the controller number.
                StartupProcess = selectProjectValue.GetValueOrDefault() ? _projectProcess : _controllerProcess;
            }

			// Runs after StartupProcess is chosen, so the combo binding starts with that value
			// already in place.
			InitializeComponent();

            // A number that is not in the list is shown as its plain numeric text.
            __ControllerValue.Text = GetProcessName(_controllerProcess);
            __ProjectValue.Text = GetProcessName(_projectProcess);
            this.__ProgramName.Text = program.RemoteState.DisplayName;

            // Hidden rather than Collapsed keeps the grid rows and columns the same size whichever
            // side is not autorun.
            if (!program.IsAutorun)
            {
                this.__ProjectValue.Visibility = System.Windows.Visibility.Hidden;
                this.__BtnUseProjectValue.Visibility = System.Windows.Visibility.Hidden;
            }
            if (!controllerProgram.IsAutorun)
            {
                this.__ControllerValue.Visibility = System.Windows.Visibility.Hidden;
                this.__BtnUseControllerValue.Visibility = System.Windows.Visibility.Hidden;
            }

            // Raising StartupProcess once the window is loaded makes the binding query
            // IDataErrorInfo again, so an initial value that is out of range or already in use
            // shows its error and disables OK from the start.
            this.Loaded += (sender, args) =>
            {
                this.HideCloseButton();
                this.ValidateProcessNumber();
            };
		}

        /// <summary>
        /// Get process name from comboItem based on process number
        /// </summary>
        /// <param name="processNumber">Process number</param>
        /// <returns>Process name as string</returns>
        private string GetProcessName(int processNumber)
        {
            ProcessAffinityItem selection = _comboItems.FirstOrDefault(ci => { return ci.ProcessNum == processNumber; });
            return (selection != null) ? selection.FriendlyName : processNumber.ToString();
        }

        /// <summary>
        /// Handle Use Project Value button Click
        /// </summary>
        private void OnUseProjectValue(object sender, RoutedEventArgs e)
        {
            this.StartupProcess = _projectProcess;
        }

        /// <summary>
        /// Handle Use Controller Value button Click
        /// </summary>
        private void OnUseControllerValue(object sender, RoutedEventArgs e)
        {
            this.StartupProcess = _controllerProcess;
        }

        /// <summary>
        /// Marks an item as used when another program on the controller already autoruns on that
        /// number. Numbers of zero or below, and the controller's own current value for this
        /// program, are never marked, so the program's existing slot stays selectable.
        /// </summary>
        private void UpdateComboListItem(ProcessAffinityItem pai)
        {
			// Should make modifications to RemoteStateCollection so property access is given
			// through some method other than the View
            string programName = null;
            foreach (RemoteStateBase rs in this.Controller.RemoteStates)
            {
                ProgramRemoteState prs = rs as ProgramRemoteState;
                if ((prs != null) && (prs.AutorunProcess == pai.ProcessNum) && (pai.ProcessNum > 0)
                      && (prs.AutorunProcess != _controllerProcess))
                {
                    programName = prs.ItemName;
                    break;
                }
            }
            pai.IsUsed = (programName != null);
            pai.ProgramName = programName;
        }

        /// <summary>
        /// Called when the drop-down is opened on the process number combo list.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDropDownOpened(object sender, EventArgs e)
        {
            // Usage is recomputed each time the list opens, because the controller's remote states
            // may have changed since the last look.
            foreach(ProcessAffinityItem pai in _comboItems)
            {
                UpdateComboListItem(pai);
            }
        }

        /// <summary>
        /// Called when the selection has changed in the process number combo box.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSelectionChnaged(Object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ComboBox).SelectedValue != null)
            {
                if (e.AddedItems != null && e.AddedItems.Count > 0)
                {
                    foreach (ProcessAffinityItem pai in _comboItems)
                    {
                        UpdateComboListItem(pai);
                    }
                }
            }
        }

        /// <summary>
        /// Dismisses dialog with true, can only be called when value is valid
        /// </summary>
		private void ButtonOk_Click(Object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

        /// <summary>
        /// Walk items to determine if selected value has any error
        /// </summary>
        private void ValidateProcessNumber()
        {
            this.NotifyPropertyChanged("StartupProcess");
        }

        /// <summary>
        /// Returns null when the selection is acceptable. The range check runs first, then the
        /// in-use check, which uses the same exclusions as UpdateComboListItem so the drop-down
        /// markers and the error agree.
        /// </summary>
        public string ValueError
        {
            get
            {
                if (!IsValidSelection(StartupProcess))
                    return StringTable.StrValueNotSelected;
                foreach (RemoteStateBase rs in this.Controller.RemoteStates)
                {
                    ProgramRemoteState prs = rs as ProgramRemoteState;
                    if ((prs != null) && (prs.AutorunProcess == StartupProcess) && (StartupProcess > 0)
                        && (prs.AutorunProcess != _controllerProcess))
                            return StringTable.StrProcessNumberAlreadyInUse;
                }
                return null;
            }
        }        
    }
}
