/*
 * Builds the main window's resources through InitializeComponent and exposes them through the
 * lazily filled Instance property.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;


namespace Jalvador.MotionPerfect
{
    public partial class MainWindowDictionary : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic keeps one cached dictionary per thread, so each thread creates its own on
        /// its first read of Instance.
        /// </summary>
        [ThreadStatic]
		private static MainWindowDictionary s_instance;
        public MainWindowDictionary()
        {
            InitializeComponent();
        }

        public static MainWindowDictionary Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new MainWindowDictionary();
                }
                return s_instance;
            }
        }

    }
}
