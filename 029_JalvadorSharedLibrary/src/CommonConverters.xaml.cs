/*
 * Exposes the shared converter resources as a ResourceDictionary loaded from its XAML, with one
 * instance created lazily per thread through Instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CommonConverters.xaml
    /// </summary>
    public partial class CommonConverters : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, so each thread's first Instance call
        /// builds and caches a separate dictionary.
        /// </summary>
        [System.ThreadStatic] 
        private static CommonConverters s_instance;
        
        public static CommonConverters Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new CommonConverters();
                return s_instance;
            }
        }

        public CommonConverters() {
            InitializeComponent();
        }
    }
}
