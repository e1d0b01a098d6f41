/*
 * Code-behind for WatchVariablesResourceDictionary: Instance creates one dictionary per thread on
 * first use, and the constructor loads its XAML resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for WatchVariablesResourceDictionary.xaml
    /// </summary>
    public partial class WatchVariablesResourceDictionary
    {
        /// <summary>
        /// ThreadStatic, so each thread that asks for Instance gets its own dictionary.
        /// </summary>
        [System.ThreadStatic]
        private static WatchVariablesResourceDictionary _instance;

        public static WatchVariablesResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WatchVariablesResourceDictionary();
                }
                return _instance;
            }
        }

        public WatchVariablesResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
