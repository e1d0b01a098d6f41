/*
 * Base window for package lists that builds tag categories from the packages and filters a
 * collection view with them. Setting Packages rebuilds the categories. FilterView installs the
 * derived class's IsPackageVisible override as the view filter, then calls the SelectPackage hook.
 * Derived classes can call IsPackageVisibleCore to apply the origin and tag rules.
 */
using System; 

using Jalvador.BaseLib;
using Jalvador.MotionPerfect.GroupsAndPackages;
using Jalvador.CommunicationsLibrary;
using Jalvador.Themes;
using Jalvador.SharedLibrary;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace Jalvador.MotionPerfect
{
	public class PackageWindowBase : TWindow, INotifyPropertyChanged, IHelp
	{
		/// <summary>
		/// Category tags are kept uppercase, one per distinct name, and their IsSelected state
		/// drives tag filtering.
		/// </summary>
		private ObservableCollection<Tag> _categories = new ObservableCollection<Tag>();
		private IEnumerable<PackageUIEntry> _packages;

		#region IHelp Members

		public string HelpKeyword
		{
			get { return "MotionPerfect/Packages"; }
		}

		#endregion

		public IEnumerable<Tag> Categories
		{
			get { return _categories; }
		}

		public IEnumerable<PackageUIEntry> Packages
		{
			get
			{
				return _packages;
			}
			protected set
			{
				// Categories are rebuilt only when a different collection instance is assigned.
				// Any earlier category selections are lost.
				if (_packages != value)
				{
					_packages = value;
					NotifyPropertyChanged("Packages");
					FillCategories();
				}
			}
		}

		/// <summary>
		/// Collects each non-blank tag, uppercased, once. For example, tags "io" and "IO" give one
		/// category "IO".
		/// </summary>
		protected void FillCategories()
		{
			_categories.Clear();
			foreach (var item in _packages)
			{
				if(item.Tags != null)
				{
					foreach (var tag in item.Tags)
					{
						string ti = tag.ToUpper();
						if(!string.IsNullOrWhiteSpace(ti))
						{
							if (_categories.FirstOrDefault(t => t.DisplayName == ti) == null)
							{
								_categories.Add(new Tag(ti));
							}
						}
					}
				}
			}
		}

		#region PropertyChanged

		/// <summary>Occurs when a property value changes.</summary>
		public event PropertyChangedEventHandler PropertyChanged;

		protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion

		/// <summary>
		/// Tests a group of entries. With only one origin shown, the group must contain at least
		/// one entry of that origin. With neither origin shown, neither test fails. Then at least
		/// one entry must carry every selected tag, compared without regard to case.
		/// </summary>
		protected bool IsPackageVisibleCore(IEnumerable<PackageUIEntry> col, bool showUser, bool showStandard)
		{
			if (col == null)
				return false;

			// When both origins are shown, the origin filter is skipped.
			if (showUser && showStandard)
			{
			}
			else
			{
				bool hasUserPackage = false;
				bool hasStandardPackage = false;
				foreach (var p in col)
				{
					if (p.Package.IsUserObject)
						hasUserPackage = true;
					else
						hasStandardPackage = true;
				}

				if (showStandard && !hasStandardPackage)
					return false;

				if (showUser && !hasUserPackage)
					return false;
			}
			if (_categories.Count == 0)
				return true;

			// This query is deferred, so each use re-reads the current IsSelected flags.
			var selectedTags = _categories.Where(t => t.IsSelected);
			if (selectedTags == null || !selectedTags.Any())
				return true;

			bool visible = false;
			foreach (var p in col)
			{
				if (p.Tags != null)
				{
					// all tags must match 
					bool tagsVisible = true;
					foreach (var selectedTag in selectedTags)
					{
						if (!p.Tags.Any(t => string.Compare(t, selectedTag.DisplayName, true) == 0))
						{
							tagsVisible = false;
							break;
						}
					}
					if (tagsVisible)
						visible = true;
					if (visible)
						break;
				}
			}
			return visible;
		}

		/// <summary>
		/// Refresh re-evaluates every item against the filter. The package is selected after
		/// filtering, so the hook sees the filtered view.
		/// </summary>
		protected void FilterView(object source, string selectedPackageId)
		{
			var view = System.Windows.Data.CollectionViewSource.GetDefaultView(source);
			if (view != null)
			{
				view.Filter = null;
				view.Filter = IsPackageVisible;
				view.Refresh();
				SelectPackage(selectedPackageId);
			}
		}

		/// <summary>
		/// Hook for derived windows; does nothing here.
		/// </summary>
		protected virtual void SelectPackage(String packageId)
		{
		}

		/// <summary>
		/// Filter callback for derived windows to override; here every item passes.
		/// </summary>
		protected virtual bool IsPackageVisible(object p)
		{
			return true;
		}
	}
}
