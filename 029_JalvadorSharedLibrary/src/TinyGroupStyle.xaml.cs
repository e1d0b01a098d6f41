/*
 * Resource dictionary whose XAML content is loaded by InitializeComponent, plus a lazily created
 * shared instance.
 */
#region

using System;
using System.Windows;

#endregion

namespace Jalvador.SharedLibrary
{

    public partial class TinyGroupStyle : ResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own instance, built on first access from that thread.
        /// </summary>
        [ThreadStatic]
        private static TinyGroupStyle? s_instance;

        public TinyGroupStyle()
        {
            InitializeComponent();
        }

        public static TinyGroupStyle Instance
        {
            get
            {
                s_instance ??= new TinyGroupStyle();
                return s_instance;
            }
        }
    }

}
