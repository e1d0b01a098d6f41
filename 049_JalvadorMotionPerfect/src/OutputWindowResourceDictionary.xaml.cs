/*
 * Builds the output window's resources through InitializeComponent and exposes them through the
 * lazily filled Instance property.
 */
using System;
using System.Windows;
namespace Jalvador.MotionPerfect
{
    public partial class OutputWindowResourceDictionary : ResourceDictionary
    {
        /// <summary>
        /// The cache is per thread: each thread's first read of Instance creates the dictionary it
        /// then keeps reusing.
        /// </summary>
        [ThreadStatic]
        private static OutputWindowResourceDictionary _instance;
        public OutputWindowResourceDictionary()
        {
            InitializeComponent();
        }

        public static OutputWindowResourceDictionary Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new OutputWindowResourceDictionary();
                }
                return _instance;
            }
        }
    }
}
