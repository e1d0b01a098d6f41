/*
 * Exposes the style stored under the MPErrorReportStyle key of the XAML-loaded dictionary as a
 * typed property.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// Interaction logic for MPErrorReportResourceDictionary.xaml
    /// </summary>
    public partial class MPErrorReportResourceDictionary : ResourceDictionary
    {
        public MPErrorReportResourceDictionary()
        {
            InitializeComponent();
        }

        public Style SendReportLinkStyle
        {
            // The as cast gives null when that resource is not a Style.
            get { return this["MPErrorReportStyle"] as Style; }
        }
    }
}
