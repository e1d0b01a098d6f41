/*
 * Wraps an embedded password control that shares the wizard's encryptor and decides whether the
 * page may advance. The page re-raises that control's CanMoveToNextPage changes. On Next, it
 * copies the typed password into the encryptor unless the built-in encryption group is used, and
 * it proceeds only if the encryptor then holds a non-empty password.
 */
using System.ComponentModel;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageSetPassword.xaml
	/// </summary>
	public partial class PageSetPassword : ProjectEncryptWizardPage
	{
		private bool _forceHiddenEncryptionGroupMode;

		public bool ForceHiddenEncryptionGroupMode
		{
			get
			{
				return _forceHiddenEncryptionGroupMode;
			}
		}

		public PageSetPassword()
		{
			InitializeComponent();
		}

		public PageSetPassword(WizardDialog wiz, string title, string description, string helpTopic, bool forceHiddenEncryptionGroupMode = false)
			: base(title, description, helpTopic, wiz)
		{
			_forceHiddenEncryptionGroupMode = forceHiddenEncryptionGroupMode;
			if (_forceHiddenEncryptionGroupMode)
			{
				// UpdateState on the project page assigns this property on every call, so a later
				// call there replaces this Hidden value.
				this.ProjectEncryptor.EncryptionGroupMode = DataFieldMode.Hidden;
			}

			DataContext = this;
			InitializeComponent();

			// The control receives the encryptor before the page subscribes to the control's
			// changes.
			this.__SetPasswordControl.Encryptor = this.ProjectEncryptor;
			this.__SetPasswordControl.PropertyChanged += new PropertyChangedEventHandler(this.OnSetPasswordControl_PropertyChanged);
		}

		private void OnSetPasswordControl_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "CanMoveToNextPage")
			{
				this.NotifyPropertyChanged("CanMoveToNextPage");
			}
		}

		public override bool CanMoveToNextPage
		{
			get
			{
				return this.__SetPasswordControl.CanMoveToNextPage;
			}
		}

		public override void OnActivatePage()
		{
			base.OnActivatePage();
			// The group is revalidated on each activation, since earlier pages may have changed
			// the group mode or the marked items.
			this.ProjectEncryptor.ValidateEncryptionGroup();
			this.NotifyPropertyChanged("CanMoveToNextPage");
		}

		public override bool OnNextPage()
		{
			// With the built-in group, the password already in the encryptor is kept, and the
			// control's text is not copied.
			if (!this.ProjectEncryptor.UseBuiltInEncryptionGroup)
			{
				this.ProjectEncryptor.Password = this.__SetPasswordControl.Password;
			}

			// A null or empty password blocks moving on, whichever source it came from.
			return !string.IsNullOrEmpty(this.ProjectEncryptor.Password);
		}

		public override void OnResetPage()
		{
		}
	}
}
