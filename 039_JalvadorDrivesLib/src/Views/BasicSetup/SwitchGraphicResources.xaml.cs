using System.Windows;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    /// <summary>
    /// Interaction logic for SwitchGraphicResources.xaml
    /// </summary>
    public partial class SwitchGraphicResources : ResourceDictionary
    {
    }
}
