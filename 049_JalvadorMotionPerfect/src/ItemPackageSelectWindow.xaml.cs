/*
 * Dialog for choosing a package, either to add to a project or, through the second constructor, to
 * pick another version of a package the project already contains. Both constructors build the list
 * entries while the package manager is held by BeginUse, then make the window its own data context
 * before loading the markup. Selection and version changes run UpdateState, which compares
 * versions to set the upgrade and downgrade flags and looks up the project group with the selected
 * package's Id. Filtering goes through the base class's FilterView, with IsPackageVisible and
 * SelectPackage overridden to decide which groups show and which one is selected.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public partial class ItemPackageSelectWindow :
        PackageWindowBase
    {
        #region Private Members

        /// <summary>
        /// Set only by the update constructor; when non-null the window is in update mode and
        /// several properties read from it instead of from the current selection.
        /// </summary>
        private ItemGroupPackage _packageToUpdate;
        private ItemGroupPackage _selectedPackageInProject;
        private bool _selectedPackageExistsInProject;
        private IProject _project;
        private bool _isUpgradingPackage;
        private bool _isDowngradingPackage;

        #endregion


        #region Public Properties

        public ItemGroupPackage SelectedPackageInProject
        {
            get
            {
                // In update mode this returns the package being updated, whatever the setter last
                // stored; the stored value still drives SelectedPackageExistsInProject.
                return _packageToUpdate == null ? _selectedPackageInProject : _packageToUpdate;
            }
            private set
            {
                if (_selectedPackageInProject != value)
                {
                    _selectedPackageInProject = value;
                    NotifyPropertyChanged("SelectedPackageInProject");
                }
                
                // The exists flag is true only when the project's group has exactly the selected
                // entry's version, for example both "1.2"; a project group at "1.1" leaves it
                // false.
                if(value == null)
                {
                    SelectedPackageExistsInProject = false;
                }
                else
                {
                    SelectedPackageExistsInProject =
                        SelectedPackage != null &&
                        VersionStringComparer.CompareVersions(value.VersionString, SelectedPackage.VersionString) == 0;
                }
            }
        }

        public bool SelectedPackageExistsInProject
        {
            get
            {
                return _selectedPackageExistsInProject;
            }
            private set
            {
                if (_selectedPackageExistsInProject != value)
                {
                    _selectedPackageExistsInProject = value;
                    NotifyPropertyChanged("SelectedPackageExistsInProject");
                }
            }
        }

        public bool IsUpdateMode
        {
            get { return _packageToUpdate != null; }
        }

        public bool IsUpgradingPackage
        {
            get
            {
                return _isUpgradingPackage;
            }
            private set
            {
                if (value != _isUpgradingPackage)
                {
                    _isUpgradingPackage = value;
                    NotifyPropertyChanged("IsUpgradingPackage");
                }
            }
        }

        public bool IsDowngradingPackage
        {
            get
            {
                return _isDowngradingPackage;
            }
            private set
            {
                if (value != _isDowngradingPackage)
                {
                    _isDowngradingPackage = value;
                    NotifyPropertyChanged("IsDowngradingPackage");
                }
            }
        }

        public bool NeverCheckForPackageUpdates
        {
            get
            {
                // False outside update mode; inside it, true only for the NeverUpdate action.
                return _packageToUpdate != null && _packageToUpdate.UpdateAction == ItemGroupPackage.UpdateType.NeverUpdate;
            }
            set
            {
                if (this.NeverCheckForPackageUpdates != value)
                {
                    // On a change, true stores NeverUpdate and false stores Update, so any other
                    // action set earlier is replaced by one of these two.
                    _packageToUpdate.UpdateAction = value ? ItemGroupPackage.UpdateType.NeverUpdate : ItemGroupPackage.UpdateType.Update;
                    NotifyPropertyChanged("NeverCheckForPackageUpdates");
                }
            }
        }

        public GroupsAndPackages.PackageUIEntry SelectedPackage
        {
            // Reads the current choice from the package view rather than keeping a field of its
            // own.
            get { return __packageView.SelectedPackage; }
        }

        #endregion

        #region Constructor
        public ItemPackageSelectWindow(IController controller, IProject project)
        {
            _project = project;

            // The manager is held in use only while the entries are built; the using block
            // releases it afterwards.
            using (Singleton<ItemPackageManagerImpl>.Instance.BeginUse())
            {
                // Materialised with ToList so the entries are built once while the manager is in use.
                Packages = Singleton<ItemPackageManagerImpl>.Instance.GetPackages(false).Select<ItemPackage, GroupsAndPackages.PackageUIEntry>(
                    (p) => new GroupsAndPackages.PackageUIEntry(p, controller, project)).ToList();
            }



            DataContext = this;
            InitializeComponent();
            // Runs after InitializeComponent because the list control exists only then; a null id
            // makes SelectPackage fall back to the first item.
            FilterView(__packages.ItemsSource, null);
        }

        public ItemPackageSelectWindow(ItemGroupPackage package, IController controller, IProject project)
        {
            _project = project;
            _packageToUpdate = package;

            using (Singleton<ItemPackageManagerImpl>.Instance.BeginUse())
            {
                // Lists only versions of the package being updated that the controller supports,
                // and their entries get a null project, unlike in add mode.
                Packages = (from p in Singleton<ItemPackageManagerImpl>.Instance.GetPackagesById(_packageToUpdate.Id, true)
                            where controller.SupportsPackage(p)
                            select new GroupsAndPackages.PackageUIEntry(p, controller, null)).ToList();

            }

            DataContext = this;
            InitializeComponent();

            // Preselects the first listed version so UpdateState below has a selection to compare.
            __packages.SelectedIndex = 0;

            Title = string.Format(LocalResources.StringTable.StrUpdatePackage_0_, _packageToUpdate.DecoratedDisplayName);

            // Called directly so the upgrade, downgrade and exists-in-project flags reflect the
            // preselected version.
            UpdateState();
        }

        #endregion

        #region Event Handling

        private void OnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and reports true to its
            // caller.
            DialogResult = true;
        }

        void OnPackages_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            UpdateState();
        }

        void OnPackageVersion_SelectionChanged(object sender, EventArgs e)
        {
            UpdateState();
        }

        private void UpdateState()
        {
            // For example, updating a package at "1.2" while "1.3" is selected gives a negative
            // comparison, so only IsUpgradingPackage is set; selecting "1.2" itself clears both
            // flags. Both stay false outside update mode or with nothing selected.
            this.IsUpgradingPackage =
                SelectedPackage != null &&
                _packageToUpdate != null &&
                VersionStringComparer.CompareVersions(_packageToUpdate.VersionString, SelectedPackage.VersionString) < 0;

            this.IsDowngradingPackage =
                SelectedPackage != null &&
                _packageToUpdate != null &&
                VersionStringComparer.CompareVersions(_packageToUpdate.VersionString, SelectedPackage.VersionString) > 0;

            if (SelectedPackage != null)
            {
                // Takes the first project group with the selected package's Id that is an
                // ItemGroupPackage; no match yields null, which clears the exists flag.
                SelectedPackageInProject = (from g in _project.Groups
                                            where (g as IGroupableItem).Id == SelectedPackage.Id
                                            where g is ItemGroupPackage
                                            select g).FirstOrDefault() as ItemGroupPackage;
            }
            else
                SelectedPackageInProject = null;
        }

        protected override void SelectPackage(string packageId)
        {
            if (__packages != null)
            {
                // The list items here are groups, one per package, so a match is found by the Id
                // of each group's first entry.
                Object itemToSelect = null;
                bool hasItems = __packages.Items != null && !__packages.Items.IsEmpty;
                if (hasItems && !string.IsNullOrEmpty(packageId))
                {
                    itemToSelect = __packages.Items.OfType<CollectionViewGroup>().FirstOrDefault(x => (x.Items[0] as GroupsAndPackages.PackageUIEntry).Package.Id == packageId);
                }
                // Falls back to the first group when the id is null, empty or not among the
                // visible groups, and to no selection when the list is empty.
                __packages.SelectedItem = (itemToSelect != null) ? itemToSelect : (hasItems ? __packages.Items[0] : null);
            }
        }

        protected override bool IsPackageVisible(object p)
        {
            CollectionViewGroup group = p as CollectionViewGroup;
            // Only groups are filtered; any other item is hidden.
            if (group == null)
                return false;

            GlobalItemFilterControl.Group selFilter = __filterControl.SelectedGroup;
            // The All filter turns on both user and standard packages; each specific filter turns
            // on just one kind.
            bool showUserPackages = (selFilter == GlobalItemFilterControl.Group.UserOnly || selFilter == GlobalItemFilterControl.Group.All);
            bool showStandardPackages = (selFilter == GlobalItemFilterControl.Group.StandardOnly || selFilter == GlobalItemFilterControl.Group.All);

            return IsPackageVisibleCore(group.Items.OfType<GroupsAndPackages.PackageUIEntry>(), showUserPackages, showStandardPackages);
        }

        private string GetSelectedPackageId()
        {
            if(__packages.SelectedItem != null)
            {
                // A selected group is resolved to its first entry, as SelectPackage matches groups.
                GroupsAndPackages.PackageUIEntry package = __packages.SelectedItem as GroupsAndPackages.PackageUIEntry;
                CollectionViewGroup group = __packages.SelectedItem as CollectionViewGroup;
                if (package == null && group != null && group.Items.Count > 0)
                    package = group.Items[0] as GroupsAndPackages.PackageUIEntry;
                if(package != null)
                {
                    return package.Package.Id;
                }
            }
            return null;
        }

        private void OnFilterGroupChanged(object sender, EventArgs e)
        {
            // Passes the current id so the same package stays selected if it survives the new
            // filter.
            FilterView(__packages.ItemsSource, GetSelectedPackageId());
        }

        private void OnSelectedTagsChanged(object sender, EventArgs e)
        {
            // Refilters by tags the same way, keeping the current package selected if it is still
            // visible.
            FilterView(__packages.ItemsSource, GetSelectedPackageId());
        }

        #endregion
    }
}
