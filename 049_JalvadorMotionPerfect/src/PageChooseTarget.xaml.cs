using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageChooseTarget.xaml
	/// </summary>
	public partial class PageChooseTarget : ProjectEncryptWizardPage
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PageChooseTarget"/> class.
		/// </summary>
		/// <param name="wiz">The wizard dialogue</param>
		/// <param name="helpTopic">The help topic ID.</param>
		public PageChooseTarget(WizardDialog wiz, string helpTopic)
			: base(StringTable.StrSelectWhereToStoreEncryptedProject, StringTable.StrEncryptDescription, helpTopic, wiz)
		{
			DataContext = this;
			// Subscribed for the page's lifetime with no matching unsubscribe, so the Next button
			// tracks destination path changes.
			this.ProjectEncryptor.PropertyChanged += new PropertyChangedEventHandler(enc_PropertyChanged);

			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PageChooseTarget"/> class.
		/// </summary>
		public PageChooseTarget()
		{
			InitializeComponent();
		}

		#endregion Constructor

		#region Internals
		void enc_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "DestinationProjectPath")
			{
				this.NotifyPropertyChanged("CanMoveToNextPage");
			}
		}

		#endregion Internals

		#region Public Properties

		/// <summary>
		/// Gets a value indicating whether the current page can 
		/// move to the next page in the wizard.
		/// </summary>
		public override bool CanMoveToNextPage
		{
			get
			{
				// Next requires a destination that differs from the source, compared without
				// regard to case so paths differing only in letter case count as the same.
				return ((!string.IsNullOrEmpty(this.ProjectEncryptor.DestinationProjectPath)) && (string.Compare(this.ProjectEncryptor.DestinationProjectPath, this.ProjectEncryptor.SourceProjectPath, true) != 0));
			}
		}

		/// <summary>
		/// Makes checks and returns a value regarding the ability for the wizard 
		/// to move to the next page.
		/// </summary>
		/// <returns>True if the wizard can move to the next page and false if not</returns>
		public override bool OnNextPage()
		{
			// Encryption runs here, when the Next button labelled Encrypt is pressed, and the page
			// always reports success.
			this.ProjectEncryptor.EncryptProject();
			return true;
		}

		/// <summary>
		/// Gets a string specifying the next pages button text.
		/// </summary>
		public override string NextButtonText
		{
			get
			{
				return StringTable.StrEncrypt;
			}
			set
			{
			}
		}

		#endregion Public Properties

		#region Private Methods

		private void ValidateDestinationProject(object sender, ProjectValidationEventArgs e)
		{
			// Each check adds its own blocking issue, so all problems are reported together rather
			// than stopping at the first.
			if (string.Compare(e.Project.FileName, this.ProjectEncryptor.SourceProjectPath, true) == 0)
			{
				e.AddIssue(StringTable.StrSelectDifferentDestinationProject, true);
			}

			// Also refuses the project that is open in the main window, only when that window
			// actually holds a project.
			if (this.ProjectEncryptor.MainWindow.Project.IsProject && string.Compare(this.ProjectEncryptor.MainWindow.Project.FileName, e.Project.FileName, true) == 0)
			{
				e.AddIssue(StringTable.StrNotPossibleToOverwriteProject, true);
			}

			string controllerName = string.Empty;
			if (e.Project.IsLoadedOnController(out controllerName))
			{
				if (string.IsNullOrEmpty(controllerName))
				{
					e.AddIssue(StringTable.StrProjectIsLoadedOnAController, true);
				}
				else
				{
					e.AddIssue(string.Format(StringTable.StrProjectIsLoadedOnAController_0_, controllerName), true);
				}
			}
		}

		private void __btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			FolderCleanupMode cleanupMethod = FolderCleanupMode.WipeOut;
			// cleanupMethod starts as WipeOut, but the browse call's out argument replaces it,
			// and it is stored only when a path was chosen.
			string projectPath = this.BrowseForProjectPath(this, false, this.ProjectEncryptor.DestinationProjectPath, out cleanupMethod, this.ValidateDestinationProject);
			if (!string.IsNullOrEmpty(projectPath))
			{
				this.ProjectEncryptor.DestinationProjectPath = projectPath;
				this.ProjectEncryptor.FolderCleanupMode = cleanupMethod;
			}
		}
		#endregion Private Methods
	}
}
