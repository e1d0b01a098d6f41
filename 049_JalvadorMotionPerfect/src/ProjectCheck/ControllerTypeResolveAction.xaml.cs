namespace Jalvador.MotionPerfect.ProjectCheck
{
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Controls;
	using Pelrorix.Windows.Controls;
	using Jalvador.MotionPerfect.LocalResources;
	using Jalvador.SharedLibrary;

	/// <summary>
	/// Interaction logic for ControllerTypeResolveAction.xaml
	/// </summary>
	public partial class ControllerTypeResolveAction : UserControl, INotifyPropertyChanged
	{
		private bool _dontShowThisWarningAgain;

		private readonly TaskDialogWindow _parentWindow;

		/// <summary>
		/// Initializes a new instance of the <see cref="ControllerTypeResolveAction" /> class.
		/// </summary>
		/// <param name="parentWindow">The parent window.</param>
		/// <param name="controller">The controller.</param>
		/// <param name="project">The project being loaded.</param>
		public ControllerTypeResolveAction(TaskDialogWindow parentWindow, Controller controller, Project project)
		{
			this.Controller = controller;
			this.Project = project;
			// Controller and Project are assigned and the DataContext set before
			// InitializeComponent, so bindings see their values on first load.
			this.DataContext = this;
			this.InitializeComponent();
			// Assigned after InitializeComponent. The click handlers read it only when clicked, so
			// it is set by then.
			_parentWindow = parentWindow;

			__buttonChangeProject.Click += delegate
				{
					this.UserChoice = Action.ChangeProject;
					_parentWindow.DialogResult = true;
					_parentWindow.Close();
				};
			__buttonModifyProject.Click += delegate
				{
					this.UserChoice = Action.ModifyProject;
					_parentWindow.DialogResult = true;
					_parentWindow.Close();
				};
			// Cancel leaves UserChoice at its default, ChangeProject. Callers must check for a
			// false DialogResult before reading UserChoice.
			__buttonCancel.Click += delegate
				{
					_parentWindow.DialogResult = false;
					_parentWindow.Close();
				};
		}

		/// <summary>
		/// ChangeProject is the first member and therefore the default value of UserChoice.
		/// </summary>
		public enum Action
		{
			ChangeProject,
			ModifyProject,
		}

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Gets a value indicating whether [dont show this warning again].
		/// </summary>
		/// <value><c>true</c> if [dont show this warning again]; otherwise, <c>false</c>.</value>
		public bool DontShowThisWarningAgain
		{
			get
			{
				return _dontShowThisWarningAgain;
			}
			set
			{
				// Notifies only on a real change, so a two-way binding does not echo the same
				// value back.
				if (value != _dontShowThisWarningAgain)
				{
					_dontShowThisWarningAgain = value;
					NotifyPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Gets the controller.
		/// </summary>
		/// <value>The controller.</value>
		public Controller Controller { get; private set; }

		/// <summary>
		/// Gets the project.
		/// </summary>
		/// <value>The project.</value>
		public Project Project { get; private set; }

		/// <summary>
		/// Gets the user choice.
		/// </summary>
		/// <value>The user choice.</value>
		public Action UserChoice { get; private set; }

		private void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		/// <summary>
		/// Shows a one-off hint under the checkbox when it is ticked. StaysOpen is false, so the
		/// tooltip closes once the user clicks elsewhere, and no reference to it is kept.
		/// </summary>
		private void CheckBox_Checked(object sender, RoutedEventArgs e)
		{
			var uiElt = sender as UIElement;
			if (uiElt != null)
			{
				var tooltip = new ToolTip()
						{
						Content = Jalvador.SharedLibrary.Properties.Localizable.StrYouCanReenableThisOptionFromSettingsPageLater,
						PlacementTarget = uiElt,
						Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
						IsOpen = true,
						StaysOpen = false,
						};
			}
		}

	}
}
