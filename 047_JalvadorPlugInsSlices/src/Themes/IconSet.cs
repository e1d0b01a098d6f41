using Jalvador.Themes;

namespace Jalvador.PlugIns.Slices.Themes
{
   /// <summary>
   /// Adds no members. Every key comes from Jalvador.Themes.IconSet.
   /// </summary>
   public class IconSet : Jalvador.Themes.IconSet
   {
   }
}
