/*
 * Code-behind for TicksDisplayResourceDictionary: Instance returns a dictionary for the current
 * thread, created on first use, and the constructor loads the XAML resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for TicksDisplayResourceDictionary.xaml
    /// </summary>
    public partial class TicksDisplayResourceDictionary
    {
        /// <summary>
        /// Marked ThreadStatic, so a dictionary created on one thread is never returned on another.
        /// </summary>
        [System.ThreadStatic]
        private static TicksDisplayResourceDictionary _instance;

        public static TicksDisplayResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TicksDisplayResourceDictionary();
                }
                return _instance;
            }
        }

        public TicksDisplayResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
