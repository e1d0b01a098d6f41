/*
 * Gives the plug-in its own icon set type, adding nothing to its base.
 */
namespace Jalvador.PlugIns.ComboDrive.Themes;

public class IconSet : Jalvador.Themes.IconSet
{
}
