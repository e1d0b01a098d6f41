/*
 * Loads the XAML dictionary holding the Templates submenu and hands out one lazily created copy
 * per thread. The thread-static cache means the first read of Instance on a given thread builds a
 * new dictionary, and later reads on that thread reuse it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.MotionPerfect.LocalResources;
namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for TemplatesFunctionalitiesResourceDictionary.xaml
    /// </summary>
    public partial class TemplatesFunctionalitiesResourceDictionary : ResourceDictionary
    {

        [ThreadStatic]
        private static TemplatesFunctionalitiesResourceDictionary _instance;

        public TemplatesFunctionalitiesResourceDictionary()
		{
			this.InitializeComponent();
		}

        #region Statics

        public static TemplatesFunctionalitiesResourceDictionary Instance
        {
            get
            {
                // Not locked; the check and the assignment only touch the calling thread's own
                // field.
                if (_instance == null)
                {
                    _instance = new TemplatesFunctionalitiesResourceDictionary();
                }
                return _instance;
            }
        }
        #endregion
    }
}
