/*
 * Declares the RoboTool plug-in's image keys as static readonly ResKey fields on a subclass of the
 * shared Jalvador.Themes.IconSet. Each key is built from its own field name via nameof, this class
 * as owner type, and two integers that match the size in the name. After those come one or more
 * pairs of an integer and a resource file name: a PNG first, often a larger PNG, and often an SVG
 * last. Other code reads the fields directly, so no instance is needed. No initializer reads
 * another field, so their textual order has no effect. Theme.xaml.cs passes this class as the type
 * argument of ThemeSwitch.
 */
using System;
using Jalvador.Themes;

namespace Jalvador.PlugIns.RoboTool.Themes
{
	/// <summary>
	/// Inside this namespace the simple name IconSet resolves to this class, not the imported
	/// Jalvador.Themes one. That is why the base class is written out in full, and why every
	/// typeof(IconSet) below names this subclass.
	/// </summary>
	public class IconSet : Jalvador.Themes.IconSet
	{
		/// <summary>
		/// Only runs the base constructor; the keys are static and are created at type
		/// initialization, not here.
		/// </summary>
		public IconSet()
		{
		}

		/// <summary>
		/// Pattern for a 16-pixel key with three files: the base PNG at 96, the 24-pixel PNG at
		/// 144, and the SVG at 201. In such keys the integer beside the larger PNG is 96 times the
		/// ratio of the sizes in the file names, here 96 × 24 / 16 = 144.
		/// </summary>
		public static readonly ResKey AddRobot16 = new ResKey(nameof(AddRobot16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "AddRobot16.png"), new Tuple<int, string>(144, "AddRobot24.png"), new Tuple<int, string>(201, "AddRobot16.svg"));
		/// <summary>
		/// Same pattern one size up, 96 × 48 / 24 = 192, but with no SVG; AddRobot48.png is also
		/// the only file of the next key.
		/// </summary>
		public static readonly ResKey AddRobot24 = new ResKey(nameof(AddRobot24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "AddRobot24.png"), new Tuple<int, string>(192, "AddRobot48.png"));
		public static readonly ResKey AddRobot48 = new ResKey(nameof(AddRobot48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "AddRobot48.png"));
		/// <summary>
		/// Most two-file keys pair the PNG with 96 and the SVG with 134 and list no second PNG;
		/// Calibration24 is the one two-file key that pairs its SVG with 201 instead.
		/// </summary>
		public static readonly ResKey AttachedOff_16 = new ResKey(nameof(AttachedOff_16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "AttachedOff_16.png"), new Tuple<int, string>(134, "AttachedOff_16.svg"));
		public static readonly ResKey AttachedOn_16 = new ResKey(nameof(AttachedOn_16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "AttachedOn_16.png"), new Tuple<int, string>(134, "AttachedOn_16.svg"));
		public static readonly ResKey Calibrate24 = new ResKey(nameof(Calibrate24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Calibrate24.png"), new Tuple<int, string>(134, "Calibrate24.svg"));
		/// <summary>
		/// Calibration16 and Calibration24 share Calibration.svg, whose name carries no size, and
		/// both list Calibration24.png, so replacing either file changes both keys.
		/// </summary>
		public static readonly ResKey Calibration16 = new ResKey(nameof(Calibration16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "Calibration16.png"), new Tuple<int, string>(144, "Calibration24.png"), new Tuple<int, string>(201, "Calibration.svg"));
		public static readonly ResKey Calibration24 = new ResKey(nameof(Calibration24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Calibration24.png"), new Tuple<int, string>(201, "Calibration.svg"));
		public static readonly ResKey CollisionObject24 = new ResKey(nameof(CollisionObject24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "CollisionObject24.png"), new Tuple<int, string>(134, "CollisionObject24.svg"));
		public static readonly ResKey Construct24 = new ResKey(nameof(Construct24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Construct24.png"), new Tuple<int, string>(134, "Construct24.svg"));
		/// <summary>
		/// The three FrameWizardType keys use 353 and 273 rather than two equal values, match no
		/// size in their names, and share the same integers.
		/// </summary>
		public static readonly ResKey FrameWizardType_1P = new ResKey(nameof(FrameWizardType_1P),     typeof(IconSet), 353, 273, new Tuple<int, string>(96, "FrameWizardType_1P.png"), new Tuple<int, string>(134, "FrameWizardType_1P.svg"));
		public static readonly ResKey FrameWizardType_3P_X = new ResKey(nameof(FrameWizardType_3P_X),     typeof(IconSet), 353, 273, new Tuple<int, string>(96, "FrameWizardType_3P_X.png"), new Tuple<int, string>(134, "FrameWizardType_3P_X.svg"));
		public static readonly ResKey FrameWizardType_3P_Y = new ResKey(nameof(FrameWizardType_3P_Y),     typeof(IconSet), 353, 273, new Tuple<int, string>(96, "FrameWizardType_3P_Y.png"), new Tuple<int, string>(134, "FrameWizardType_3P_Y.svg"));
		public static readonly ResKey GoToPoint24 = new ResKey(nameof(GoToPoint24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "GoToPoint24.png"), new Tuple<int, string>(134, "GoToPoint24.svg"));
		public static readonly ResKey JogRobotTool16 = new ResKey(nameof(JogRobotTool16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "JogRobotTool16.png"), new Tuple<int, string>(144, "JogRobotTool24.png"), new Tuple<int, string>(201, "JogRobotTool16.svg"));
		public static readonly ResKey JogRobotTool24 = new ResKey(nameof(JogRobotTool24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "JogRobotTool24.png"), new Tuple<int, string>(134, "JogRobotTool24.svg"));
		/// <summary>
		/// LeftArrow, RightArrow and their Hover and On variants carry no size in their names but
		/// are built with 24 and 24, like the other 24-pixel keys.
		/// </summary>
		public static readonly ResKey LeftArrow = new ResKey(nameof(LeftArrow),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "LeftArrow.png"), new Tuple<int, string>(134, "LeftArrow.svg"));
		public static readonly ResKey LeftArrowHover = new ResKey(nameof(LeftArrowHover),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "LeftArrowHover.png"), new Tuple<int, string>(134, "LeftArrowHover.svg"));
		public static readonly ResKey LeftArrowOn = new ResKey(nameof(LeftArrowOn),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "LeftArrowOn.png"), new Tuple<int, string>(134, "LeftArrowOn.svg"));
		public static readonly ResKey NotEqual16 = new ResKey(nameof(NotEqual16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "NotEqual16.png"), new Tuple<int, string>(144, "NotEqual24.png"), new Tuple<int, string>(201, "NotEqual16.svg"));
		public static readonly ResKey NotEqual24 = new ResKey(nameof(NotEqual24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "NotEqual24.png"), new Tuple<int, string>(134, "NotEqual24.svg"));
		public static readonly ResKey ObjectFrame24 = new ResKey(nameof(ObjectFrame24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "ObjectFrame24.png"), new Tuple<int, string>(134, "ObjectFrame24.svg"));
		/// <summary>
		/// Points24 lists only its PNG at 96, with no SVG or larger PNG, unlike the other 24-pixel
		/// keys.
		/// </summary>
		public static readonly ResKey Points24 = new ResKey(nameof(Points24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Points24.png"));
		public static readonly ResKey RightArrow = new ResKey(nameof(RightArrow),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RightArrow.png"), new Tuple<int, string>(134, "RightArrow.svg"));
		public static readonly ResKey RightArrowHover = new ResKey(nameof(RightArrowHover),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RightArrowHover.png"), new Tuple<int, string>(134, "RightArrowHover.svg"));
		public static readonly ResKey RightArrowOn = new ResKey(nameof(RightArrowOn),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RightArrowOn.png"), new Tuple<int, string>(134, "RightArrowOn.svg"));
		public static readonly ResKey RoboTool = new ResKey(nameof(RoboTool),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RoboTool.png"), new Tuple<int, string>(134, "RoboTool.svg"));
		public static readonly ResKey RoboTool_16 = new ResKey(nameof(RoboTool_16),     typeof(IconSet), 16, 16, new Tuple<int, string>(96, "RoboTool_16.png"), new Tuple<int, string>(134, "RoboTool_16.svg"));
		public static readonly ResKey RobotFrame24 = new ResKey(nameof(RobotFrame24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RobotFrame24.png"), new Tuple<int, string>(134, "RobotFrame24.svg"));
		public static readonly ResKey RobotTool24 = new ResKey(nameof(RobotTool24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "RobotTool24.png"), new Tuple<int, string>(134, "RobotTool24.svg"));
		/// <summary>
		/// The parametrization keys for types 19, 41 and 25 each list one PNG at 96 and use unequal
		/// integers: 542/434, 417/434 and 628/431.
		/// </summary>
		public static readonly ResKey RobotType19_parametrization = new ResKey(nameof(RobotType19_parametrization),     typeof(IconSet), 542, 434, new Tuple<int, string>(96, "RobotType19_parametrization.png"));
		public static readonly ResKey RobotType41_parametrization = new ResKey(nameof(RobotType41_parametrization),     typeof(IconSet), 417, 434, new Tuple<int, string>(96, "RobotType41_parametrization.png"));
		public static readonly ResKey Robot_6axis48 = new ResKey(nameof(Robot_6axis48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "Robot_6axis48.png"), new Tuple<int, string>(134, "Robot_6axis48.svg"));
		/// <summary>
		/// The 24-pixel robot-kind keys list three files: the base PNG at 96, the 48-pixel PNG at
		/// 192 (96 × 48 / 24), and the SVG at 268. Their 48-pixel counterparts list that same
		/// 48-pixel PNG first, at 96.
		/// </summary>
		public static readonly ResKey Robot_Palletizer24 = new ResKey(nameof(Robot_Palletizer24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Robot_Palletizer24.png"), new Tuple<int, string>(192, "Robot_Palletizer48.png"), new Tuple<int, string>(268, "Robot_Palletizer24.svg"));
		public static readonly ResKey Robot_Palletizer48 = new ResKey(nameof(Robot_Palletizer48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "Robot_Palletizer48.png"), new Tuple<int, string>(134, "Robot_Palletizer48.svg"));
		public static readonly ResKey Robot_Scara24 = new ResKey(nameof(Robot_Scara24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Robot_Scara24.png"), new Tuple<int, string>(192, "Robot_Scara48.png"), new Tuple<int, string>(268, "Robot_Scara24.svg"));
		public static readonly ResKey Robot_Scara48 = new ResKey(nameof(Robot_Scara48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "Robot_Scara48.png"), new Tuple<int, string>(134, "Robot_Scara48.svg"));
		public static readonly ResKey Robot_Unknown24 = new ResKey(nameof(Robot_Unknown24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Robot_Unknown24.png"), new Tuple<int, string>(192, "Robot_Unknown48.png"), new Tuple<int, string>(268, "Robot_Unknown24.svg"));
		public static readonly ResKey Robot_Unknown48 = new ResKey(nameof(Robot_Unknown48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "Robot_Unknown48.png"), new Tuple<int, string>(134, "Robot_Unknown48.svg"));
		public static readonly ResKey Robot_XYZ24 = new ResKey(nameof(Robot_XYZ24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Robot_XYZ24.png"), new Tuple<int, string>(192, "Robot_XYZ48.png"), new Tuple<int, string>(268, "Robot_XYZ24.svg"));
		public static readonly ResKey Robot_XYZ48 = new ResKey(nameof(Robot_XYZ48),     typeof(IconSet), 48, 48, new Tuple<int, string>(96, "Robot_XYZ48.png"), new Tuple<int, string>(134, "Robot_XYZ48.svg"));
		public static readonly ResKey Teach24 = new ResKey(nameof(Teach24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Teach24.png"), new Tuple<int, string>(134, "Teach24.svg"));
		/// <summary>
		/// This key and Robot_6axis24 sit after Teach24, outside the name order used above; since
		/// no field depends on another, their position changes nothing.
		/// </summary>
		public static readonly ResKey RobotType25_parametrization = new ResKey(nameof(RobotType25_parametrization),     typeof(IconSet), 628, 431, new Tuple<int, string>(96, "RobotType25_parametrization.png"));
		/// <summary>
		/// Follows the three-file 24-pixel pattern and refers to Robot_6axis48.png, the same file
		/// Robot_6axis48 lists first.
		/// </summary>
		public static readonly ResKey Robot_6axis24 = new ResKey(nameof(Robot_6axis24),     typeof(IconSet), 24, 24, new Tuple<int, string>(96, "Robot_6axis24.png"), new Tuple<int, string>(192, "Robot_6axis48.png"), new Tuple<int, string>(268, "Robot_6axis24.svg"));
	}
}
