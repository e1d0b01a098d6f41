/*
 * Code-behind for ToolBoxResourceDictionary: Instance lazily creates one dictionary per thread,
 * and the constructor loads its XAML resources.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for ToolBoxResourceDictionary.xaml
    /// </summary>
    public partial class ToolBoxResourceDictionary
    {
        [System.ThreadStatic]
        private static ToolBoxResourceDictionary _instance;

        public static ToolBoxResourceDictionary Instance
        {
            get
            {
                // The first access on a thread constructs and caches the dictionary; later reads
                // on that thread return the same one.
                if (_instance == null)
                {
                    _instance = new ToolBoxResourceDictionary();
                }
                return _instance;
            }
        }

        public ToolBoxResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
