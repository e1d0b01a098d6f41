using System.Windows;
using Jalvador.Themes;


namespace Jalvador.MotionPerfect
{
    /// <summary>
    ///  Interaction logic for DbgWindow1.xaml
    /// </summary>
    public partial class DbgWindow1 : TWindow
    {
        /// <summary>
        /// Plain window with no behaviour beyond the themed base window.
        /// </summary>
        public DbgWindow1()
        {
            InitializeComponent();
        }
    }
}
