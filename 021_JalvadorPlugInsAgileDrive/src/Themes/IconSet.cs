using System;
using Jalvador.Themes;

namespace Jalvador.PlugIns.AgileDrive.Themes
{
    public class IconSet : Jalvador.Themes.IconSet
    {
        /// <summary>
        /// Key text and file names repeat the field name, spelling included; typeof(IconSet) here
        /// means this derived class, not the base Jalvador.Themes.IconSet.
        /// </summary>
        public static readonly ResKey CurrentOffset_48 = new ResKey("CurrentOffset_48", typeof(IconSet), 48, 48, new[] {
          new Tuple<int, string>(96, "CurrentOffset_48.png"),
          new Tuple<int, string>(134, "CurrentOffset_48.svg"),
      });
        public static readonly ResKey Phasing_48 = new ResKey("Phasing_48", typeof(IconSet), 48, 48, new[] {
          new Tuple<int, string>(96, "Phasing_48.png"),
          new Tuple<int, string>(134, "Phasing_48.svg"),
      });
        public static readonly ResKey StatorResistence_48 = new ResKey("StatorResistence_48", typeof(IconSet), 48, 48, new[] {
          new Tuple<int, string>(96, "StatorResistence_48.png"),
          new Tuple<int, string>(134, "StatorResistence_48.svg"),
      });
    }
}
