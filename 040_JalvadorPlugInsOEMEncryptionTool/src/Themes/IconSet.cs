using Jalvador.Themes;

namespace Jalvador.PlugIns.OEMEncryptionTool.Themes;

/// <summary>
/// Theme icons
/// </summary>
public class IconSet : Jalvador.Themes.IconSet
{
}
