using System;

namespace Jalvador.PlugIns.CamGenTool.Themes
{
    /// <summary>
    /// CamGen icon keys: the tree icons of a CAM library and its profiles (16x16) and one image per
    /// sector curve type (24x24), each with a raster image for 96 and a vector image for 134 DPI.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        public static readonly ResKey CamItem = new ResKey("CamItem", typeof(IconSet), 16, 16,
                new Tuple<int, string>(96, "CamItem.png"),
                new Tuple<int, string>(134, "CamItem.svg"));

        public static readonly ResKey Profile = new ResKey("Profile", typeof(IconSet), 16, 16,
                new Tuple<int, string>(96, "Profile.png"),
                new Tuple<int, string>(134, "Profile.svg"));

        public static readonly ResKey acceleration = new ResKey("acceleration", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "acceleration.png"),
                new Tuple<int, string>(134, "acceleration.svg"));

        public static readonly ResKey offese_sin_speed_constant = new ResKey("offese_sin_speed_constant", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "offese_sin_speed_constant.png"),
                new Tuple<int, string>(134, "offese_sin_speed_constant.svg"));

        public static readonly ResKey offset_sin = new ResKey("offset_sin", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "offset_sin.png"),
                new Tuple<int, string>(134, "offset_sin.svg"));

        public static readonly ResKey offset_sin_speed = new ResKey("offset_sin_speed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "offset_sin_speed.png"),
                new Tuple<int, string>(134, "offset_sin_speed.svg"));

        public static readonly ResKey piecewise = new ResKey("piecewise", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "piecewise.png"),
                new Tuple<int, string>(134, "piecewise.svg"));

        public static readonly ResKey position = new ResKey("position", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "position.png"),
                new Tuple<int, string>(134, "position.svg"));

        public static readonly ResKey sin_speed = new ResKey("sin_speed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "sin_speed.png"),
                new Tuple<int, string>(134, "sin_speed.svg"));

        public static readonly ResKey sinconst_speed = new ResKey("sinconst_speed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "sinconst_speed.png"),
                new Tuple<int, string>(134, "sinconst_speed.svg"));

        public static readonly ResKey sinspeed_speed = new ResKey("sinspeed_speed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "sinspeed_speed.png"),
                new Tuple<int, string>(134, "sinspeed_speed.svg"));

        public static readonly ResKey speed = new ResKey("speed", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "speed.png"),
                new Tuple<int, string>(134, "speed.svg"));
    }
}
