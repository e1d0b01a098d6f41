/*
 * Loads the XAML dictionary that holds the controller toolbar and menu elements, and hands out one
 * lazily built copy per thread because its cache field is thread-static.
 */
using System;
using System.Windows;

namespace Jalvador.MotionPerfect
{
    public partial class ControllerFunctionalitiesResourceDictionary : ResourceDictionary
    {
        public ControllerFunctionalitiesResourceDictionary()
        {
            this.InitializeComponent();
        }

        #region Statics

        [ThreadStatic]
        private static ControllerFunctionalitiesResourceDictionary _instance;
        public static ControllerFunctionalitiesResourceDictionary Instance
        {
            get
            {
                // The first read on a given thread builds and keeps a new dictionary; later reads
                // on that thread reuse it.
                if (_instance == null)
                {
                    _instance = new ControllerFunctionalitiesResourceDictionary();
                }
                return _instance;
            }
        }
        #endregion
    }
}
