/*
 * Builds the functionality-configuration resources through InitializeComponent and exposes them
 * through the lazily filled Instance property.
 */
using System;
using System.Windows;
namespace Jalvador.MotionPerfect
{
    public partial class FunctionalityConfigurationResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// The field is per thread, so each thread that reads Instance creates and then reuses its
        /// own dictionary.
        /// </summary>
        [ThreadStatic]        
        private static FunctionalityConfigurationResourceDictionary _instance;
        public FunctionalityConfigurationResourceDictionary()
        {
            InitializeComponent();
        }

        public static FunctionalityConfigurationResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new FunctionalityConfigurationResourceDictionary();
                }
                return _instance;
            }
        }
               
    }
}
