/*
 * Presents a device module on a diagram and exposes its connection points. Connectors reads the
 * connector descriptions from the module behind the DataContext, scales their fractional offsets
 * by the control's current size and numbers their ports through PortIndex. The result is cached
 * and rebuilt only when the description collection or the actual size changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.SharedLibrary
{
    public class IntelligentDeviceView : System.Windows.Controls.Control, IDiagramModuleView, IView
    {
        static IntelligentDeviceView()
        {
            _myType = typeof(IntelligentDeviceView);
            // Points the default style key at this type so the theme style for
            // IntelligentDeviceView supplies its template.
            DefaultStyleKeyProperty.OverrideMetadata(_myType, new FrameworkPropertyMetadata(_myType));
        }
        private static readonly Type _myType;

        public Size ModuleSize { get { return new Size(this.ActualWidth, this.ActualHeight); } }

        public IEnumerable<DiagramConnector> Connectors
        {
            get
            {
                var idm = DataContext as IDiagramModuleViewModel;
                var iid = idm == null ? null : idm.Module as IIntelligentDevice;
                var cis = iid == null ? null : iid.ConnectorsInfo;
                // A null at any step gives null rather than an empty sequence. The steps are: no
                // view model, a module that is not an intelligent device, or no connector list.
                if (cis == null) return null;

                var newAW = ActualWidth;
                var newAH = ActualHeight;
                // A cache hit needs the same collection instance, not merely equal contents, plus
                // exactly the same width and height.
                if (object.ReferenceEquals(cis, _lastConnectorsInfo) && _lastAW == newAW && _lastAH == newAH)
                    return _lastConnectors;

                _lastConnectorsInfo = cis;
                _lastAW = newAW;
                _lastAH = newAH;
                // Offsets are fractions of the size: (0.5, 1) on a 200 by 80 control becomes (100,
                // 80), the bottom center. ToArray stores a fixed snapshot, and PortIndex rescans
                // cis for each connector.
                _lastConnectors = cis
                    .Select(c => new { c, pt = new Point(c.Offset.X * newAW, c.Offset.Y * newAH) })
                    .Select(a => new DiagramConnector(this, a.c.Name, PortIndex(a.c.Index, a.c.Name, cis), a.pt))
                    .ToArray();

                return _lastConnectors;
            }
        }
        /// <summary>
        /// A negative index is derived from the name: IN gives 0 and OUT gives 1. TOUT gives 2 if
        /// OUT exists, else 1. TIN gives 3 with IN and OUT, 2 with IN only, and 0 without IN. Other
        /// names keep the negative index.
        /// </summary>
        private static int PortIndex(int index, string name, IEnumerable<connectorInfo_t> connectorsInfo)
        {
            if (index >= 0) return index;
            if (name == "IN") return 0;
            if (name == "OUT") return 1;
            if (name == "TOUT")
            {
                if (connectorsInfo.FirstOrDefault(c => c.Name == "OUT") != null) return 2;
                return 1;
            }
            if (name == "TIN")
            {
                if (connectorsInfo.FirstOrDefault(c => c.Name == "IN") != null)
                {
                    if (connectorsInfo.FirstOrDefault(c => c.Name == "OUT") != null) return 3;
                    return 2;
                }
                return 0;
            }

            return index;
        }
        /// <summary>
        /// Cache key and value for Connectors. They start empty, so the first call with a connector
        /// list always builds.
        /// </summary>
        IEnumerable<connectorInfo_t> _lastConnectorsInfo;
        double _lastAW, _lastAH;
        DiagramConnector[] _lastConnectors;

        /// <summary>
        /// Explicit IView member that forwards to Visual.TransformToVisual.
        /// </summary>
        GeneralTransform IView.TransformToVisual(Visual visual) { return TransformToVisual(visual); }
    }
}
