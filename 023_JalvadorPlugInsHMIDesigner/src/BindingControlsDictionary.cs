/*
 * Provides a resource dictionary loaded from its XAML markup, with at most one lazily built
 * instance per thread reachable through Instance.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace Jalvador.PlugIns.HMIDesigner
{
    /// <summary>
    /// Code-behind for BindingControlsDictionary.xaml.
    /// </summary>
    public partial class BindingControlsDictionary : ResourceDictionary
    {
        /// <summary>
        /// Each thread sees its own copy of this field, starting null, so dictionaries are never
        /// shared across threads.
        /// </summary>
        [ThreadStatic]
        private static BindingControlsDictionary s_instance;

        public BindingControlsDictionary()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Per-thread singleton accessor.
        /// </summary>
        public static BindingControlsDictionary Instance
        {
            get
            {
                // The first access on a thread builds the dictionary; later accesses on that
                // thread return the same object.
                if (s_instance == null)
                {
                    s_instance = new BindingControlsDictionary();
                }
                return s_instance;
            }
        }
    }
}
