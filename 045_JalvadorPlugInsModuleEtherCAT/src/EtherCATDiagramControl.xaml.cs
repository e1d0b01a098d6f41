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
        /// Raised when the view switches between small and big device pictures.
        /// </summary>
        public event System.EventHandler BigImagesChanged;

        protected override void OnPropertyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == UseBigImagesProperty)
                BigImagesChanged?.Invoke(this, System.EventArgs.Empty);
        }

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
