/*
 * Renders a controller module on a diagram and exposes its connector points in the control's own
 * coordinates. Connector definitions come from the module geometry reached through the
 * DataContext, where offsets are fractions of the module's size. Connectors scales them by the
 * current rendered size and caches the array until either the definition array or the size
 * changes.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
  public class InternalModuleDiagramView : Control, IDiagramModuleView
  {
    #region Constructors

    static InternalModuleDiagramView()
    {
      // The default style key makes the theme style for this type supply the template.
      DefaultStyleKeyProperty.OverrideMetadata(typeof(InternalModuleDiagramView), new FrameworkPropertyMetadata(typeof(InternalModuleDiagramView)));
    }

    #endregion Constructors

    #region Private Attributes

    private IEnumerable<connectorInfo_t> _lastConnectorsInfo;
    private double _lastAW;
    private double _lastAH;
    private DiagramConnector[] _lastConnectors;

    #endregion Private Attributes

    #region Non - Dependency Properties

    public Size ModuleSize
    {
      // Actual sizes are zero until the control has been laid out.
      get { return new Size(this.ActualWidth, this.ActualHeight); }
    }
    public IEnumerable<DiagramConnector> Connectors
    {
      get
      {
        IDiagramModuleViewModel viewModel = this.DataContext as IDiagramModuleViewModel;
        IControllerModuleControl control = viewModel == null ? null : viewModel.Module as IControllerModuleControl;
        connectorInfo_t[] connectorsInfo = control == null || control.Module == null || control.Module.StaticData == null || control.Module.StaticData.Geometry == null ? null : control.Module.StaticData.Geometry.Connectors;
        // Any missing link from the view model down to the geometry yields null rather than an
        // empty list.
        if (connectorsInfo == null) return null;
        double newAW = this.ActualWidth;
        double newAH = this.ActualHeight;
        // The cache is keyed on the array reference and the exact sizes, so a new array with equal
        // content still forces a rebuild.
        if (connectorsInfo == _lastConnectorsInfo && _lastAW == newAW && _lastAH == newAH)
          return _lastConnectors;
        _lastConnectorsInfo = connectorsInfo;
        _lastAW = newAW;
        _lastAH = newAH;
        // Example: offset (0.5, 1.0) on a 200 by 80 module gives the point (100, 80).
        _lastConnectors = connectorsInfo.Select(c => new { c, pt = new Point(c.Offset.X * newAW, c.Offset.Y * newAH) }).Select(a => new DiagramConnector(this, a.c.Name, a.c.Index, a.pt)).ToArray();
        return _lastConnectors;
      }
    }

    #endregion Non - Dependency Properties

    #region IDiagramModule Members

    GeneralTransform IView.TransformToVisual(Visual visual)
    {
      return this.TransformToVisual(visual);
    }

    #endregion IDiagramModule Members

  }

}
