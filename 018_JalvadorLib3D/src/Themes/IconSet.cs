/*
 * Declares static resource keys for the library's icons. Each key holds a name, this class as
 * owner, a width and height in pixels, and two (int, file) variants: a .png under 96 and an .svg
 * under 134. The same pair appears on every key. Most icons are 24x24. The two RotationMode keys
 * are 34x32, and XYZ_axes16 is 48x16. The keys are created once at type initialization and shared
 * by whatever looks them up.
 */
using System;
using SharpDX;
using Jalvador.Themes;
using static Jalvador.Themes.IconSet;

namespace Jalvador.Lib3D.Themes
{
    /// <summary>
    /// Shares its short name with the base Jalvador.Themes.IconSet; inside this namespace
    /// typeof(IconSet) in each key resolves to this derived class, not the base.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        public IconSet() : base()
        {
        }

        /// <summary>
        /// Each key name matches its file stem, so renaming a key without renaming both files
        /// breaks the pairing.
        /// </summary>
        public static readonly ResKey JointTypeLinear24
            = new ResKey("JointTypeLinear24", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "JointTypeLinear24.png"),
                new Tuple<int, string>(134, "JointTypeLinear24.svg"));
        
        public static readonly ResKey JointTypeRotary24
            = new ResKey("JointTypeRotary24", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "JointTypeRotary24.png"),
                new Tuple<int, string>(134, "JointTypeRotary24.svg"));
        
        /// <summary>
        /// These two are 34 wide by 32 high, not square like the others.
        /// </summary>
        public static readonly ResKey RotationModeExtended
            = new ResKey("RotationModeExtended", typeof(IconSet), 34, 32,
                new Tuple<int, string>(96, "RotationModeExtended.png"),
                new Tuple<int, string>(134, "RotationModeExtended.svg"));
        
        public static readonly ResKey RotationModeSimple
            = new ResKey("RotationModeSimple", typeof(IconSet), 34, 32,
                new Tuple<int, string>(96, "RotationModeSimple.png"),
                new Tuple<int, string>(134, "RotationModeSimple.svg"));
        
        /// <summary>
        /// 48 wide by 16 high, three times as wide as tall; the files use a hyphen (XYZ-axes16)
        /// where the key uses an underscore, so the file names must stay as written.
        /// </summary>
        public static readonly ResKey XYZ_axes16
            = new ResKey("XYZ_axes16", typeof(IconSet), 48, 16,
                new Tuple<int, string>(96, "XYZ-axes16.png"),
                new Tuple<int, string>(134, "XYZ-axes16.svg"));

        /// <summary>
        /// The eight View keys, ViewBack through ViewDefault, are all 24x24 with matching png and
        /// svg names.
        /// </summary>
        public static readonly ResKey ViewBack
            = new ResKey("ViewBack", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewBack.png"),
                new Tuple<int, string>(134, "ViewBack.svg"));

        public static readonly ResKey ViewBottom
            = new ResKey("ViewBottom", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewBottom.png"),
                new Tuple<int, string>(134, "ViewBottom.svg"));

        public static readonly ResKey ViewFront
            = new ResKey("ViewFront", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewFront.png"),
                new Tuple<int, string>(134, "ViewFront.svg"));

        public static readonly ResKey ViewIsometric
            = new ResKey("ViewIsometric", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewIsometric.png"),
                new Tuple<int, string>(134, "ViewIsometric.svg"));

        public static readonly ResKey ViewLeft
            = new ResKey("ViewLeft", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewLeft.png"),
                new Tuple<int, string>(134, "ViewLeft.svg"));

        public static readonly ResKey ViewRight
            = new ResKey("ViewRight", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewRight.png"),
                new Tuple<int, string>(134, "ViewRight.svg"));

        public static readonly ResKey ViewTop
            = new ResKey("ViewTop", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewTop.png"),
                new Tuple<int, string>(134, "ViewTop.svg"));

        public static readonly ResKey ViewDefault
            = new ResKey("ViewDefault", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "ViewDefault.png"),
                new Tuple<int, string>(134, "ViewDefault.svg"));

        /// <summary>
        /// The two axis-correction icons are a 24x24 pair.
        /// </summary>
        public static readonly ResKey CorrectHorizontalAxis
            = new ResKey("CorrectHorizontalAxis", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "CorrectHorizontalAxis.png"),
                new Tuple<int, string>(134, "CorrectHorizontalAxis.svg"));

        public static readonly ResKey CorrectVerticalAxis
            = new ResKey("CorrectVerticalAxis", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "CorrectVerticalAxis.png"),
                new Tuple<int, string>(134, "CorrectVerticalAxis.svg"));

        /// <summary>
        /// The o-prefixed keys come in reversed pairs, oXY with oYX, oYZ with oZY and oZX with oXZ:
        /// six distinct 24x24 resources.
        /// </summary>
        public static readonly ResKey oXY
            = new ResKey("oXY", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oXY.png"),
                new Tuple<int, string>(134, "oXY.svg"));
        
        public static readonly ResKey oYZ
            = new ResKey("oYZ", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oYZ.png"),
                new Tuple<int, string>(134, "oYZ.svg"));

        public static readonly ResKey oZX
            = new ResKey("oZX", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oZX.png"),
                new Tuple<int, string>(134, "oZX.svg"));
        
        public static readonly ResKey oYX
            = new ResKey("oYX", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oYX.png"),
                new Tuple<int, string>(134, "oYX.svg"));

        public static readonly ResKey oZY
            = new ResKey("oZY", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oZY.png"),
                new Tuple<int, string>(134, "oZY.svg"));

        public static readonly ResKey oXZ
            = new ResKey("oXZ", typeof(IconSet), 24, 24,
                new Tuple<int, string>(96, "oXZ.png"),
                new Tuple<int, string>(134, "oXZ.svg"));
    }
}
