/*
 * Picks Template for a RobotDef whose type is not None, and VoidTemplate for anything else,
 * including null items and non-robot items.
 */
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
  public class VoidRobotTemplateSelector : DataTemplateSelector
  {
    public DataTemplate VoidTemplate { get; set; }
    public DataTemplate Template { get; set; }

    public override System.Windows.DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      var rb = item as RobotDef;
      if(null != rb && rb.RobotType != CommunicationsLibrary.robo_data.RobotType.None)
        return this.Template;
      return this.VoidTemplate;

    }
  }
}
