using System;
using System.Collections.Generic;
using System.Windows;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// View model of a module's topology diagram. Its Root is the view model the module itself
    /// creates for the diagram; the Root builds the view models of the children below it.
    /// </summary>
    public class DiagramViewModel<TView> : ViewModelWithPeriodicUpdate<TView>, IDiagramViewModel
        where TView : FrameworkElement, IDiagramView, new()
    {
        #region Fields

        private bool _useBigImages;
        private IDiagramModuleViewModel _root;

        #endregion

        #region Constructors

        public DiagramViewModel(IModuleControl module, Func<TView> viewCreator = null)
            : base(viewCreator)
        {
            if (module == null) throw new ArgumentNullException("module");

            _root = module.CreateDiagramViewModel(this);
        }

        #endregion

        #region IDiagramViewModel

        public bool UseBigImages
        {
            get { return _useBigImages; }
            set
            {
                if (_useBigImages != value)
                {
                    _useBigImages = value;
                    NotifyPropertyChanged(nameof(UseBigImages));
                }
            }
        }

        public IDiagramModuleViewModel Root
        {
            get { return _root; }
        }

        /// <summary>
        /// The root as a one-item list (empty without a root), for an ItemsControl.
        /// </summary>
        public IEnumerable<IDiagramModuleViewModel> RootAsItemsSource
        {
            get { return _root == null ? new IDiagramModuleViewModel[0] : new[] { _root }; }
        }

        IDiagramView IViewModel<IDiagramView>.View
        {
            get { return View; }
        }

        #endregion

        #region IPeriodicUpdate implementation

        public override IDisposable GetUpdateLock()
        {
            var locks = new List<IDisposable>();
            locks.Add(base.GetUpdateLock());
            if (_root is IPeriodicUpdate pu)
                locks.Add(pu.GetUpdateLock());
            return new UpdateLockHelper.MultiLock(locks);
        }

        protected override void SyncUpdateCore(bool fullUpdate, ICommunicationsContext context)
        {
            if (_root is IPeriodicUpdate pu)
                pu.SyncUpdate(fullUpdate, context);
        }

        #endregion

        protected override void DisposeCore()
        {
            base.DisposeCore();

            // The root was created here, so it is disposed here (it disposes its children).
            _root?.Dispose();
            _root = null;
        }
    }
}
