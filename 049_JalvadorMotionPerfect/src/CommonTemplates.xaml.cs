/*
 * Code-behind for the CommonTemplates ResourceDictionary, exposing an instance for each thread,
 * built on first access from the XAML-defined templates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for CommonTemplates.xaml
    /// </summary>
    public partial class CommonTemplates : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic, so every thread that reads Instance gets and keeps its own copy.
        /// </summary>
        [System.ThreadStatic]
        private static CommonTemplates s_instance;

        public static CommonTemplates Instance
        {
            get
            {
                if (s_instance == null) 
                {
#pragma warning disable IDISP003 // Dispose previous before re-assigning.
                    // The analyzer's dispose-before-reassign warning is suppressed here; the
                    // assignment only runs while the field is still null.
                    s_instance = new CommonTemplates();
#pragma warning restore IDISP003 // Dispose previous before re-assigning.
                }
                return s_instance;
            }
        }

        public CommonTemplates()
        {
            InitializeComponent();
        }
    }
}
