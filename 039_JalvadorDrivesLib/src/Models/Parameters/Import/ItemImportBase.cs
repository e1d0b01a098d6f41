/*
 * Abstract base for nodes in an import tree, where subclasses supply Import and Apply and the node
 * itself serves as the ITreeModel a tree control reads. HasChanges flows upward: when a child's
 * HasChanges notification reaches OnChildPropertyChanged, the parent recomputes its own flag, and
 * that raises a notification for its own parent in turn.
 */
using Aga.Controls.Tree;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Jalvador.DrivesLib.Models.Parameters.Export;
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    public abstract class ItemImportBase : ItemSelectionBase<ItemImportBase>, ITreeModel
    {
        private bool _importDataNotCompatible;
        private bool _hasChanges;

        public abstract void Import(IDataImport dataImport);

		public abstract void Apply();

		#region Properties

		public bool ImportDataNotCompatible
        {
            get { return _importDataNotCompatible; }
            set
            {
                // Notifying only on a real change keeps repeated assignments from raising extra
                // events.
                if (_importDataNotCompatible != value)
                {
                    _importDataNotCompatible = value;
                    OnImportDataNotCompatibleChanged();
                    NotifyPropertyChanged("ImportDataNotCompatible");
                }
            }
        }

        protected virtual void OnImportDataNotCompatibleChanged()
        {

        }
        #endregion

        protected override void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "HasChanges")
            {
                var child = sender as ItemImportBase;
                if (child != null)
                {
                    // A child turning true makes the parent true at once, with no scan needed.
                    if (child.HasChanges)
                        HasChanges = child.HasChanges;
                    else
                    {
                        // A child turning false does not prove the parent is clean. For example,
                        // with children A=true and B=true, if B turns false the scan still finds
                        // A, so the parent stays true.
                        var changes = false;

                        foreach (var childItem in Children)
                        {
                            // The cast throws if any child is not an ItemImportBase.
                            if (((ItemImportBase)childItem).HasChanges)
                            {
                                changes = true;
                                break;
                            }
                        }

                        HasChanges = changes;
                    }
                }
            }
            base.OnChildPropertyChanged(sender, e);
        }

        #region Tree data methods

        /// <summary>
        /// The parent argument is ignored, so every request returns this node's own children.
        /// </summary>
        public IEnumerable GetChildren(object parent)
        {
            return Children;
        }

        public bool HasChildren(object parent)
        {
            return Children != null && Children.Any();
        }
        #endregion

        public bool WasExpanded { get; set; }

        public bool HasChanges
        {
            get { return _hasChanges; }
            protected set
            {
                if (_hasChanges != value)
                {
                    _hasChanges = value;
                    NotifyPropertyChanged("HasChanges");
                }
            }
        }
    }
}
