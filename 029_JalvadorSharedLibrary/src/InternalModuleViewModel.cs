/*
 * View model for an internal controller module on a diagram. It passes the module's control to the
 * base class, together with a factory for a view that carries a mount-panel tooltip. It then looks
 * up small and big mount images by the controller's product id. Each image load has its own try
 * block, so a failure is logged as a warning and leaves only that key null.
 */
using System;
using System.CodeDom.Compiler;
using System.Windows;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
  public class InternalModuleViewModel : DiagramModuleViewModel<InternalModuleDiagramView>
  {
    #region Constructors

    public InternalModuleViewModel(IDiagramViewModel diagramViewModel, ControllerModule module)
      : base(diagramViewModel, module == null ? null : module.Control, () => new InternalModuleDiagramView { ToolTip = Application.Current.FindResource(new ComponentResourceKey(typeof(ModuleMountPanel), "ModuleMountPanelToolTip")) })
    {
      int productId = module.Controller.ProductId;
      try { this.SmallImageKey = ParameterRepository.LoadControllerMountImage(productId, false); }
      catch (Exception ex) { Logger.LogMessage(LogMessageType.Warning, ex.Message, ex); }
      try { this.BigImageKey = ParameterRepository.LoadControllerMountImage(productId, true); }
      catch (Exception ex) { Logger.LogMessage(LogMessageType.Warning, ex.Message, ex); }
    }

    #endregion Constructors

    #region Bindable Properties

    public ResourceKey SmallImageKey { get; private set; }
    public ResourceKey BigImageKey { get; private set; }

    #endregion Bindable Properties

  }

}
