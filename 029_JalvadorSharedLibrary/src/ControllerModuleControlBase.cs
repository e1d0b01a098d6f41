using System;
using System.Collections.Generic;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base for the controls of controller modules (the cards in the controller's slots). The
    /// module's devices are its Children and the intelligent axes found on them are Axes; derived
    /// controls fill both from InitializeCore. On the diagram a module is shown by an
    /// <see cref="InternalModuleViewModel"/>.
    /// </summary>
    public abstract class ControllerModuleControlBase<TDevice, TAxis> : ModuleControlBase<TDevice>, IControllerModuleControl
        where TDevice : class, IIntelligentDevice
        where TAxis : class, IIntelligentAxis
    {
        #region Fields

        private IEnumerable<TAxis> _axes;

        #endregion

        #region Constructors

        /// <summary>
        /// A controller module is a root of the module tree, so it has no parent module.
        /// </summary>
        protected ControllerModuleControlBase(ControllerModule module)
            : base(null)
        {
            if (module == null) throw new ArgumentNullException("module");

            Module = module;
        }

        #endregion

        #region IControllerModuleControl

        public ControllerModule Module { get; private set; }

        /// <summary>
        /// Setting a new set raises a change notification; the old set is not disposed, since the
        /// axes are children of the devices.
        /// </summary>
        public IEnumerable<TAxis> Axes
        {
            get { return _axes; }
            protected set
            {
                if (_axes != value)
                {
                    _axes = value;
                    NotifyPropertyChanged(nameof(Axes));
                }
            }
        }

        IEnumerable<IIntelligentAxis> IControllerModuleControl.Axes
        {
            get { return _axes != null ? _axes.Cast<IIntelligentAxis>() : null; }
        }

        public abstract IntelligentDeviceModuleViewModel CreateViewModel();

        public abstract bool CanModifySTARTUP { get; }

        public abstract string RestartActionDisplayName { get; }

        public abstract string RestartInActionText { get; }

        #endregion

        public override IDiagramModuleViewModel CreateDiagramViewModel(IDiagramViewModel diagramViewModel)
        {
            return new InternalModuleViewModel(diagramViewModel, Module);
        }

        protected override void DisposeCore()
        {
            base.DisposeCore();
            Axes = null;
        }
    }
}
