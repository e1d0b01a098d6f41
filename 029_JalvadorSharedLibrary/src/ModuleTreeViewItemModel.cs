using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// The controller tree's node of a module with intelligent devices (RTEX, EtherCAT, MS-bus):
    /// the diagram view models of its devices, built from the module's topology diagram.
    /// Expanding the node holds the diagram's update lock, collapsing releases it.
    /// </summary>
    public class ModuleTreeViewItemModel : NotifyPropertyChangedBase, IDisposable
    {
        private DiagramViewModel<DiagramControl> _diagram;
        private IDisposable _updateLock;

        public ModuleTreeViewItemModel(ControllerModule module)
        {
            ControllerModule = module;
        }

        public ControllerModule ControllerModule { get; private set; }

        private IntelligentDeviceModuleViewModel _moduleView;

        /// <summary>
        /// The view model of the module's devices, made by the module's control on first use; null
        /// when the module has no intelligent devices.
        /// </summary>
        public IntelligentDeviceModuleViewModel ModuleView
        {
            get { return _moduleView ?? (_moduleView = (ControllerModule.Control as IControllerModuleControl)?.CreateViewModel()); }
        }

        /// <summary>
        /// The view models of the module's devices; empty until the diagram is built.
        /// </summary>
        public IEnumerable<IDiagramModuleViewModel> DiagramViewModels
        {
            get { return _diagram?.Root?.Children ?? Enumerable.Empty<IDiagramModuleViewModel>(); }
        }

        /// <summary>
        /// Builds the diagram again from the module (after the module was initialized).
        /// </summary>
        public void ReInitializeDiagramViews()
        {
            ClearDiagramViews();
            _diagram = new DiagramViewModel<DiagramControl>((IModuleControl)ControllerModule.Control);
            NotifyPropertyChanged(nameof(DiagramViewModels));
        }

        /// <summary>
        /// A diagram without devices (built before the module knew them) is built again.
        /// </summary>
        public void ClearDiagramViewsNoChildren()
        {
            if (!DiagramViewModels.Any())
            {
                ReInitializeDiagramViews();
            }
        }

        public void GetModuleViewUpdateLock()
        {
            ReleaseModuleViewUpdateLock();
            _updateLock = _diagram?.GetUpdateLock();
        }

        public void ReleaseModuleViewUpdateLock()
        {
            IDisposable updateLock = _updateLock;
            _updateLock = null;
            updateLock?.Dispose();
        }

        private void ClearDiagramViews()
        {
            ReleaseModuleViewUpdateLock();
            DiagramViewModel<DiagramControl> diagram = _diagram;
            _diagram = null;
            diagram?.Dispose();
        }

        public void Dispose()
        {
            ClearDiagramViews();
            IDisposable moduleView = _moduleView as IDisposable;
            _moduleView = null;
            moduleView?.Dispose();
        }
    }
}
