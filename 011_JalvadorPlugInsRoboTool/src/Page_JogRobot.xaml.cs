/*
 * A WPF user control page that exposes a bool IsReadOnly dependency property, defaulting to false,
 * and hands the creation of its button-area content to the __JogControl element declared in its
 * markup.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Interaction logic for Page_JogRobot.xaml
    /// </summary>
    public partial class Page_JogRobot : UserControl, IButtonAreaContent
    {
        #region IsReadOnly Dependency Property

        /// <summary>
        ///     Gets the IsReadOnly property
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(Page_JogRobot),
                new PropertyMetadata(Jalvador.BaseLib.BoxedBool.False));

        /// <summary>
        /// Gets/sets the IsReadOnly property. 
        /// </summary>
        public bool IsReadOnly
        {
            // The value comes through the dependency property system, so bindings, styles or the
            // registered default of false can supply it.
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        #endregion //IsReadOnly Dependency Property

        #region Constructor

        public Page_JogRobot()
        {
            // Assigns the named markup elements, including __JogControl, so this must run before
            // CreateButtonAreaContent is used.
            InitializeComponent();
        }

        #endregion

        #region CreateButtonAreaContent

        public object CreateButtonAreaContent()
        {
            // Returns the inner control's result unchanged.
            return __JogControl.CreateButtonAreaContent();
        }

        #endregion //CreateButtonAreaContent
    }
}
