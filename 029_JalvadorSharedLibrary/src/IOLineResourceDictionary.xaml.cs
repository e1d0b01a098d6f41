/*
 * Provides lazily created IOLineResourceDictionary instances, one per thread, each loading its
 * XAML through InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for IOLineResourceDictionary.xaml
    /// </summary>
    public partial class IOLineResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own copy of this field, null at first, so the first
        /// Instance access on every thread builds a separate dictionary that the thread then
        /// reuses.
        /// </summary>
        [ThreadStatic]
        private static IOLineResourceDictionary _instance;
        public IOLineResourceDictionary()
        {
            this.InitializeComponent();
        }

        public static IOLineResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IOLineResourceDictionary();
                }
                return _instance;
            }
        }
    }
}
