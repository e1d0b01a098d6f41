/*
 * Wraps the shared element resources in a ResourceDictionary loaded from its XAML and hands out
 * one cached copy per thread through Instance.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CommonElements.xaml
    /// </summary>
    public partial class CommonElements : ResourceDictionary
    {
        /// <summary>
        /// Because the field is per thread, Instance never returns a dictionary built on another
        /// thread; each thread constructs its own.
        /// </summary>
        [System.ThreadStatic] 
        private static CommonElements s_instance;
        
        public static CommonElements Instance
        {
            get
            {
                if (s_instance == null)
                    s_instance = new CommonElements();
                return s_instance;
            }
        }

        public CommonElements() {
            InitializeComponent();
        }
    }
}
