/*
 * Code-behind for WhatsNewResourceDictionary, giving each thread a lazily built instance loaded
 * from XAML.
 */
using System.Windows;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for WhatsNewResourceDictionary.xaml
    /// </summary>
    public partial class WhatsNewResourceDictionary
    {
        /// <summary>
        /// ThreadStatic, so the cached dictionary is never shared between threads.
        /// </summary>
        [System.ThreadStatic]
        private static WhatsNewResourceDictionary _instance;

        public static WhatsNewResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new WhatsNewResourceDictionary();
                }
                return _instance;
            }
        }

        public WhatsNewResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
