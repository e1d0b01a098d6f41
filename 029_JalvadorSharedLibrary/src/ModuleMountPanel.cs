using System.Windows.Controls;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Panel of the modules mounted on a controller; its type keys the module mount resources
    /// (ComponentResourceKey "ModuleMountPanelToolTip").
    /// </summary>
    public class ModuleMountPanel : StackPanel
    {
    }
}
