/*
 * Code-behind for TerminalResourceDictionary that hands out a lazily built instance for each
 * thread and loads its XAML resources when constructed.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for TerminalResourceDictionary.xaml
    /// </summary>
    public partial class TerminalResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, so each thread builds and keeps its own
        /// dictionary.
        /// </summary>
        [System.ThreadStatic]
        private static TerminalResourceDictionary _instance;

        public static TerminalResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new TerminalResourceDictionary();
                }
                return _instance;
            }
        }

        public TerminalResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
