/*
 * Top of the settings tree: an observable list of tabs whose own modified flag is raised by any
 * change to the list and by tabs that become modified. The flag is passed on to an optional
 * IModified parent, and ClearIsModified resets all tabs first and then the collection.
 */
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary.ToolBox.SettingsModel
{
    /// <summary>
    /// class <b>TabCollection</b> - models set of <see cref="Tab"/> instances as defined in settings file - initialized at startup with data from settings file
    /// </summary>
    public class TabCollection : ObservableCollectionEx<Tab>, IModified
    {
        private IModified _parent;
        private bool _isModified;

        /// <summary>
        /// back link to owning <see cref="ModelElementReferences"/> instance
        /// </summary>
        public IModified Parent 
        { 
          get { return _parent; }
          set {
            if (_parent != value)
            {
                _parent = value;
                NotifyPropertyChanged("Parent");
                // Attaching a parent while already modified passes the pending flag on at once, so
                // the new owner is not left thinking nothing changed.
                if (_parent != null && IsModified == true)
                    SetParentModified();
            }
          }
        }
        #region IModified MEMBERS

        public bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    NotifyPropertyChanged("IsModified");
                    // As in ElementReference, only a change to true propagates; clearing stays
                    // local.
                    if (_isModified)
                        SetParentModified();
                }
            }
        }

        protected virtual void SetParentModified()
        {
            if (Parent != null)
                Parent.IsModified = true;
        }

        #endregion

        /// <summary>
        /// Tabs are cleared before the collection itself.
        /// </summary>
        internal void ClearIsModified()
        {
            foreach (var tab in this)
                tab.ClearIsModified();
            IsModified = false;
        }

        #region ObservableCollection<Tab> Overrides

        /// <summary>
        /// Every change reported through this hook, such as adding, removing or moving a tab, marks
        /// the collection modified.
        /// </summary>
        protected override void OnCollectionChanging(NotifyCollectionChangingEventArgs e)
        {
            base.OnCollectionChanging(e);
            IsModified = true;
        }

        #endregion
    }
}
