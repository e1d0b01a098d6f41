/*
 * Provides lazily created PageSettingsStyles dictionaries, one per thread, each loading its XAML
 * through InitializeComponent.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for PageSettingsStyles.xaml
    /// </summary>
    public partial class PageSettingsStyles : ResourceDictionary
    {
        /// <summary>
        /// Each thread sees its own null field at first, so every thread builds its own dictionary
        /// and then reuses it.
        /// </summary>
        [ThreadStatic]
        private static PageSettingsStyles _instance;
        public PageSettingsStyles()
        {
            this.InitializeComponent();
        }

        public static PageSettingsStyles Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new PageSettingsStyles();
                }
                return _instance;
            }
        }
    }
}
