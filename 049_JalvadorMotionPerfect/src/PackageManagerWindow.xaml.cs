/*
 * Runs a window that lists item packages as groups of versions, filtered by a group choice and
 * tags, with commands to export, email, import, update, delete and add a package to the open
 * project. The constructor takes a use reference on the package manager singleton, and Dispose
 * releases it. Every change to the list goes through Refresh: it clears the filter and the
 * selection, rebuilds Packages, reapplies FilterView with the id to reselect, then calls
 * UpdateState. UpdateState works out which project entry matches the selected package and whether
 * its version is the same, and the bound properties and command states read that result.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.GroupsAndPackages;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.MotionPerfect.Properties;
using Jalvador.MotionPerfect.Updates;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
	public partial class PackageManagerWindow : PackageWindowBase, IDisposable
	{
		public static readonly RoutedCommand Cmd_Export = new RoutedUICommand(Localizable.StrExport, "Cmd_Export", typeof(PackageManagerWindow));
		public static readonly RoutedCommand Cmd_SendViaEmail = new RoutedUICommand(Localizable.StrSendViaEmail, "Cmd_SendViaEmail", typeof(PackageManagerWindow));
		public static readonly RoutedCommand Cmd_Update = new RoutedUICommand(StringTable.StrUpdate_, "Cmd_Update", typeof(PackageManagerWindow));
		public static readonly RoutedCommand Cmd_Import = new RoutedUICommand(Localizable.StrImport, "Cmd_Import", typeof(PackageManagerWindow));
		public static readonly RoutedCommand Cmd_Delete = new RoutedUICommand(Localizable.StrDelete, "Cmd_Delete", typeof(PackageManagerWindow));
		public static readonly RoutedUICommand Cmd_AddToProject = new RoutedUICommand();
		public static readonly RoutedUICommand Cmd_Dummy = new RoutedUICommand();

		/// <summary>
		/// Owning main window; supplies the project, the controller and RunTryCatchBlock, which
		/// wraps every action that can fail.
		/// </summary>
		MainWindow _mw;
		/// <summary>
		/// Released and nulled in Dispose, so a second Dispose does nothing.
		/// </summary>
		IDisposable _packageManagerReference;
		ItemGroupPackage _selectedPackageInProject = null;
		bool _selectedPackageExistsInProject = false; // _selectedPackageInProject is the same version as SelectedPackage? 
		/// <summary>
		/// Fixed at construction: null when the main window has no project or its project is not
		/// IsProject.
		/// </summary>
		IProject _project = null;

		/// <summary>
		/// Set only by UpdateState, with null when nothing is selected or no project exists.
		/// </summary>
		public ItemGroupPackage SelectedPackageInProject
		{
			get { return _selectedPackageInProject; }
			private set
			{
				if (_selectedPackageInProject != value)
				{
					_selectedPackageInProject = value;
					NotifyPropertyChanged(nameof(SelectedPackageInProject));
				}

				// Runs even when the entry is unchanged, because the selected version can change
				// while the project entry stays the same. For example, the project holds 1.2:
				// selecting 1.2 gives true, and then picking 1.3 in the same group gives false.
				if (value == null)
					SelectedPackageExistsInProject = false;
				else
					SelectedPackageExistsInProject = SelectedPackage != null && VersionStringComparer.CompareVersions(value.VersionString, SelectedPackage.VersionString) == 0;
			}
		}

		public bool SelectedPackageExistsInProject
		{
			get { return _selectedPackageExistsInProject; }
			private set
			{
				if (_selectedPackageExistsInProject != value)
				{
					_selectedPackageExistsInProject = value;
					NotifyPropertyChanged(nameof(SelectedPackageExistsInProject));
				}
			}
		}

		/// <summary>
		/// Comes from the package view, so for a group with several versions this is the version
		/// chosen there, not simply the group's first entry.
		/// </summary>
		public PackageUIEntry SelectedPackage
		{
			get { return __packageView.SelectedPackage; }
		}

		public PackageManagerWindow(MainWindow mw)
		{
			_mw = mw;
			_packageManagerReference = Singleton<ItemPackageManagerImpl>.Instance.BeginUse(); // need for the lifetime of the window
			_project = _mw.Project != null && _mw.Project.IsProject ? _mw.Project : null;
			// Set before InitializeComponent so the XAML bindings resolve against this window as
			// they are created.
			DataContext = this;
			InitializeComponent();
			// No id is passed, so no particular package is asked to be selected.
			Refresh(null);
		}

		#region IDisposable

		public void Dispose()
		{
			if (_packageManagerReference != null)
			{
				_packageManagerReference.Dispose();
				_packageManagerReference = null;
			}
		}

		#endregion

		void UpdateState()
		{
			// Any version counts: this takes the first groupable with the same Id that is an
			// ItemGroupPackage, and the version check happens in the property setter.
			if (SelectedPackage != null && _project != null)
				SelectedPackageInProject = _project.Groupables.FirstOrDefault((g) => (g.Id == SelectedPackage.Id) && (g is ItemGroupPackage)) as ItemGroupPackage;
			else
				SelectedPackageInProject = null;
		}

		void Refresh(string selectedPackageId)
		{
			_mw.RunTryCatchBlock(() =>
			{
				// The old filter is removed before Packages is replaced; FilterView puts the
				// current filter back afterwards.
				var view = CollectionViewSource.GetDefaultView(__packages.ItemsSource); // Reset Filter!
				if (view != null)
					view.Filter = null;

				__packages.SelectedItem = null;
				var controller = _mw.Controller;
				var project = _mw.Project;
				Packages = Singleton<ItemPackageManagerImpl>.Instance.GetPackages(true).Select((p) => new PackageUIEntry(p, controller, project));
				// Reapplies the group and tag filters and asks for selectedPackageId to be
				// selected again.
				FilterView(__packages.ItemsSource, selectedPackageId);
				UpdateState();
			});
		}

		/// <summary>
		/// Rows in the list are CollectionViewGroups, so anything else is hidden. The filter group
		/// maps to flags: UserOnly accepts only user packages, StandardOnly only system ones, and
		/// All accepts both.
		/// </summary>
		protected override bool IsPackageVisible(object p)
		{
			if (!(p is CollectionViewGroup cvg))
				return false;

			var group = __filterControl.SelectedGroup;
			bool acceptUser = group == GlobalItemFilterControl.Group.UserOnly || group == GlobalItemFilterControl.Group.All;
			bool acceptSystem = group == GlobalItemFilterControl.Group.StandardOnly || group == GlobalItemFilterControl.Group.All;
			return IsPackageVisibleCore(cvg.Items.OfType<PackageUIEntry>(), acceptUser, acceptSystem);
		}

		void OnCloseClick(object sender, RoutedEventArgs e)
		{
			DialogResult = false;
		}

		void Cmd_HaveSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = __packages.SelectedItem != null;
		}

		/// <summary>
		/// Used by the commands that only make sense for packages the user created.
		/// </summary>
		void Cmd_HaveUserSelection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			var package = GetPackageFromSelection();
			e.CanExecute = package != null && package.Package.IsUserObject;
		}

		/// <summary>
		/// A group with one entry returns that entry. A group with several entries defers to the
		/// version picked in the package view. No selection, or an empty group, gives null.
		/// </summary>
		PackageUIEntry GetPackageFromSelection()
		{
			if (__packages.SelectedItem is CollectionViewGroup cvg && cvg.ItemCount > 0)
				return cvg.ItemCount == 1 ? cvg.Items[0] as PackageUIEntry : __packageView.SelectedPackage;

			return null;
		}

		void Cmd_Export_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var package = GetPackageFromSelection();

			if (package != null && package.Package.IsUserObject)
			{
				_mw.RunTryCatchBlock(() =>
				{
					bool bSendViaMail = false;
					// The parameter is parsed as a bool, so "True" sends the export by mail; null
					// or unparseable text gives a plain file export.
					if (e.Parameter != null)
					{
						if (bool.TryParse(e.Parameter.ToString(), out bool value))
							bSendViaMail = value;
					}

					ExportPackageContext.ExportToFile(_mw, package.Package, bSendViaMail);
				}, Localizable.StrError, (ex) => ex.IsCancel());
			}
		}

		void Cmd_SendViaEmail_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var package = GetPackageFromSelection();

			if (package != null && package.Package.IsUserObject)
			{
				_mw.RunTryCatchBlock(() =>
				{
					ExportPackageContext.ExportViaEmail(_mw, package.Package);
				}, Localizable.StrError, (ex) => ex.IsCancel());
			}
		}

		void ImportUserPackage()
		{
			// Refresh selects the first imported package so the user sees it. When the import
			// yields no packages, the window is left as it was.
			Singleton<ItemPackageManagerImpl>.Instance.ImportPackage(this, out List<ItemPackage> packages, out List<string> errors);
			if (packages != null && packages.Count > 0)
			{
				Refresh(packages[0].Id);
				MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.TitlePackageImportedSuccessfully, Resources["textBlockPackageUsage"], true);
			}
		}
		/// <summary>
		/// The user first picks how to update; cancelling the dialog stops here. For a file update,
		/// cancelling the file dialog returns before Refresh. For an online update, a false result
		/// from CheckForUpdate also returns. Otherwise the list is refreshed and success is
		/// reported.
		/// </summary>
		void UpdatePackages()
		{
			TaskDialog dialog = new TaskDialog();
			MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Question);
			dialog.Header = StringTable.StrUpdateSystemPackages;
			dialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
			dialog.TaskDialogButton = TaskDialogButton.Cancel;
			dialog.TaskDialogWindow.Owner = this;
			// The close button is disabled, so the dialog ends through its content or the Cancel
			// button.
			dialog.TaskDialogWindow.IsCloseButtonEnabled = false;
			var content = new UpdatePackagesAction(dialog.TaskDialogWindow, StringTable.StrPleaseSelectHowToUpdateSystemPackages);
			dialog.Content = content;
			dialog.Show();
			if (!dialog.TaskDialogWindow.DialogResult.GetValueOrDefault())
				return;

			// Holds a second use reference while the install runs.
			using (Singleton<ItemPackageManagerImpl>.Instance.BeginUse())
			{
				if (content.UserChoice == UpdatePackagesAction.Action.UpdateFromFile)
				{
					FileOpenDialog dlg = new FileOpenDialog("Export");
					dlg.Filter = string.Format(StringTable.Filter_0_1_Files, StringTable.StrPackageUpdate, ".pkg");
					if (dlg.ShowDialog().GetValueOrDefault())
						Singleton<ItemPackageManagerImpl>.Instance.InstallUpdate(dlg.FileName);
					else
						return;
				}
				else if (content.UserChoice == UpdatePackagesAction.Action.UpdateOnline)
				{
					var updater = new SystemUpdater<IPackage>(Singleton<ItemPackageManagerImpl>.Instance);
					if (!updater.CheckForUpdate(StringTable.StrUpdatesOfPackagesAreAvailable, StringTable.StrYouHaveTheLatestVersionOfPackagesInstalled, Properties.Settings.Default.URLPackageUpdateCheck, Properties.Settings.Default.URLPackageDownload, null, null, null, this))
						return;
				}

				Refresh(null);
				MPMessageBox.Show(MPMessageBox.Outlook.Information, this, StringTable.StrPackageUpdateInstalled, StringTable.StrYouHaveSuccessfullyInstalledPackageUpdates, true);
			}
		}

		void Cmd_Update_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_mw.RunTryCatchBlock(() =>
			{
				UpdatePackages();
			}, Localizable.StrError, (ex) => ex.IsCancel());
		}

		void Cmd_Import_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_mw.RunTryCatchBlock(() =>
			{
				ImportUserPackage();
			}, Localizable.StrError, (ex) => ex.IsCancel());
		}

		void Cmd_Delete_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			var package = GetPackageFromSelection();
			if (package != null && package.Package.IsUserObject)
			{
				// A group with only one version deletes it after a plain OK/Cancel question. With
				// several versions, the dialog's DeleteAll choice decides between all versions and
				// the chosen one.
				bool deleteAll = true;
				// The cast holds here: GetPackageFromSelection returned non-null, which happens
				// only when the selection is a CollectionViewGroup.
				if ((__packages.SelectedItem as CollectionViewGroup).ItemCount == 1)
				{
					var dr = MPMessageBox.Show(MPMessageBox.Outlook.Question, _mw.Window, StringTable.TitleDeletePackage, StringTable.StrAreYouSureYouWantToDeleteThisPackage, TaskDialogButton.OKCancel, TaskDialogResult.OK, true);
					if (dr != TaskDialogResult.OK)
						return;
				}
				else
				{
					TaskDialog dialog = new TaskDialog();
					MPMessageBox.SetOutlook(dialog, MPMessageBox.Outlook.Warning);
					dialog.Header = string.Format(StringTable.TitleDeletePackage_0_, package.DisplayName);
					dialog.ParentWindowHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
					dialog.TaskDialogButton = TaskDialogButton.Cancel;
					dialog.TaskDialogWindow.Owner = this;
					DeletePackageAction content = new DeletePackageAction(dialog.TaskDialogWindow, package.DisplayName, package.VersionString);
					dialog.Content = content;
					dialog.Show();
					if (!dialog.TaskDialogWindow.DialogResult.GetValueOrDefault())
						return;

					deleteAll = content.DeleteAll;
				}

				_mw.RunTryCatchBlock(() =>
				{
					// The selection is cleared first so the list does not keep pointing at the
					// entry being removed.
					__packages.SelectedItem = null;

					Singleton<ItemPackageManagerImpl>.Instance.DeletePackage(package.Package, deleteAll);
				}, Localizable.StrError, (ex) => ex.IsCancel());

				// Runs whether or not the delete succeeded. It tries to select the same id again;
				// SelectPackage falls back to the first row when that id is gone.
				Refresh(package?.Id);
			}
		}

		void Cmd_AddToProject_CanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			// Reads the main window's current project rather than the _project snapshot taken at
			// construction.
			if (_mw.Project == null || !_mw.Project.IsProject)
			{
				e.CanExecute = false;
				return;
			}

			var package = SelectedPackage;
			// Enabled when the package has no issues and the project either lacks it or holds a
			// different version string. This uses plain string inequality, not CompareVersions.
			e.CanExecute = package != null && !package.HasIssues && (SelectedPackageInProject == null || SelectedPackageInProject.VersionString != package.VersionString);
		}
		void Cmd_AddToProject_Execute(object sender, ExecutedRoutedEventArgs e)
		{
			_mw.RunTryCatchBlock(() =>
			{
				var pkg = SelectedPackage;
				if (pkg != null)
				{
					// The issues text becomes the exception message, and RunTryCatchBlock handles
					// it like any other failure.
					if (pkg.HasIssues)
						throw new ApplicationException(pkg.Issues);

					var content = new ContentControl() { ContentTemplate = TryFindResource("dtPackageAddToProjectMsg") as DataTemplate };
					content.Content = pkg;

					var dr = MPMessageBox.Show(MPSingletons.MainWindow.Window,
						(d) => 
						{ 
							d.outlook = MPMessageBox.Outlook.Question; 
							d.header = StringTable.TitleAddPackage; 
							d.content = content; 
							d.button = TaskDialogButton.OKCancel; 
						});

					if (dr != TaskDialogResult.OK)
						return;

					// A null result means nothing was added, so the entry state and the window
					// state are left untouched.
					var packageGroup = _mw.ProjectAddPackage(pkg.Package, null, false);
					if (packageGroup != null)
					{
						// The entry's state is refreshed first, then UpdateState recomputes the
						// matching project entry, which re-enables or disables Add to project.
						pkg.UpdateState(MPSingletons.MainWindow.Controller, MPSingletons.MainWindow.Project);
						_mw.DisplayPackageTooltip(packageGroup);
						UpdateState();
					}
				}
			}, (ex) => ex.IsCancel());
		}
		void OnFilterGroupChanged(object sender, EventArgs e)
		{
			// The selected group's id is passed along so the same package stays selected after
			// filtering, if it is still visible.
			FilterView(__packages.ItemsSource, GetSelectedPackageId());
		}

		void OnSelectedTagsChanged(object sender, EventArgs e)
		{
			FilterView(__packages.ItemsSource, GetSelectedPackageId());
		}

		void OnPackages_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			UpdateState();
		}

		void OnPackageVersion_SelectionChanged(object sender, EventArgs e)
		{
			UpdateState();
		}

		/// <summary>
		/// Takes the id from the group's first entry; null when nothing or a non-group is selected.
		/// </summary>
		string GetSelectedPackageId()
		{
			if (__packages.SelectedItem != null)
			{
				if (__packages.SelectedItem is CollectionViewGroup cvg)
					return (cvg.Items[0] as PackageUIEntry).Package.Id;
			}
			return null;
		}
		/// <summary>
		/// Finds the group whose first entry has packageId. If there is no match or the id is
		/// empty, it selects the first row; with no rows, it selects nothing. For example, an id
		/// removed by a delete leads to the first remaining package.
		/// </summary>
		protected override void SelectPackage(string packageId)
		{
			if (__packages != null)
			{
				object selected = null;
				var hasItems = __packages.Items != null && !__packages.Items.IsEmpty;
				if (hasItems && !string.IsNullOrEmpty(packageId))
					selected = __packages.Items.OfType<CollectionViewGroup>().FirstOrDefault((x) => (x.Items[0] as PackageUIEntry).Package.Id == packageId);

				__packages.SelectedItem = selected == null ? hasItems ? __packages.Items[0] : null : selected;
			}
		}
	}
}
