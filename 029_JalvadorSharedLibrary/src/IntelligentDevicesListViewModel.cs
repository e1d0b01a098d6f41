using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// List view model of the devices of one module. Derived view models set Devices, and set it
    /// again whenever the module's device collection is replaced.
    /// </summary>
    public class IntelligentDevicesListViewModel<TView, TDevice> : ViewModel<TView>, IModuleListViewModel
        where TView : FrameworkElement, IModuleListView, new()
        where TDevice : class, IModuleControl
    {
        #region Fields

        private IEnumerable<TDevice> _devices;

        #endregion

        #region Constructors

        public IntelligentDevicesListViewModel(IModuleControl module, Func<TView> viewCreator = null)
            : base(viewCreator)
        {
            if (module == null) throw new ArgumentNullException("module");

            Module = module;
        }

        #endregion

        #region Properties

        public IModuleControl Module { get; private set; }

        /// <summary>
        /// The listed devices; null when the module has none.
        /// </summary>
        public IEnumerable<TDevice> Devices
        {
            get { return _devices; }
            set
            {
                if (_devices != value)
                {
                    _devices = value;
                    NotifyPropertyChanged(nameof(Devices));
                    NotifyPropertyChanged(nameof(IsVisible));
                }
            }
        }

        /// <summary>
        /// The list is shown when it has at least one device.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                var devices = _devices;
                return devices != null && devices.Any();
            }
        }

        IModuleListView IViewModel<IModuleListView>.View
        {
            get { return View; }
        }

        #endregion

        protected override void DisposeCore()
        {
            Devices = null;
            Module = null;
            base.DisposeCore();
        }
    }
}
