/*
 * Code-behind for a resource dictionary whose click handler toggles the shared hexadecimal-integer
 * display setting, saves it, and pushes the changed settings to other application domains.
 */
using System.Windows;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for DriveControlResources.xaml
    /// </summary>
    public partial class DriveControlResources : ResourceDictionary
    {
        public DriveControlResources()
        {
            InitializeComponent();
        }
        private void DisplayValuesInHex_Click(object sender, RoutedEventArgs e)
        {
            var mySettings = SharedLibSettings.Default;
            // Each click flips the stored value, so two clicks restore the original display.
            mySettings.DisplayIntsInHex = !mySettings.DisplayIntsInHex;
            mySettings.Save();
            MPSingletons.App.PropagateSettingsChangesCrossDomains<SharedLibSettings>();

        }
    }
}
