/*
 * Builds the intelligent-drives resources through InitializeComponent and exposes them through the
 * lazily filled Instance property.
 */
using System;
using System.Windows;
namespace Jalvador.MotionPerfect
{
    public partial class IntelligentDrivesResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// Being ThreadStatic, the cached dictionary is created once per thread, on that thread's
        /// first read of Instance.
        /// </summary>
        [ThreadStatic]        
        private static IntelligentDrivesResourceDictionary _instance;
        public IntelligentDrivesResourceDictionary()
        {
            InitializeComponent();
        }

        public static IntelligentDrivesResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IntelligentDrivesResourceDictionary();
                }
                return _instance;
            }
        }
               
    }
}
