/*
 * Declares this plug-in's cursor and icon resource keys and the resource dictionaries that hold
 * its theme resources. IconSet extends the shared icon set with two kinds of key.
 * ComponentResourceKey fields name the cursors. ResKey fields pair a key name and a pixel size
 * with a list of integer/file-name pairs. Theme is a markup-backed dictionary exposed as one
 * static instance; after loading its markup it hands itself to a ThemeSwitch typed on IconSet.
 * ThemeLight and ThemeDark are further markup-backed dictionaries whose constructors only load
 * their own markup.
 */
using System;
using System.Windows;

namespace Jalvador.PlugIns.Visualization3D.Themes
{
    /// <summary>
    /// Every field is static readonly, so each key is built once at type initialization and shared
    /// by every lookup that uses it.
    /// </summary>
    public class IconSet : Jalvador.Themes.IconSet
    {
        /// <summary>
        /// A ComponentResourceKey compares equal by its owner type and string id, so this string
        /// must match the id of the resource it names; changing one side alone breaks the lookup.
        /// In this group each id is spelled exactly like its field name.
        /// </summary>
        public static readonly System.Windows.ComponentResourceKey Cursor_Move = new ComponentResourceKey(typeof(IconSet), "Cursor_Move");
        public static readonly System.Windows.ComponentResourceKey Cursor_FineCross = new ComponentResourceKey(typeof(IconSet), "Cursor_FineCross");
        public static readonly System.Windows.ComponentResourceKey Cursor_FineCross1 = new ComponentResourceKey(typeof(IconSet), "Cursor_FineCross1");
        public static readonly System.Windows.ComponentResourceKey Cursor_FineCrossN1 = new ComponentResourceKey(typeof(IconSet), "Cursor_FineCrossN1");
        public static readonly System.Windows.ComponentResourceKey Cursor_FineCrossN2 = new ComponentResourceKey(typeof(IconSet), "Cursor_FineCrossN2");
        public static readonly System.Windows.ComponentResourceKey Cursor_PartInfo = new ComponentResourceKey(typeof(IconSet), "Cursor_PartInfo");
        public static readonly System.Windows.ComponentResourceKey Cursor_PickAdd = new ComponentResourceKey(typeof(IconSet), "Cursor_PickAdd");

        /// <summary>
        /// Each ResKey gets a name equal to its field name, IconSet as owner, and a width and
        /// height of 16 or 24. The size follows the number in the name, and is 24 when the name has
        /// none. Last comes a list of integer/file-name pairs, a png followed by an svg of the same
        /// base name.
        /// </summary>
        public static readonly ResKey AddJoint16 = new ResKey("AddJoint16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "AddJoint16.png"), Tuple.Create(134, "AddJoint16.svg") });

        public static readonly ResKey ChangeAssoc16 = new ResKey("ChangeAssoc16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "ChangeAssoc16.png"), Tuple.Create(134, "ChangeAssoc16.svg") });

        public static readonly ResKey ChangeAssocWhite16 = new ResKey("ChangeAssocWhite16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "ChangeAssocWhite16.png"), Tuple.Create(134, "ChangeAssocWhite16.svg") });

        public static readonly ResKey DeleteBlack16 = new ResKey("DeleteBlack16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "DeleteBlack16.png"), Tuple.Create(134, "DeleteBlack16.svg") });

        public static readonly ResKey DisplayJointPosition = new ResKey("DisplayJointPosition", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "DisplayJointPosition.png"), Tuple.Create(134, "DisplayJointPosition.svg") });

        public static readonly ResKey IconPick = new ResKey("IconPick", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "IconPick.png"), Tuple.Create(134, "IconPick.svg") });

        public static readonly ResKey JointAdd24 = new ResKey("JointAdd24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointAdd24.png"), Tuple.Create(134, "JointAdd24.svg") });

        /// <summary>
        /// Unlike the two-pair keys, this 16-pixel key lists three pairs with integers 96, 144 and
        /// 201: its own 16 png, the 24 png also used by JointEdit24, and an svg. LoadSampleRobot16
        /// and NewRobot16 follow the same three-pair pattern.
        /// </summary>
        public static readonly ResKey JointEdit16 = new ResKey("JointEdit16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "JointEdit16.png"), Tuple.Create(144, "JointEdit24.png"), Tuple.Create(201, "JointEdit16.svg") });

        public static readonly ResKey JointEdit24 = new ResKey("JointEdit24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointEdit24.png"), Tuple.Create(134, "JointEdit24.svg") });

        public static readonly ResKey JointRemove24 = new ResKey("JointRemove24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointRemove24.png"), Tuple.Create(134, "JointRemove24.svg") });

        public static readonly ResKey JointShowLabels24 = new ResKey("JointShowLabels24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointShowLabels24.png"), Tuple.Create(134, "JointShowLabels24.svg") });

        public static readonly ResKey JointShowList24 = new ResKey("JointShowList24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointShowList24.png"), Tuple.Create(134, "JointShowList24.svg") });

        public static readonly ResKey JointShowSkeleton24 = new ResKey("JointShowSkeleton24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointShowSkeleton24.png"), Tuple.Create(134, "JointShowSkeleton24.svg") });

        public static readonly ResKey JointTypeLinear = new ResKey("JointTypeLinear", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointTypeLinear.png"), Tuple.Create(134, "JointTypeLinear.svg") });

        public static readonly ResKey JointTypeRotary = new ResKey("JointTypeRotary", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "JointTypeRotary.png"), Tuple.Create(134, "JointTypeRotary.svg") });

        public static readonly ResKey LoadSampleRobot16 = new ResKey("LoadSampleRobot16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "LoadSampleRobot16.png"), Tuple.Create(144, "LoadSampleRobot24.png"), Tuple.Create(201, "LoadSampleRobot.svg") });
        
        /// <summary>
        /// Shares both LoadSampleRobot24.png and the unsized LoadSampleRobot.svg with
        /// LoadSampleRobot16, so replacing either file changes both keys.
        /// </summary>
        public static readonly ResKey LoadSampleRobot24 = new ResKey("LoadSampleRobot24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "LoadSampleRobot24.png"), Tuple.Create(134, "LoadSampleRobot.svg") });

        public static readonly ResKey More = new ResKey("More", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "More.png"), Tuple.Create(134, "More.svg") });

        public static readonly ResKey NewRobot16 = new ResKey("NewRobot16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "NewRobot16.png"), Tuple.Create(144, "NewRobot24.png"), Tuple.Create(201, "NewRobot16.svg") });

        public static readonly ResKey NewRobot24 = new ResKey("NewRobot24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "NewRobot24.png"), Tuple.Create(134, "NewRobot24.svg") });

        public static readonly ResKey OpenRobot16 = new ResKey("OpenRobot16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "OpenRobot16.png"), Tuple.Create(134, "OpenRobot16.svg") });

        public static readonly ResKey PickAdd24 = new ResKey("PickAdd24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickAdd24.png"), Tuple.Create(134, "PickAdd24.svg") });

        public static readonly ResKey PickCentre24 = new ResKey("PickCentre24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickCentre24.png"), Tuple.Create(134, "PickCentre24.svg") });

        public static readonly ResKey PickHide24 = new ResKey("PickHide24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickHide24.png"), Tuple.Create(134, "PickHide24.svg") });

        public static readonly ResKey PickInfo24 = new ResKey("PickInfo24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickInfo24.png"), Tuple.Create(134, "PickInfo24.svg") });

        public static readonly ResKey PickMiddle24 = new ResKey("PickMiddle24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickMiddle24.png"), Tuple.Create(134, "PickMiddle24.svg") });

        public static readonly ResKey PickPoint24 = new ResKey("PickPoint24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickPoint24.png"), Tuple.Create(134, "PickPoint24.svg") });

        public static readonly ResKey PickSphereCentre24 = new ResKey("PickSphereCentre24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PickSphereCentre24.png"), Tuple.Create(134, "PickSphereCentre24.svg") });

        public static readonly ResKey PinAllLabels24 = new ResKey("PinAllLabels24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "PinAllLabels24.png"), Tuple.Create(134, "PinAllLabels24.svg") });

        public static readonly ResKey RoboEdit24 = new ResKey("RoboEdit24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "RoboEdit24.png"), Tuple.Create(134, "RoboEdit24.svg") });

        public static readonly ResKey SetAssoc16 = new ResKey("SetAssoc16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "SetAssoc16.png"), Tuple.Create(134, "SetAssoc16.svg") });

        public static readonly ResKey Slider16 = new ResKey("Slider16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "Slider16.png"), Tuple.Create(134, "Slider16.svg") });

        public static readonly ResKey TreeBtn24 = new ResKey("TreeBtn24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "TreeBtn24.png"), Tuple.Create(134, "TreeBtn24.svg") });

        public static readonly ResKey Visualization3DTool = new ResKey("Visualization3DTool", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "Visualization3DTool.png"), Tuple.Create(134, "Visualization3DTool.svg") });

        public static readonly ResKey Visualization3DTool_16 = new ResKey("Visualization3DTool_16", typeof(IconSet), 16, 16, new[] { Tuple.Create(96, "Visualization3DTool_16.png"), Tuple.Create(134, "Visualization3DTool_16.svg") });

        public static readonly ResKey XRay24 = new ResKey("XRay24", typeof(IconSet), 24, 24, new[] { Tuple.Create(96, "XRay24.png"), Tuple.Create(134, "XRay24.svg") });
    }

    public partial class Theme : ResourceDictionary
    {
        /// <summary>
        /// Created during static initialization of Theme, so the markup load and switch setup in
        /// the constructor run the first time the class is used; every caller shares this one
        /// dictionary.
        /// </summary>
        public static readonly Theme Instance = new Theme();

        /// <summary>
        /// Held in a field so the switch object stays referenced for as long as this Theme lives.
        /// </summary>
        Jalvador.Themes.ThemeSwitch<IconSet> _themeAware;
        public Theme()
        {
            // Loads the dictionary content from the partial class's markup. It runs before the
            // switch is created, so the switch is handed an already filled dictionary.
            InitializeComponent();
            _themeAware = new Jalvador.Themes.ThemeSwitch<IconSet>(this);
        }
    }
}
namespace Jalvador.PlugIns.Visualization3D.Themes.Light
{
    public partial class ThemeLight : ResourceDictionary
    {
        /// <summary>
        /// Fills the light-theme dictionary from its markup only; no code-side state is kept.
        /// </summary>
        public ThemeLight()
        {
            InitializeComponent();
        }
    }
}
namespace Jalvador.PlugIns.Visualization3D.Themes.Dark
{
    public partial class ThemeDark : ResourceDictionary
    {
        /// <summary>
        /// Fills the dark-theme dictionary from its markup only; no code-side state is kept.
        /// </summary>
        public ThemeDark()
        {
            InitializeComponent();
        }
    }

}
