/*
 * Lets the user pick one of three key types (controller, OEM or user) by mapping three boolean
 * properties onto the ProjectKeyType of the shared encryptor. The page mode, fixed at
 * construction, picks the title and description and is checked again on activation. When Loaded,
 * the page subscribes to the encryptor's changes and raises notifications for all three booleans,
 * so whichever caller changes ProjectKeyType, the view stays in sync. It unsubscribes on Unloaded.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Jalvador.CommunicationsLibrary;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageSelectEncryptionType.xaml
	/// </summary>
	public partial class PageSelectEncryptionType : ProjectEncryptWizardPage
	{
		#region Fields
		/// <summary>
		/// This is set only by the mode constructor. The parameterless constructor leaves the
		/// default, GenerateProjectKey.
		/// </summary>
		private PageMode _pageMode;
		#endregion Fields

		#region Enums
		public enum PageMode
		{
			GenerateProjectKey,
			GenerateValidationKeys,
			SetProjectKey,

		}
		#endregion Enums

		#region Public Properties

		public PageMode Mode
		{
			get
			{
				return _pageMode;
			}
		}
		#endregion Public Properties

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PageSelectEncryptionType"/> class.
		/// </summary>
		/// <param name="wiz">The wizard dialogue</param>
		/// <param name="helpTopic">The help topic ID.</param>
		public PageSelectEncryptionType(WizardDialog wiz, string helpTopic)
			: this(wiz, PageMode.GenerateProjectKey, helpTopic)
		{
		}


		/// <summary>
		/// Initializes a new instance of the <see cref="PageSelectEncryptionType"/> class.
		/// </summary>
		/// <param name="wiz">The wizard dialogue</param>
		/// <param name="mode">The page mode.</param>
		/// <param name="helpTopic">The help topic ID.</param>
		public PageSelectEncryptionType(WizardDialog wiz, PageMode mode, string helpTopic)
			: base(mode == PageMode.GenerateValidationKeys ? StringTable.TitleValidationKeysType : StringTable.StrSelectEncryptionType, mode == PageMode.GenerateValidationKeys ? StringTable.StrValidationKeysTypeDescription : (mode == PageMode.GenerateProjectKey ? StringTable.StrEncryptionTypeDescription : StringTable.StrSpecifyHowProjectKeyHasBeenGenerated), helpTopic, wiz)
		{
			// The mode-dependent title and description were already chosen in the base call.
			// GenerateValidationKeys has its own pair; the other two modes share the
			// encryption-type title but have different descriptions.
			_pageMode = mode;

			DataContext = this;
			InitializeComponent();

			// Subscribing on Loaded and removing on Unloaded keeps the handler count balanced when
			// the page is loaded more than once.
			this.Loaded += (o, e) => this.Init();
			this.Unloaded += (o, e) => this.ProjectEncryptor.PropertyChanged -= new PropertyChangedEventHandler(this.ProjectEncryptor_PropertyChanged);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PageSelectEncryptionType"/> class.
		/// </summary>
		public PageSelectEncryptionType()
		{
			InitializeComponent();
		}
		#endregion Constructor

		public override void OnActivatePage()
		{
			base.OnActivatePage();

			// In GenerateValidationKeys mode, a controller key choice is replaced by a user key
			// each time the page is shown. The other modes keep it.
			if (this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.ControllerKey)
			{
				if (this.Mode == PageMode.GenerateValidationKeys)
				{
					this.ProjectEncryptor.ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.UserKey;
				}
			}
		}

		#region Public Properties
		/// <summary>
		/// Gets a value indicating whether the current page can 
		/// move to the next page in the wizard.
		/// </summary>
		public override bool CanMoveToNextPage
		{
			get
			{
				return true;
			}
		}
		#endregion Public Properties

		#region Private Methods
		private void Init()
		{
			this.ProjectEncryptor.PropertyChanged += new PropertyChangedEventHandler(ProjectEncryptor_PropertyChanged);
			// Raises all three notifications after subscribing, so bindings read the key type
			// current at load time.
			this.NotifyPropertyChanged("IsControllerKeyEncryption");
			this.NotifyPropertyChanged("IsOemKeyEncryption");
			this.NotifyPropertyChanged("IsUserKeyEncryption");
		}

		private void ProjectEncryptor_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (string.Compare(e.PropertyName, "ProjectKeyType") == 0)
			{
				// CanMoveToNextPage is always true here, but it is still notified along with the
				// three booleans on every key type change.
				this.NotifyPropertyChanged("CanMoveToNextPage");
				this.NotifyPropertyChanged("IsUserKeyEncryption");
				this.NotifyPropertyChanged("IsOemKeyEncryption");
				this.NotifyPropertyChanged("IsControllerKeyEncryption");
			}
		}

		#endregion			
		public bool IsControllerKeyEncryption
		{
			get
			{
				return this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.ControllerKey;
			}
			set
			{
				// A false assignment is ignored, so clearing one option never changes the type.
				// Only setting another option to true does.
				if (value)
				{
					this.ProjectEncryptor.ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.ControllerKey;
				}
			}
		}

		public bool IsOemKeyEncryption
		{
			get
			{
				return this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.OemKey;
			}
			set
			{
				if (value)
				{
					this.ProjectEncryptor.ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.OemKey;
				}
			}
		}

		public bool IsUserKeyEncryption
		{
			get
			{
				return this.ProjectEncryptor.ProjectKeyType == PROJECT_ENCRYPTION.KeyType_t.UserKey;
			}
			set
			{
				if (value)
				{
					this.ProjectEncryptor.ProjectKeyType = PROJECT_ENCRYPTION.KeyType_t.UserKey;
				}
			}
		}
	}
}
