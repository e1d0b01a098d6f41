/*
 * Options page for the general refresh rate settings; apart from loading its XAML, its code sets
 * only its tree title and help keyword.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for PageSettingsGeneral_RefreshRates.xaml
    /// </summary>
    public partial class PageSettingsGeneral_RefreshRates : PageSettingsBase
    {
        public override string HelpKeyword
        {
            get
            {
                return "MotionPerfect/Options_General_Refresh_Rates";
            }
        }

        public PageSettingsGeneral_RefreshRates()
        {

            TreePath = StringTable.TitleGeneral_RefreshRates;

            InitializeComponent();
        }
    }
}
