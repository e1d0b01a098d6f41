/*
 * Loads the shared styles from XAML into a ResourceDictionary and caches one instance per thread,
 * created on the first access of Instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CommonStyles.xaml
    /// </summary>
    public partial class CommonStyles : ResourceDictionary
    {
        /// <summary>
        /// Every thread starts with this field null, so the null check in Instance constructs a
        /// dictionary once per thread.
        /// </summary>
        [System.ThreadStatic]
        private static CommonStyles s_instance;

        public static CommonStyles Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new CommonStyles();
                return s_instance;
            }
        }

        public CommonStyles() {
            InitializeComponent();
        }
    }
}
