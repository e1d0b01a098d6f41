/*
 * Options page for intelligent drives whose code sets only its tree title before loading its XAML.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettings_IntelligentDrives.xaml
    /// </summary>
    public partial class PageSettings_IntelligentDrives : PageSettingsBase
    {
        public PageSettings_IntelligentDrives()
        {
            TreePath = StringTable.TitleIntelligentDrives;

            InitializeComponent();
        }
    }
}
