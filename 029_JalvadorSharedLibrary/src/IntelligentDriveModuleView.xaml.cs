/*
 * A WPF control for a drive module with buttons that toggle diagram image size, reinitialize the
 * module or clear its errors. Each device action gets the module from the clicked element's
 * IntelligentDriveModuleViewModel DataContext. It then runs the call on a background thread
 * through CancelableOperation, wrapped in the main window's try/catch helper. The control also
 * saves and restores the height ratio between its diagram row and details row as an XML attribute.
 */
using System;
using System.Xml.Linq;

using System.Windows;
using System.Windows.Controls;

using Jalvador.CommunicationsLibrary;
using System.Linq;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for IntelligentDriveModuleView.xaml
    /// </summary>
    public partial class IntelligentDriveModuleView : UserControl, IView, IXmlSerializable
    {
        private const string s_keyDiagramToDetailsRatio = "DiagramToDetailsRatio";

        public IntelligentDriveModuleView()
        {
            InitializeComponent();

            // Call these binding lines after InitializeComponent() so that they'll override settings from the XAML.
            this.SetBinding(DiagramControl.UseBigImagesProperty, "DiagramViewModel.UseBigImages");
        }

        void SizeButton_Clicked(object sender, RoutedEventArgs e)
        {
            // The constructor binds this flag to DiagramViewModel.UseBigImages, so flipping it
            // here changes the diagram's image size.
            DiagramControl.SetUseBigImages(this, !DiagramControl.GetUseBigImages(this));
            AdjustDiagramHeight();
        }

        private void ReInitializeDrives_Clicked(object sender, RoutedEventArgs e)
        {
            // If the sender is not a FrameworkElement, or its DataContext is not the drive view
            // model, module stays null and the click does nothing.
            IControllerModuleControl module = (sender as FrameworkElement)?.DataContext is IntelligentDriveModuleViewModel vm ? vm.Control : null;
            if (module == null)
                return;

            MPSingletons.MainWindow.RunTryCatchBlock(() => 
                    CancelableOperation.ExecuteInThread((oc) => module.Initialize(true, true, oc), new SimpleCommunicationsContext()));
        }

        private void GridSplitterDiagram_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            AdjustDiagramHeight();
        }

        private void AdjustDiagramHeight()
        {
        }

        #region IXmlSerializable implementation

        public void FromXml(XElement element)
        {
            double val = element.GetAttributeValueOrDefault(s_keyDiagramToDetailsRatio, 1.0);       // default to 1.0 ("half and half")
            // Only ratios strictly between 0 and 1000 are applied; any other value leaves the XAML
            // row heights as they are.
            if (val > 0 && val < 1000)
            {
                // Star sizing splits the space by ratio, so a value of 2.0 gives the diagram 2*
                // against 1* for details, which is two thirds of the height.
                __rdDiagram.Height = new GridLength(val, GridUnitType.Star);
                __rdDetails.Height = new GridLength(1, GridUnitType.Star);
            }
        }

        public XElement ToXml(string elementName)
        {
            // Divides the rendered pixel heights, so rows of 300 and 150 pixels save 2, which
            // FromXml restores as 2* to 1*.
            return new XElement(elementName,
                new XAttribute(s_keyDiagramToDetailsRatio, __rdDiagram.ActualHeight / __rdDetails.ActualHeight));
        }

        #endregion

        private void OnClearErrorsClick(object sender, RoutedEventArgs e)
        {
            IControllerModuleControl module = (sender as FrameworkElement)?.DataContext is IntelligentDriveModuleViewModel vm ? vm.Control : null;
            if (module == null)
                return;

            MPSingletons.MainWindow.RunTryCatchBlock(() => 
                {
                    // If diagnostics are running, clearing errors alone is not enough; the error counters are reset too.
                    bool resetErrorCounters = module.IsDiagnosticsEnabled;
                    CancelableOperation.ExecuteInThread((oc) =>
                    {
                        if (resetErrorCounters)
                            module.ResetErrorCounters(true, oc);
                        else
                        {
                            CancelableOperation.Progress.LogMessage("Clearing errors...");
                            module.ClearErrors(true);
                        }
                    }, new SimpleCommunicationsContext());
                });
        }
    }
}
