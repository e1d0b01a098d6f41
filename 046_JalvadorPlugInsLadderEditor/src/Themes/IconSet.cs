/*
 * Icon set for this plug-in; adds nothing to its base class.
 */
using System.Windows;

namespace Jalvador.PlugIns.LadderEditor.Themes
{
  public class IconSet : Jalvador.Themes.IconSet
  {
    public IconSet()
    { }
  }
}
