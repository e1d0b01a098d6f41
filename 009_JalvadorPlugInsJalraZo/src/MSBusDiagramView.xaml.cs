/*
 * Code-behind for the MSBus diagram view. A click on a state element takes the State_e held in
 * that element's DataContext and asks the view model's module control to switch to it. The call
 * runs inside the main window's try/catch wrapper.
 */
using System.Windows.Media;
using System.Windows;

namespace Jalvador.PlugIns.JalraZo
{
    using static Jalvador.CommunicationsLibrary.MS_BUS;
    using Jalvador.SharedLibrary;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for MSBusDiagramView.xaml
    /// </summary>
    public partial class MSBusDiagramView : SharedLibrary.IDiagramView
    {
        public MSBusDiagramView()
        {
            InitializeComponent();
        }

        void StateSelected_Click(object obj, RoutedEventArgs e)
        {
            // Works only when the view is bound to an MSBusDiagramViewModel.
            if (!(DataContext is MSBusDiagramViewModel viewModel)) { return; }

            // The clicked element must carry a State_e as its DataContext.
            if (!(obj is FrameworkElement m) || !(m.DataContext is State_e)) { return; }

            var newState = (State_e)m.DataContext;

            // Errors raised while changing state are handled by the main window wrapper.
            MPSingletons.MainWindow.RunTryCatchBlock(
                () => viewModel.ModuleControl.SetNewState(newState));
        }

        GeneralTransform SharedLibrary.IView.TransformToVisual(Visual visual)
        {
            return TransformToVisual(visual);
        }
    }
}
