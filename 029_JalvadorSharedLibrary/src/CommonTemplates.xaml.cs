/*
 * Holds the shared template resources as a ResourceDictionary loaded from XAML, with one lazily
 * built instance cached per thread through Instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CommonTemplates.xaml
    /// </summary>
    public partial class CommonTemplates : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic means a second thread calling Instance gets its own dictionary rather than
        /// the one cached by the first thread.
        /// </summary>
        [System.ThreadStatic]
        private static CommonTemplates s_instance;

        public static CommonTemplates Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new CommonTemplates();
                return s_instance;
            }
        }

        public CommonTemplates() {
            InitializeComponent();
        }
    }
}
