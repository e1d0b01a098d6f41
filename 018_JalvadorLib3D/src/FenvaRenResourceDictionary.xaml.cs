/*
 * Builds the library's XAML resource dictionary, loaded by InitializeComponent in the constructor,
 * and hands out one lazily created shared instance per thread.
 */
using System;

using System.Drawing.Design;
using System.Windows;
using System.Windows.Controls;


namespace Jalvador.Lib3D
{
    /// <summary>
    /// Interaction logic for Lib3DResourceDictionary.xaml
    /// </summary>
    public partial class Lib3DResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own instance, so Instance never returns a dictionary
        /// created on a different thread.
        /// </summary>
        [ThreadStatic]
        private static Lib3DResourceDictionary _instance;
        public static Lib3DResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Lib3DResourceDictionary();
                }
                return _instance;
            }
        }

        public Lib3DResourceDictionary()
        {
            InitializeComponent();
        }
    }
}
