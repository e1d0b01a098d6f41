using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary.Global
{
	/// <summary>
	/// Group for the global variables that the Unified API can reach (API symbols). It shows in the
	/// project while at least one global variable has an API access other than none.
	/// </summary>
	public class UnifiedAPIAccessGroup : NotifyPropertyChangedBase, IItemGroup, IDisposable
	{
		private UnifiedAPIAccessGroup(IProject project, GlobalDataManager manager)
		{
			_project = project;
			_manager = manager;
			_project.AddGroup(this);
			// Variables added, removed or changed change IsVisible.
			if (_manager != null)
				_manager.PropertyChanged += OnManagerPropertyChanged;
			if (_project.Items is INotifyCollectionChanged notifyer)
				notifyer.CollectionChanged += OnItemsCollectionChanged;
		}

		private void OnManagerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(IsVisible));
		}

		private void OnItemsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			NotifyPropertyChanged(nameof(IsVisible));
		}

		public void Dispose()
		{
			if (_manager != null)
				_manager.PropertyChanged -= OnManagerPropertyChanged;
			if (_project?.Items is INotifyCollectionChanged notifyer)
				notifyer.CollectionChanged -= OnItemsCollectionChanged;
			_project = null;
			_manager = null;
		}

		/// <summary>
		/// Finds the API symbols group of the project or creates it; a project without a group
		/// collection gets none.
		/// </summary>
		public static IItemGroup GetOrCreate(IProject project, GlobalDataManager manager)
		{
			if (project == null || project.Groups == null) return null;
			IItemGroup group = project.Groups.FirstOrDefault(g => g.Id == GUID_Group);
			if (group != null) return group;
			// The constructor adds the group to the project itself.
			return new UnifiedAPIAccessGroup(project, manager);
		}

		/// <summary>
		/// After the user confirms, sets the API access of every global variable to none.
		/// </summary>
		public static void DisableUAPIConfig(IMainWindow mw, IItemGroup group)
		{
			var manager = (group as UnifiedAPIAccessGroup)?._manager ?? mw?.Project?.GlobalData;
			if (manager == null || manager.IsReadOnly)
				return;
			if (MPMessageBox.Show(MPMessageBox.Outlook.Warning, mw?.Window, (GlobalGroupsResources.Cmd_UnifiedAPIAccessDisable as System.Windows.Input.RoutedUICommand)?.Text,
					Localizable.StrThisWillResetAllUnifiedAPIRelatedConfigurationInYourProject_AreYouSureYouWantToContinue_)
				!= Pelrorix.Windows.Controls.TaskDialogResult.Yes)
				return;
			using (var editor = manager.CreateVariableEditor())
			{
				foreach (var variable in manager.Variables.Where(v => v.APIAccess != apiaccess_t.none).ToList())
					editor.ChangeUnifiedAPIAccess(variable, apiaccess_t.none);
			}
		}

		#region Implementation of IItemGroup

		public IGroupManager Manager { get { return _project; } }

		/// <summary>
		/// The id is fixed, and assignments to it are ignored.
		/// </summary>
		public string Id { get { return GUID_Group; } set { } }

		public int SortId { get { return -90; } }

		public string Type { get { return "Group"; } }

		public bool CanBeModified { get { return false; } }

		public bool CanBeDeleted { get { return false; } }

		public bool CanBeRenamed { get { return false; } }

		public string DisplayName { get { return "API Symbols"; } }

		public string DecoratedDisplayName { get { return DisplayName; } }

		public IItemGroup Group
		{
			get { return _group; }
			set
			{
				if (_group != value)
				{
					_group = value;
					NotifyPropertyChanged(nameof(Group));
				}
			}
		}

		public bool IsSupportedBy(IController controller, out string errorMessage)
		{
			errorMessage = string.Empty;
			return true;
		}

		public void LoadContent()
		{
		}

		public void LoadFromXml(System.Xml.XmlElement xmlItem)
		{
		}

		public void SaveAsXml(System.Xml.XmlWriter sw)
		{
		}

		public bool SupportsItemsOfType(IProjectItemDescriptor descriptor)
		{
			return false;
		}

		public void OnItemMoved(IGroupableItem item, bool removed)
		{
		}

		/// <summary>
		/// The variables stay in the global variables; the group lists no items of its own.
		/// </summary>
		public IEnumerable<IGroupableItem> Items { get { return null; } }

		public bool IsVisible
		{
			get { return _manager != null && _manager.Variables.Any(v => v.APIAccess != apiaccess_t.none); }
		}

		public string FullName
		{
			get { return (Group == null) ? DisplayName : $"{Group.FullName}/{DisplayName}"; }
		}

		#endregion

		private const string GUID_Group = "4AE5F1DC-653A-43BD-A3A0-20041CF7407D";
		private IProject _project;
		private GlobalDataManager _manager;
		private IItemGroup _group;
	}
}
