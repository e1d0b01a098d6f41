using static Jalvador.CommunicationsLibrary.ETHERCAT;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    //-------------------------------------------------------------------------------------------------------------
    /// <summary>
    /// Diagram control for the EtherCAT module diagram.
    /// </summary>
    //-------------------------------------------------------------------------------------------------------------
    public class EtherCATDiagramView : DiagramControl
    {
        /// <summary>
        /// Replaces the base wiring adorner with one that draws topology branches while diagnostics
        /// are on.
        /// </summary>
        protected override System.Windows.Documents.Adorner CreateAdorner(System.Windows.UIElement view)
        {
            // A new adorner is made for each view the base class asks for.
            return new EtherCATDiagramWiringAdorner(this, view);
        }
    }
}
