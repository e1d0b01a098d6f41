/*
 * Defines a user control whose Duplications dependency property carries a content-model
 * Duplications object. Because it is a dependency property, the value can be bound from XAML, and
 * the markup set up by InitializeComponent displays it; the control adds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EC_EXTEND_DuplicationsControl.xaml.
    /// </summary>
    public partial class EC_EXTEND_DuplicationsControl : UserControl
    {
        /// <summary>
        /// Caches the owner type that is passed to the dependency property registration.
        /// </summary>
        private static readonly System.Type _myType = typeof(EC_EXTEND_DuplicationsControl);

        public static readonly DependencyProperty DuplicationsProperty =
          DependencyProperty.Register("Duplications", typeof(EC_EXTENDContentModel.Duplications), _myType);

        public EC_EXTENDContentModel.Duplications Duplications
        {
            get { return (EC_EXTENDContentModel.Duplications)GetValue(DuplicationsProperty); }
            set { SetValue(DuplicationsProperty, value); }
        }

        public EC_EXTEND_DuplicationsControl()
        {
            InitializeComponent();
        }
    }
}
