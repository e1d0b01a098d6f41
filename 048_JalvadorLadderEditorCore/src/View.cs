/*
 * Base for views: keeps the owning network view, exposes it as INetworkView, and requires visitor
 * dispatch and selection styling from subclasses. Dispose does nothing unless overridden.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.LadderEditorCore.Interfaces;

namespace Jalvador.LadderEditorCore
{
    internal abstract class View : NotifyPropertyChangedBase, IDisposable
    {
        protected NetworkView _networkView;

        public INetworkView NetworkView => _networkView;

        private bool _isSelected;

        public virtual bool IsSelected
        {
            get { return _isSelected; }
            set
            {

                // Setting an equal value is ignored; a real change notifies listeners first and
                // then restyles.
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged(nameof(IsSelected));
                    ApplySelectedStyle(IsSelected);
                }
            }
        }

        public View(NetworkView networkTopology)
        {
            _networkView = networkTopology;
        }

        internal abstract void ApplySelectedStyle(bool selected);
        
        public abstract T AcceptVisitor<T>(ICellViewVisitor<T> visitor);

        public virtual void Dispose()
        {
        }
    }
}
