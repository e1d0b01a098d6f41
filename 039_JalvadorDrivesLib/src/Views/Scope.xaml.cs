/*
 * Builds a scope view whose data context is a ScopeViewModel wrapping the given Component_Scope
 * model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Jalvador.DrivesLib.Models;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Views
{
    /// <summary>
    /// Interaction logic for Scope.xaml
    /// </summary>
    public partial class Scope : UserControl
    {
        public Scope(Component_Scope model)
        {
            // DataContext is assigned before InitializeComponent, so bindings created while
            // loading the markup already resolve against the view model.
            DataContext = new ScopeViewModel(model);
            InitializeComponent();
        }  

        #region - - - - - - ViewModel Class - - - - - -

        public class ScopeViewModel : NotifyPropertyChangedBase
        {
            Component_Scope _model;

            public ScopeViewModel(Component_Scope model)
            {
                _model = model;
            }
        }
        #endregion
    }
}
