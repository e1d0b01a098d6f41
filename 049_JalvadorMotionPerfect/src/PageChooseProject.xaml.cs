/*
 * Builds the wizard page's list of project entries from the source project: entries that belong to
 * no group come first, then one GroupEntry per project group, ordered by SortId. UpdateState is
 * the hub. It rebuilds the list when asked, picks the encryption-group mode, and refreshes
 * CanMoveToNextPage and the header image. It runs from the constructor, on every page activation,
 * after a new project is browsed to, and whenever an entry reports a MarkForEncryption or
 * IsSelected change. The per-row and bulk click handlers only change entry flags and rely on that
 * change event to bring the page state up to date.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Interaction logic for PageChooseProject.xaml
	/// </summary>
	public partial class PageChooseProject : ProjectEncryptWizardPage
	{
		#region Fields

		// ITEMS LIST
		private IEnumerable<ProgramEntry> _items;
		/// <summary>
		/// While true, UpdateEncryptHeaderCheckBox returns early. The bulk handlers set it so the
		/// header image is computed once after the loop rather than on every flag change.
		/// </summary>
		private bool _disableNotifications;
		#endregion Fields

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="PageChooseProject"/> class.
		/// </summary>
		/// <param name="wiz">The wizard dialogue</param>
		/// <param name="helpTopic">The help topic ID.</param>
		public PageChooseProject(WizardDialog wiz, string helpTopic)
			: base(StringTable.StrSelectAProjectToEncrypt, StringTable.StrSelectProjectToEncryptDescription, helpTopic, wiz)
		{
			DataContext = this;
			// The handler is added on Loaded and removed on Unloaded, so entry events reach this
			// page only while it is in the visual tree.
			this.Loaded += (o, e) => this.ProjectEncryptor.RegisterProjectItemEventHandler(this.prog_PropertyChanged);
			this.Unloaded += (o, e) => this.ProjectEncryptor.UnregisterProjectItemEventHandler(this.prog_PropertyChanged);

			InitializeComponent();

			// Loads the items at construction, before the page is first shown. OnActivatePage
			// reloads them again.
			this.UpdateState(true);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PageChooseProject"/> class.
		/// </summary>
		public PageChooseProject()
		{
			// This constructor does no wiring: it sets no DataContext, registers no entry handler
			// and loads no items.
			InitializeComponent();
		}

		private void prog_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Other property names are ignored. Only changes to these two flags can affect the
			// next-page rule, the group mode or the header image.
			if (e.PropertyName == "MarkForEncryption" || e.PropertyName == "IsSelected")
			{
				this.UpdateState(false);
			}
		}

		#endregion Constructor

		#region Public Properties

		/// <summary>
		/// Gets the available programs and groups.
		/// </summary>		
		public IEnumerable<ProgramEntry> Items => _items;
		#endregion Public Properties
		#region Public Methods

		/// <summary>
		/// With reloadItems false, the existing list is kept and only the derived state is
		/// recomputed, which is the cheap path used for each entry change.
		/// </summary>
		public void UpdateState(bool reloadItems)
		{
			if (reloadItems)
			{
				if (_items != null)
				{
					// Old entries that implement IDisposable are disposed before the list is
					// replaced.
					foreach (IDisposable item in _items.OfType<IDisposable>())
					{
						item.Dispose();
					}

					_items = null;
				}

				List<ProgramEntry> items = new List<ProgramEntry>();

				// If there is no source project, or it is not a project, _items stays null after
				// the reload. CanMoveToNextPage then returns false and the bulk handlers do
				// nothing.
				if (ProjectEncryptor.SourceProject != null && ProjectEncryptor.SourceProject.IsProject)
				{
					// Grouped programs are left out here; they appear only inside their
					// GroupEntry, which is built from the full Entries collection.
					items.AddRange(ProjectEncryptor.Entries.Where(p => ((IGroupableItem)p.Program).Group == null));

					// Add groups
					items.AddRange(((IGroupManager)ProjectEncryptor.SourceProject).Groups.OrderBy(g => g.SortId).Select(g => new GroupEntry(g, ProjectEncryptor.Entries)));
					_items = items;

					NotifyPropertyChanged("Items");
				}
			}

			// Mode escalates in order: Hidden by default, Editable when a key exists without
			// confirmation or when the multi-password setting is on, and Required if any marked
			// item needs a group. Later steps override earlier ones.
			DataFieldMode groupMode = DataFieldMode.Hidden;
			// The key is looked up under the fixed name "JALVADOR" in the registry built for the
			// main window's controller.
			var projectKey = new Jalvador.SharedLibrary.ProjectKeyRegistry(ProjectEncryptor.MainWindow.Controller).GetKey("JALVADOR");
			if (projectKey != null && !projectKey.RequireConfirmation)
			{
				groupMode = DataFieldMode.Editable;
			}

			if (Settings.Default.EnableMultiPasswordEncryption)
			{
				groupMode = DataFieldMode.Editable;
			}

			ProjectEncryptor.EncryptionGroupMode = groupMode;
			// Only top-level items are checked, so a group entry counts through its own
			// NeedsEncryptionGroup and MarkForEncryption values.
			if (this._items != null)
			{
				foreach (var p in this._items)
				{
					if (p.NeedsEncryptionGroup && p.MarkForEncryption)
					{
						ProjectEncryptor.EncryptionGroupMode = DataFieldMode.Required;
						break;
					}
				}
			}

			this.NotifyPropertyChanged("CanMoveToNextPage");
			this.UpdateEncryptHeaderCheckBox();
		}

		public override bool CanMoveToNextPage
		{
			get
			{
				if (this._items == null)
				{
					return false;
				}

				if (this.ProjectEncryptor.SourceProject == null)
				{
					return false;
				}

				if (!this.ProjectEncryptor.SourceProject.IsProject)
				{
					return false;
				}

				// This means at least one top-level entry must be marked. For example, a project
				// whose entries are all kept or removed cannot move on.
				if (this._items.Count(e => e.MarkForEncryption) <= 0)
				{
					return false;
				}

				return true;
			}
		}

		public override void OnActivatePage()
		{
			base.OnActivatePage();
			this.UpdateState(true);
		}


		/// <summary>
		/// Passed to the browse dialog as a validation callback. A non-empty message from
		/// ValidateProject becomes an issue on the chosen project.
		/// </summary>
		private void ProjectHasEncryptedItems(object sender, ProjectValidationEventArgs e)
		{
			string issue = this.ProjectEncryptor.ValidateProject(e.Project);
			if (!string.IsNullOrEmpty(issue))
			{
				e.AddIssue(issue, true);
			}
		}


		#endregion Public Methods

		#region Private Methods

		private void __btnBrowse_Click(object sender, RoutedEventArgs e)
		{
			FolderCleanupMode cleanupMethod;
			// The cleanup mode returned here is not used on this page. A null or empty path,
			// meaning nothing was chosen, leaves the current project unchanged.
			string projectPath = this.BrowseForProjectPath(this, true, this.ProjectEncryptor.SourceProjectPath, out cleanupMethod, this.ProjectHasEncryptedItems);
			if (!string.IsNullOrEmpty(projectPath))
			{
				this.ProjectEncryptor.SourceProjectPath = projectPath;
				this.UpdateState(true);
			}
		}

		private void OnEncryptClick(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				// The clicked element's DataContext is expected to be the row's ProgramEntry. Any
				// other context makes the click do nothing.
				ProgramEntry programEntry = element.DataContext as ProgramEntry;
				if (programEntry != null)
				{
					// Entries that cannot be marked are left fully untouched, not even selected.
					if (programEntry.CanBeMarkedForEncryption)
					{
						programEntry.IsSelected = true;
						programEntry.MarkForEncryption = true;
					}
				}
			}
		}

		private void OnKeepClick(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				ProgramEntry programEntry = element.DataContext as ProgramEntry;
				if (programEntry != null)
				{
					programEntry.IsSelected = true;
					programEntry.MarkForEncryption = false;
				}
			}
		}

		private void OnRemoveClick(object sender, RoutedEventArgs e)
		{
			FrameworkElement element = sender as FrameworkElement;
			if (element != null)
			{
				ProgramEntry programEntry = element.DataContext as ProgramEntry;
				if (programEntry != null)
				{
					programEntry.MarkForEncryption = false;
					programEntry.IsSelected = false;
				}
			}
		}

		private void OnEncryptAllClick(object sender, RoutedEventArgs e)
		{
			if (_items != null)
			{
				bool oldState = _disableNotifications;
				_disableNotifications = true;
				foreach (ProgramEntry programEntry in _items)
				{
					// Each flag is cleared and then set, so every entry passes through a change
					// instead of being assigned its current value. Entries that cannot be
					// encrypted still end up selected.
					if (programEntry.CanBeMarkedForEncryption)
					{
						programEntry.MarkForEncryption = false;
						programEntry.IsSelected = false;

						programEntry.IsSelected = true;
						programEntry.MarkForEncryption = true;
					}
					else
					{
						programEntry.IsSelected = false;
						programEntry.IsSelected = true;
					}
				}

				_disableNotifications = oldState;
				this.UpdateEncryptHeaderCheckBox();
			}
		}

		private void OnKeepAllClick(object sender, RoutedEventArgs e)
		{
			if (_items != null)
			{
				bool oldState = _disableNotifications;
				_disableNotifications = true;
				foreach (ProgramEntry programEntry in _items)
				{
					// Each entry ends selected and unmarked. The intermediate true-then-false
					// steps make both flags pass through a change.
					programEntry.IsSelected = false;

					programEntry.IsSelected = true;
					programEntry.MarkForEncryption = true;
					programEntry.MarkForEncryption = false;
				}

				_disableNotifications = oldState;
				this.UpdateEncryptHeaderCheckBox();
			}
		}

		private void OnRemoveAllClick(object sender, RoutedEventArgs e)
		{
			if (_items != null)
			{
				bool oldState = _disableNotifications;
				_disableNotifications = true;
				foreach (ProgramEntry programEntry in _items)
				{
					programEntry.MarkForEncryption = false;
					programEntry.IsSelected = false;
				}

				_disableNotifications = oldState;
				UpdateEncryptHeaderCheckBox();
			}
		}

		private void UpdateEncryptHeaderCheckBox()
		{
			if (_items != null)
			{
				if (_disableNotifications)
				{
					return;
				}

				if (__commonAction != null && _items != null)
				{
					// The image choice has a set priority. If any entry is marked, the image is
					// Encrypted. If none is marked and none is selected, it is Deleted. Otherwise
					// it is Kept.
					bool hasItemsMarkedForEncryption = _items.FirstOrDefault(e => e.MarkForEncryption) != null;
					bool allowAllForDeletion = _items.FirstOrDefault(e => e.IsSelected) == null;
					if (hasItemsMarkedForEncryption)
					{
						__commonAction.Content = TryFindResource("ImageEncrypted");
					}
					else if (allowAllForDeletion)
					{
						__commonAction.Content = TryFindResource("ImageDeleted");
					}
					else
					{
						__commonAction.Content = TryFindResource("ImageKept");
					}
				}
			}
		}
		#endregion Private Methods
	}
}
