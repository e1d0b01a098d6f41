/*
 * Base window for project template lists. Setting Templates rebuilds uppercase tag categories.
 * FilterView installs the derived class's IsTemplateVisible override as the view filter. When
 * asked, it then calls the DeferredSelectFirst hook. IsTemplateVisibleCore applies the origin and
 * selected-tag rules to a single template.
 */
using System;

using Jalvador.BaseLib;
using Jalvador.MotionPerfect.Templates;
using Jalvador.Themes;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
	public class TemplatesWindowBase : TWindow, INotifyPropertyChanged, IHelp
	{
		private ObservableCollection<Tag> _categories = new ObservableCollection<Tag>();
		private IEnumerable<ProjectTemplate> _templates;
		/// <summary>
		/// Derived windows can override this keyword.
		/// </summary>
		public virtual string HelpKeyword { get { return nameof(MotionPerfect); } }

		public IEnumerable<ProjectTemplate> Templates
		{
			get
			{
				return _templates;
			}
			// Categories are rebuilt only when a different collection instance is assigned.
			protected set
			{
				if (_templates != value)
				{
					_templates = value;
					NotifyPropertyChanged("Templates");
					FillCategories();
				}
			}
		}

		public IEnumerable<Tag> Categories
		{
			get { return _categories; }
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
		/// A null source is ignored. With autoSelection set, the hook runs after the refresh, so it
		/// sees the filtered items.
		/// </summary>
		protected void FilterView(object source, bool autoSelection)
		{
			if (source != null)
			{
				var view = System.Windows.Data.CollectionViewSource.GetDefaultView(source);
				if (view != null)
				{
					view.Filter = null;
					view.Filter = IsTemplateVisible;
					view.Refresh();
					if (autoSelection)
						DeferredSelectFirst();
				}
			}
		}
		
		/// <summary>
		/// Keeps each non-blank tag, uppercased, once, so "demo" and "Demo" give one "DEMO"
		/// category.
		/// </summary>
		protected void FillCategories()
		{
			_categories.Clear();
			foreach (var item in _templates)
			{
				if (item.Tags != null)
				{
					foreach (var tag in item.Tags)
					{
						string ti = tag.ToUpper();
						if (!string.IsNullOrWhiteSpace(ti))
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

		protected virtual bool IsTemplateVisible( object p)
		{
			return true;
		}

		/// <summary>
		/// Hook that does nothing here.
		/// </summary>
		protected virtual void DeferredSelectFirst()
		{
		}

		/// <summary>
		/// With showUser false, user templates are hidden. With showInstalled false, non-user
		/// templates are hidden. The template must then carry every selected tag, compared without
		/// regard to case. No categories or no selection lets the template pass.
		/// </summary>
		protected bool IsTemplateVisibleCore(ProjectTemplate template, bool showUser, bool showInstalled)
		{
			if (template == null)
				return false;
			if (!showUser && template.IsUserObject)
				return false;

			if (!showInstalled && !template.IsUserObject)
				return false;

			if (_categories.Count == 0)
				return true;

			var selectedTags = _categories.Where(t => t.IsSelected);
			if (selectedTags == null || !selectedTags.Any())
				return true;

			// a template without tags cannot match the selection
			if (template.Tags == null || !template.Tags.Any())
				return false;

			// template must have all the selected tags
			foreach (Tag selectedTag in selectedTags)
			{
				if (template.Tags.FirstOrDefault(t => string.Compare(t, selectedTag.DisplayName, true) == 0) == null)
					return false;
			}
			return true;
		}
	}
}
