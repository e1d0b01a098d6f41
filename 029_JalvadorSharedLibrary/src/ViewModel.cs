/*
 * Base view model that creates its view lazily on first access to View and sets itself as the
 * view's DataContext. It gives subclasses hooks for view setup, model-change events and disposal.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public class ViewModel<TView> : ErrorLogImpl, IViewModel<TView>
        where TView : FrameworkElement, IView, new()
    {
        private string _title;
        private TView _view;
        private Func<TView> _viewCreator;

        public string Title
        {
            get { return _title; }
            set
            {
                if (_title != value)
                {
                    _title = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public TView View
        {
            get
            {
                // The creator runs only while no view exists. DataContext is set before
                // InitializeView, so overrides see a view already attached to this model. View's
                // change notification is raised last.
                if (_view is null)
                {
                    _view = _viewCreator();
                    _view.DataContext = this;
                    InitializeView();
                    NotifyPropertyChanged();
                }
                return _view;
            }
        }

        IView IViewModel.View => View;

        public event EventHandler ModelChanged;

        /// <summary>
        /// Without a creator, views come from TView's parameterless constructor, which the new()
        /// constraint guarantees.
        /// </summary>
        public ViewModel(Func<TView> viewCreator = null) : base("")
        {
            _viewCreator = viewCreator ?? (() => new TView());
        }

        protected void RaiseModelChanged()
        {
            ModelChanged?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void InitializeView()
        {
        }

        #region IDisposable

        public void Dispose()
        {
            DisposeCore();
            GC.SuppressFinalize(this);
        }

        protected virtual void DisposeCore()
        {
        }

        #endregion
    }
}
