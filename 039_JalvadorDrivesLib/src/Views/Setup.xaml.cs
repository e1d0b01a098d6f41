/*
 * Builds a setup view whose data context is a BasicSetupViewModel wrapping the given
 * Component_Setup model.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.DrivesLib.Models;
using Jalvador.BaseLib;
using System.Windows.Threading;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for BasicSetup.xaml
    /// </summary>
    public partial class Setup : UserControl
    {
        public Setup(Component_Setup model)
        {
            // Setting DataContext before InitializeComponent lets markup bindings resolve against
            // the view model while they are created.
            DataContext = new BasicSetupViewModel(model);
            InitializeComponent();
        }

        #region - - - - - - ViewModel Class - - - - - -

        public class BasicSetupViewModel : NotifyPropertyChangedBase
        {
            Component_Setup _model;

            public BasicSetupViewModel(Component_Setup model)
            {
                _model = model;
            }
        }
        #endregion
    }
}
