/*
 * Declares static ResKey fields for five display icons, each named after its field and each given
 * this type, two values of 24, and two number/file-name pairs that name a PNG and an SVG with the
 * key's name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Jalvador.ProfilesLib.Themes
{
    public class IconSet : Jalvador.Themes.IconSet
    {
        /// <summary>
        /// Every key follows one pattern: the string matches the field name and the base of both
        /// file names, so a new icon is added by copying a block and renaming all four places.
        /// </summary>
        public static readonly ResKey DisplayAcceleration = new ResKey("DisplayAcceleration", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "DisplayAcceleration.png"),
                new Tuple<int, string>(134, "DisplayAcceleration.svg"));

        public static readonly ResKey DisplayJerk = new ResKey("DisplayJerk", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "DisplayJerk.png"),
                new Tuple<int, string>(134, "DisplayJerk.svg"));

        public static readonly ResKey DisplayMaster = new ResKey("DisplayMaster", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "DisplayMaster.png"),
                new Tuple<int, string>(134, "DisplayMaster.svg"));

        public static readonly ResKey DisplayPosition = new ResKey("DisplayPosition", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "DisplayPosition.png"),
                new Tuple<int, string>(134, "DisplayPosition.svg"));

        public static readonly ResKey DisplaySpeed = new ResKey("DisplaySpeed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "DisplaySpeed.png"),
                new Tuple<int, string>(134, "DisplaySpeed.svg"));
    }
}
