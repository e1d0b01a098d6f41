/*
 * Tree view item that builds its child item source from the project set as its DataContext. When
 * the data context changes to a project, a ProjectItemsCollectionView over the project's items and
 * groups replaces and disposes the previous view. A PropertyChanged event for ProjectItems then
 * lets bindings pick up the new view. Any context that is not a project clears the view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.SharedLibrary
{
    public partial class ProjectTreeView : TreeViewItem, INotifyPropertyChanged
    {
        private IDisposable _itemsSource;

        public ProjectTreeView()
        {
            // The handler is attached before InitializeComponent, so a data context assigned
            // during initialization is also handled.
            DataContextChanged += OnDataContextChanged;
            InitializeComponent();
        }

        #region binding

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs("ProjectItems"));
            }
        }

        public object ProjectItems
        {
            get
            {
                return _itemsSource;
            }
            private set
            {
                if (_itemsSource != value)
                {
                    if (_itemsSource != null)
                        _itemsSource.Dispose();
                    // Only IDisposable values are kept; any other value is stored as null, so a
                    // view must implement IDisposable to be exposed.
                    _itemsSource = value as IDisposable;

                    NotifyPropertyChanged();
                }
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var project = DataContext as IProject;
            if (project != null)
                this.ProjectItems = new ProjectItemsCollectionView(project.Items, project.Groups);
            else
                this.ProjectItems = null;
        }
        #endregion
    }
}
