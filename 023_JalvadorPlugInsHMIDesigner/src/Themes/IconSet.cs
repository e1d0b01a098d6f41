using System;
using System.Windows;
using Jalvador.Themes;

namespace Jalvador.PlugIns.HMIDesigner.Themes
{
    public class IconSet : Jalvador.Themes.IconSet
    {
		/// <summary>
		/// All keys are static readonly fields, set once when the type is first used, so this
		/// constructor has no per-instance state to prepare.
		/// </summary>
		public IconSet()
		{


		}

		#region Icon key
		#region Cursor
		/// <summary>
		/// This is a plain WPF ComponentResourceKey, not a ResKey, so it carries no pixel size and
		/// no list of scaled files. WPF looks it up by owner type plus the id string, so the id
		/// must stay identical to the key used where the cursor resource is defined. Changing
		/// either the string or the owner type breaks that lookup without any compile error.
		/// </summary>
		public static readonly ComponentResourceKey Cursor_PickColor =
		 new ComponentResourceKey(typeof(IconSet), "Cursor_PickColor");
		#endregion
		#region Image
		/// <summary>
		/// Key for AddImage16, 16x16 pixels scaled to 96, 144 and 201% of native size
		/// </summary>
		public static readonly ResKey AddImage16 = new ResKey("AddImage16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AddImage16.png"),
			new Tuple<int, string>(144, "AddImage24.png"),
			new Tuple<int, string>(201, "AddImage16.svg")
	   });

        /// <summary>
        /// Key for AddImage24, 24x24 pixels scaled to 96 and 134% of native size
        /// </summary>
        public static readonly ResKey AddImage24 = new ResKey("AddImage24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AddImage24.png"),
			new Tuple<int, string>(134, "AddImage24.svg")
	   });
        #endregion
        #region Style
        /// <summary>
        /// Key for AddStyle16, 16x16 pixels scaled to 96 and 134% of native size
        /// </summary>
        public static readonly ResKey AddStyle16 = new ResKey("AddStyle16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AddStyle16.png"),
        new Tuple<int, string>(134, "AddStyle16.svg")
	   });
		#endregion

		#region Design Alignment
		/// <summary>
		/// Key for AlignBottoms, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignBottoms = new ResKey("AlignBottoms", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignBottoms.png"),
			new Tuple<int, string>(134, "AlignBottoms.svg")
	   });
		/// <summary>
		/// Key for AlignCenters, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignCenters = new ResKey("AlignCenters", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignCenters.png"),
			new Tuple<int, string>(134, "AlignCenters.svg")
	   });
		/// <summary>
		/// Key for AlignLefts, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignLefts = new ResKey("AlignLefts", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignLefts.png"),
			new Tuple<int, string>(134, "AlignLefts.svg")
	   });
		/// <summary>
		/// Key for AlignMiddles, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignMiddles = new ResKey("AlignMiddles", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignMiddles.png"),
			new Tuple<int, string>(134, "AlignMiddles.svg")
	   });
		/// <summary>
		/// Key for AlignRights, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignRights = new ResKey("AlignRights", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignRights.png"),
			new Tuple<int, string>(134, "AlignRights.svg")
	   });
		/// <summary>
		/// Key for AlignTops, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey AlignTops = new ResKey("AlignTops", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "AlignTops.png"),
			new Tuple<int, string>(134, "AlignTops.svg")
	   });
		#endregion
		#region Binding
		/// <summary>
		/// Key for BindingNew24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey BindingNew24 = new ResKey("BindingNew24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "BindingNew24.png"),
			new Tuple<int, string>(134, "BindingNew24.svg")
	   });
		#endregion
		#region BringToFront
		/// <summary>
		/// Key for BringToFront, 16x16 pixels scaled to 96 and 144% of native size
		/// </summary>
		public static readonly ResKey BringToFront = new ResKey("BringToFront", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "BringToFront.png"),
			new Tuple<int, string>(144, "BringToFront.svg")
	   });
		/// <summary>
		/// Key for BringToFront1, 16x16 pixels scaled to 96 and 144% of native size
		/// </summary>
		public static readonly ResKey BringToFront1 = new ResKey("BringToFront1", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "BringToFront1.png"),
        new Tuple<int, string>(144, "BringToFront1.svg")
	   });
		#endregion
		#region DesignInterfacing48
		/// <summary>
		/// Key for DesignInterfacing48, 90x48 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DesignInterfacing48 = new ResKey("DesignInterfacing48", typeof(IconSet), 90, 48, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DesignInterfacing48.png"),
			new Tuple<int, string>(134, "DesignInterfacing48.svg")
	   });
		#endregion
		#region DesignUpgrade
		/// <summary>
		/// Key for DesignUpgrade16, 16x16 pixels scaled to 96, 144 and 201% of native size
		/// </summary>
		public static readonly ResKey DesignUpgrade16 = new ResKey("DesignUpgrade16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DesignUpgrade16.png"),
			new Tuple<int, string>(144, "DesignUpgrade24.png"),
			new Tuple<int, string>(201, "DesignUpgrade16.svg")
	   });

        /// <summary>
        /// Key for DesignUpgrade24, 24x24 pixels scaled to 96 and 134% of native size
        /// </summary>
        public static readonly ResKey DesignUpgrade24 = new ResKey("DesignUpgrade24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DesignUpgrade24.png"),
			new Tuple<int, string>(134, "DesignUpgrade24.svg")
	   });
		/// <summary>
		/// Key for DesignUpgradeBig, 86x67 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DesignUpgradeBig = new ResKey("DesignUpgradeBig", typeof(IconSet), 86, 67, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DesignUpgradeBig.png"),
			new Tuple<int, string>(134, "DesignUpgradeBig.svg")
		});
		#endregion
		#region DesignValidation16
		/// <summary>
		/// Key for DesignValidation16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DesignValidation16 = new ResKey("DesignValidation16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DesignValidation16.png"),
			new Tuple<int, string>(134, "DesignValidation16.svg")
	   });
		#endregion
		#region DeviceBind24
		/// <summary>
		/// Key for DeviceBind24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceBind24 = new ResKey("DeviceBind24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceBind24.png"),
			new Tuple<int, string>(134, "DeviceBind24.svg")
	   });
		#endregion
		#region DeviceLog16
		/// <summary>
		/// Key for DeviceLog16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceLog16 = new ResKey("DeviceLog16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceLog16.png"),
			new Tuple<int, string>(134, "DeviceLog16.svg")
	   });
		#endregion
		#region DeviceNew24
		/// <summary>
		/// Key for DeviceNew24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceNew24 = new ResKey("DeviceNew24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceNew24.png"),
			new Tuple<int, string>(134, "DeviceNew24.svg")
	   });
		#endregion
		#region DeviceUpdate24
		/// <summary>
		/// Key for DeviceUpdate24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceUpdate24 = new ResKey("DeviceUpdate24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceUpdate24.png"),
			new Tuple<int, string>(134, "DeviceUpdate24.svg")
	   });
		#endregion
		#region DeviceWarning24
		/// <summary>
		/// Key for DeviceWarning24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceWarning24 = new ResKey("DeviceWarning24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceWarning24.png"),
			new Tuple<int, string>(134, "DeviceWarning24.svg")
	   });
		/// <summary>
		/// Key for DeviceWarningBig, 86x88 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey DeviceWarningBig = new ResKey("DeviceWarningBig", typeof(IconSet), 86, 88, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "DeviceWarningBig.png"),
			new Tuple<int, string>(134, "DeviceWarningBig.svg")
	   });
		#endregion
		#region Event
		/// <summary>
		/// This key is 16x16 pixels, with a bitmap at 96 and a vector file at 134 like its
		/// neighbours. Its name and file names carry no size suffix, so callers must use it exactly
		/// as spelled here.
		/// </summary>
		public static readonly ResKey EventActionOff = new ResKey("EventActionOff", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionOff.png"),
	   new Tuple<int, string>(134, "EventActionOff.svg")
	   });
		/// <summary>
		/// Key for EventActionOffWarning16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionOffWarning16 = new ResKey("EventActionOffWarning16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionOffWarning16.png"),
			new Tuple<int, string>(134, "EventActionOffWarning16.svg")
	   });
		/// <summary>
		/// Key for EventActionOnWarning16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionOnWarning16 = new ResKey("EventActionOnWarning16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionOnWarning16.png"),
			new Tuple<int, string>(134, "EventActionOnWarning16.svg")
	   });
		/// <summary>
		/// Key for EventNew24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventNew24 = new ResKey("EventNew24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventNew24.png"),
			new Tuple<int, string>(134, "EventNew24.svg")
	   });
		#endregion

		#region Generate
		/// <summary>
		/// Key for GenerateTGI_Offline24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey GenerateTGI_Offline24 = new ResKey("GenerateTGI_Offline24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "GenerateTGI_Offline24.png"),
			new Tuple<int, string>(134, "GenerateTGI_Offline24.svg")
	   });
		/// <summary>
		/// Key for GenerateTGI_Offline, 86x88 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey GenerateTGI_Offline = new ResKey("GenerateTGI_Offline", typeof(IconSet), 86, 88, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "GenerateTGI_Offline.png"),
			new Tuple<int, string>(134, "GenerateTGI_Offline.svg")
	   });
		/// <summary>
		/// Key for GenerateTGI_Online16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey GenerateTGI_Online16 = new ResKey("GenerateTGI_Online16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "GenerateTGI_Online16.png"),
			new Tuple<int, string>(134, "GenerateTGI_Online16.svg")
	   });
		/// <summary>
		/// Key for GenerateTGI_Online, 86x88 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey GenerateTGI_Online = new ResKey("GenerateTGI_Online", typeof(IconSet), 86, 88, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "GenerateTGI_Online.png"),
			new Tuple<int, string>(134, "GenerateTGI_Online.svg")
	   });

		#endregion
		#region IncludeSimulatorKey48
		/// <summary>
		/// Key for IncludeSimulatorKey48, 90x48 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey IncludeSimulatorKey48 = new ResKey("IncludeSimulatorKey48", typeof(IconSet), 90, 48, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "IncludeSimulatorKey48.png"),
			new Tuple<int, string>(134, "IncludeSimulatorKey48.svg")
	   });
		#endregion

		#region Design Alignment
		/// <summary>
		/// Key for MakeHorizontalSpacingEqual, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MakeHorizontalSpacingEqual = new ResKey("MakeHorizontalSpacingEqual", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MakeHorizontalSpacingEqual.png"),
			new Tuple<int, string>(134, "MakeHorizontalSpacingEqual.svg")
	   });
		/// <summary>
		/// Key for MakeSameHeight, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MakeSameHeight = new ResKey("MakeSameHeight", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MakeSameHeight.png"),
			new Tuple<int, string>(134, "MakeSameHeight.svg")
	   });
		/// <summary>
		/// Key for MakeSameSize, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MakeSameSize = new ResKey("MakeSameSize", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MakeSameSize.png"),
			new Tuple<int, string>(134, "MakeSameSize.svg")
	   });
		/// <summary>
		/// Key for MakeSameWidth, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MakeSameWidth = new ResKey("MakeSameWidth", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MakeSameWidth.png"),
			new Tuple<int, string>(134, "MakeSameWidth.svg")
	   });
		/// <summary>
		/// Key for MakeVerticalSpacingEqual, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MakeVerticalSpacingEqual = new ResKey("MakeVerticalSpacingEqual", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MakeVerticalSpacingEqual.png"),
			new Tuple<int, string>(134, "MakeVerticalSpacingEqual.svg")
	   });
		#endregion
		#region MenuAnchorControl
		/// <summary>
		/// Key for MenuAnchorControl, 105x40 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey MenuAnchorControl = new ResKey("MenuAnchorControl", typeof(IconSet), 105, 40, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "MenuAnchorControl.png"),
			new Tuple<int, string>(134, "MenuAnchorControl.svg")
	   });
		#endregion
		#region Page
		/// <summary>
		/// Key for PageNew16, 16x16 pixels scaled to 96, 144 and 201% of native size
		/// </summary>
		public static readonly ResKey PageNew16 = new ResKey("PageNew16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "PageNew16.png"),
			new Tuple<int, string>(144, "PageNew24.png"),
			new Tuple<int, string>(201, "PageNew16.svg")
	   });
		/// <summary>
		/// Key for PageSizeIcon, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey PageSizeIcon = new ResKey("PageSizeIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "PageSizeIcon.png"),
			new Tuple<int, string>(134, "PageSizeIcon.svg")
	   });
		/// <summary>
		/// Key for PageTools16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey PageTools16 = new ResKey("PageTools16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "PageTools16.png"),
			new Tuple<int, string>(134, "PageTools16.svg")
	   });
		/// <summary>
		/// Key for PointPositionIcon, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey PointPositionIcon = new ResKey("PointPositionIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "PointPositionIcon.png"),
			new Tuple<int, string>(134, "PointPositionIcon.svg")
	   });
		#endregion
		#region Image
		/// <summary>
		/// Key for ReplaceImage16, 16x16 pixels scaled to 96, 144 and 201% of native size
		/// </summary>
		public static readonly ResKey ReplaceImage16 = new ResKey("ReplaceImage16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ReplaceImage16.png"),
			new Tuple<int, string>(144, "ReplaceImage24.png"),
			new Tuple<int, string>(201, "ReplaceImage16.svg")
	   });

        /// <summary>
        /// Key for ReplaceImage24, 24x24 pixels scaled to 96 and 134% of native size
        /// </summary>
        public static readonly ResKey ReplaceImage24 = new ResKey("ReplaceImage24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ReplaceImage24.png"),
			new Tuple<int, string>(134, "ReplaceImage24.svg")
	   });
		#endregion
		#region Style
		/// <summary>
		/// Key for ReplaceStyle16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey ReplaceStyle16 = new ResKey("ReplaceStyle16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ReplaceStyle16.png"),
			new Tuple<int, string>(134, "ReplaceStyle16.svg")
	   });
		#endregion
		#region RunUniplayClient24
		/// <summary>
		/// Key for RunUniplayClient24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey RunUniplayClient24 = new ResKey("RunUniplayClient24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "RunUniplayClient24.png"),
			new Tuple<int, string>(134, "RunUniplayClient24.svg")
	   });
		#endregion
		#region Page
		/// <summary>
		/// Key for RunPage, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey RunPage = new ResKey("RunPage", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "RunPage.png"),
			new Tuple<int, string>(134, "RunPage.svg")
	   });
		/// <summary>
		/// Key for SelectionSizeIcon, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey SelectionSizeIcon = new ResKey("SelectionSizeIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "SelectionSizeIcon.png"),
			new Tuple<int, string>(134, "SelectionSizeIcon.svg")
	   });
		#endregion
		#region SendToBack
		/// <summary>
		/// Key for SendToBack, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey SendToBack = new ResKey("SendToBack", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "SendToBack.png"),
			new Tuple<int, string>(134, "SendToBack.svg")
	   });
		/// <summary>
		/// Key for SendToBack1, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey SendToBack1 = new ResKey("SendToBack1", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "SendToBack1.png"),
			new Tuple<int, string>(134, "SendToBack1.svg")
	   });
		#endregion
		#region ShowOutliners
		/// <summary>
		/// Key for ShowOutliners, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey ShowOutliners = new ResKey("ShowOutliners", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ShowOutliners.png"),
			new Tuple<int, string>(134, "ShowOutliners.svg")
	   });
		#endregion
		#region SnapToObjects
		/// <summary>
		/// Key for SnapToObjects, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey SnapToObjects = new ResKey("SnapToObjects", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "SnapToObjects.png"),
			new Tuple<int, string>(134, "SnapToObjects.svg")
	   });
		#endregion
		#region StartupPage16
		/// <summary>
		/// Key for StartupPage16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey StartupPage16 = new ResKey("StartupPage16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "StartupPage16.png"),
			new Tuple<int, string>(134, "StartupPage16.svg")
	   });
		#endregion
		#region Styling
		/// <summary>
		/// Key for Styling16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey Styling16 = new ResKey("Styling16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "Styling16.png"),
			new Tuple<int, string>(134, "Styling16.svg")
	   });
		#endregion
		#region SystemParameter_16
		/// <summary>
		/// Key for SystemParameter_16, 16x16 pixels scaled to 96, 134% of native size
		/// </summary>
		public static readonly ResKey SystemParameter_16 = new ResKey("SystemParameter_16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "SystemParameter_16.png"),
			new Tuple<int, string>(134, "SystemParameter_16.svg")
	   });
		#endregion
		#region TargetMenu
		/// <summary>
		/// Key for TargetMenu, 61x83 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey TargetMenu = new ResKey("TargetMenu", typeof(IconSet), 61, 83, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "TargetMenu.png"),
			new Tuple<int, string>(134, "TargetMenu.svg")
	   });
		#endregion
		#region TestPageSize16
		/// <summary>
		/// Key for TestPageSize16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey TestPageSize16 = new ResKey("TestPageSize16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "TestPageSize16.png"),
			new Tuple<int, string>(134, "TestPageSize16.svg")
	   });
		#endregion
		#region Variable
		/// <summary>
		/// Key for Variable16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey Variable16 = new ResKey("Variable16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "Variable16.png"),
			new Tuple<int, string>(134, "Variable16.svg")
	   });
		#endregion
		#region Items
		/// <summary>
		/// Key for itemDeviceBig, 86x67 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemDeviceBig = new ResKey("itemDeviceBig", typeof(IconSet), 86, 67, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemDeviceBig.png"),
			new Tuple<int, string>(134, "itemDeviceBig.svg")
	   });
		/// <summary>
		/// Key for itemPage, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemPage = new ResKey("itemPage", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemPage.png"),
			new Tuple<int, string>(134, "itemPage.svg")
	   });
		/// <summary>
		/// Key for pageValidation16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey pageValidation16 = new ResKey("pageValidation16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "pageValidation16.png"),
			new Tuple<int, string>(134, "pageValidation16.svg")
	   });
		/// <summary>
		/// Key for saveIcon, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey saveIcon = new ResKey("saveIcon", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "saveIcon.png"),
			new Tuple<int, string>(134, "SaveIcon.svg")
	   });
		/// <summary>
		/// Key for toolProperties, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey toolProperties = new ResKey("toolProperties", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "toolProperties.png"),
			new Tuple<int, string>(134, "toolProperties.svg")
	   });
		/// <summary>
		/// Key for upload, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey upload = new ResKey("upload", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "upload.png"),
			new Tuple<int, string>(134, "upload.svg")
	   });
		/// <summary>
		/// Key for itemEncryptedHMILibrary16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemEncryptedHMILibrary16 = new ResKey("itemEncryptedHMILibrary16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemEncryptedHMILibrary16.png"),
			new Tuple<int, string>(134, "itemEncryptedHMILibrary16.svg")
	   });
		/// <summary>
		/// Key for itemImageEncrypted16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemImageEncrypted16 = new ResKey("itemImageEncrypted16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemImageEncrypted16.png"),
			new Tuple<int, string>(134, "itemImageEncrypted16.svg")
	   });
		/// <summary>
		/// Key for itemImage, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemImage = new ResKey("itemImage", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemImage.png"),
			new Tuple<int, string>(134, "itemImage.svg")
	   });
		/// <summary>
		/// Key for itemPageEncrypted, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemPageEncrypted = new ResKey("itemPageEncrypted", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemPageEncrypted.png"),
			new Tuple<int, string>(134, "itemPageEncrypted.svg")
	   });
		/// <summary>
		/// Key for itemDeviceEncrypted16, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemDeviceEncrypted16 = new ResKey("itemDeviceEncrypted16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemDeviceEncrypted16.png"),
			new Tuple<int, string>(134, "itemDeviceEncrypted16.svg")
	   });
		/// <summary>
		/// Key for IndexArrow, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey IndexArrow = new ResKey("IndexArrow", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "IndexArrow.png"),
			new Tuple<int, string>(134, "IndexArrow.svg")
	   });
		/// <summary>
		/// Key for itemControl, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey itemControl = new ResKey("itemControl", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "itemControl.png"),
			new Tuple<int, string>(134, "itemControl.svg")
	   });
		#endregion
		#region Event Action
		/// <summary>
		/// Key for EventActionGotoPage, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionGotoPage = new ResKey("EventActionGotoPage", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionGotoPage.png"),
			new Tuple<int, string>(134, "EventActionGotoPage.svg")
	   });
		/// <summary>
		/// Key for EventActionDisplayPanel, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionDisplayPanel = new ResKey("EventActionDisplayPanel", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionDisplayPanel.png"),
			new Tuple<int, string>(134, "EventActionDisplayPanel.svg")
	   });
		/// <summary>
		/// Key for EventActionOpenKeyPad, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionOpenKeyPad = new ResKey("EventActionOpenKeyPad", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionOpenKeyPad.png"),
			new Tuple<int, string>(134, "EventActionOpenKeyPad.svg")
	   });
		/// <summary>
		/// Key for EventActionStatement, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionStatement = new ResKey("EventActionStatement", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionStatement.png"),
			new Tuple<int, string>(134, "EventActionStatement.svg")
	   });
		/// <summary>
		/// Key for EventActionSetVariable, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionSetVariable = new ResKey("EventActionSetVariable", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionSetVariable.png"),
			new Tuple<int, string>(134, "EventActionSetVariable.svg")
	   });
		/// <summary>
		/// Key for EventActionExecCommand, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionExecCommand = new ResKey("EventActionExecCommand", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionExecCommand.png"),
			new Tuple<int, string>(134, "EventActionExecCommand.svg")
	   });
		/// <summary>
		/// Key for EventActionIncDec, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionIncDec = new ResKey("EventActionIncDec", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionIncDec.png"),
			new Tuple<int, string>(134, "EventActionIncDec.svg")
	   });
		/// <summary>
		/// Key for EventActionCopyValue, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionCopyValue = new ResKey("EventActionCopyValue", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionCopyValue.png"),
			new Tuple<int, string>(134, "EventActionCopyValue.svg")
	   });
		/// <summary>
		/// Key for EventActionToggle, 16x16 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey EventActionToggle = new ResKey("EventActionToggle", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "EventActionToggle.png"),
			new Tuple<int, string>(134, "EventActionToggle.svg")
	   });
		#endregion
		#region HMI Library
		/// <summary>
		/// Key for HMILibraryNew24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey HMILibraryNew24 = new ResKey("HMILibraryNew24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "HMILibraryNew24.png"),
			new Tuple<int, string>(134, "HMILibraryNew24.svg")
	   });
		/// <summary>
		/// Key for HmiLocalVar16, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey HmiLocalVar16 = new ResKey("HmiLocalVar16", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "HmiLocalVar16.png"),
			new Tuple<int, string>(134, "HmiLocalVar16.svg")
	   });
		#endregion
		#region Grid
		/// <summary>
		/// Key for GridLayout16, 16x16 pixels scaled to 96 and 144% of native size
		/// </summary>
		public static readonly ResKey GridLayout16 = new ResKey("GridLayout16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "GridLayout16.png"),
			new Tuple<int, string>(144, "GridLayout16.svg")
	   });
		/// <summary>
		/// Key for CellLocation16, 16x16 pixels scaled to 96 and 144% of native size
		/// </summary>
		public static readonly ResKey CellLocation16 = new ResKey("CellLocation16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "CellLocation16.png"),
			new Tuple<int, string>(144, "CellLocation16.svg")
	   });
		/// <summary>
		/// Key for ColumnWidth16, 16x16 pixels scaled to 96 and 144% of native size
		/// </summary>
		public static readonly ResKey ColumnWidth16 = new ResKey("ColumnWidth16", typeof(IconSet), 16, 16, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ColumnWidth16.png"),
			new Tuple<int, string>(144, "ColumnWidth16.svg")
	   });
		#endregion
		#region Scale HMI
		/// <summary>
		/// Key for ScaleHMI_Center24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey ScaleHMI_Center24 = new ResKey("ScaleHMI_Center24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ScaleHMI_Center24.png"),
			new Tuple<int, string>(134, "ScaleHMI_Center24.svg")
	   });
		/// <summary>
		/// Key for ScaleHMI_Enlarge24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey ScaleHMI_Enlarge24 = new ResKey("ScaleHMI_Enlarge24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ScaleHMI_Enlarge24.png"),
			new Tuple<int, string>(134, "ScaleHMI_Enlarge24.svg")
	   });
		/// <summary>
		/// Key for ScaleHMI_Stretch24, 24x24 pixels scaled to 96 and 134% of native size
		/// </summary>
		public static readonly ResKey ScaleHMI_Stretch24 = new ResKey("ScaleHMI_Stretch24", typeof(IconSet), 24, 24, new Tuple<int, string>[]
		{
			new Tuple<int, string>( 96, "ScaleHMI_Stretch24.png"),
			new Tuple<int, string>(134, "ScaleHMI_Stretch24.svg")
	   });
		#endregion
		#endregion
	}
}
