/*
 * String constants for the keys under which monitor lists, monitor groups, parameter-view options,
 * module identity, scope channels and cursors, jog settings, scaling and panel layout are stored.
 * Each is a const, so its text is compiled into every caller. Renaming a field only touches source
 * code, but changing a value changes the key every user reads and writes from then on.
 */
using System;

namespace Jalvador.DrivesLib.Models.Configuration
{
	public static class XmlKeys
	{
		/// <summary>
		/// Keys for the monitor list: the list and item element names, each monitor's index and
		/// sub-index, and two view flags.
		/// </summary>
		public const string s_keyMonitorsSettings = "MonitorsSettings";
		public const string s_keyMonitors = "Monitors";
		public const string s_keyMonitor = "Monitor";
		public const string s_keyIndex = "Index";
		public const string s_keySubIndex = "SubIndex";
		/// <summary>
		/// The field name is singular but the text is plural; only the text value acts as the key.
		/// </summary>
		public const string s_keyShowAllMonitor = "ShowAllMonitors";
		public const string s_keyIsPeriodicUpdateEnabled = "IsPeriodicUpdateEnabled";

		/// <summary>
		/// Keys for monitor groups and whether each group is shown expanded.
		/// </summary>
		public const string s_keyGroupId = "GroupId";
		public const string s_keyGroups = "Groups";
		public const string s_keyGroup = "Group";
		public const string s_keyIsExpanded = "IsExpanded";

		/// <summary>
		/// Keys for the parameter list and its view filters and tuning-view options.
		/// </summary>
		public const string s_keyParameters   = "Parameters";
		public const string s_keyParameter = "Parameter";
		public const string s_keyShowSubParams = "ShowSubParameters";
		public const string s_keyShowNotValid = "ShowNotValid";
		public const string s_keyShowNonDefaults = "ShowNonDefaults";
		public const string s_keyShowModifiedParameters = "ShowModifiedParameters";
		public const string s_keyOnlineTuning = "OnlineTuning";
		public const string s_keyManualTuning = "ManualTuning";
		public const string s_keyAutoShrinkDiagrams = "AutoShrinkDiagrams";

		public const string s_keyModule = "Module";
		public const string s_keyModuleID = "ModuleID";

		/// <summary>
		/// Keys for a scope setup: channels, sample count, address, resolution, trigger settings
		/// and pre-trigger, channel visibility, and the two cursors.
		/// </summary>
		public const string s_keyScope = "Scope";
		public const string s_keyChannels = "Channels";
		public const string s_keyChannel = "Channel";
		public const string s_keyNumSamples = "NumSamples";
		public const string s_keyAddress = "Address";
		public const string s_keyResolution = "Resolution";
		public const string s_keyTriggerChannel = "TriggerChannel";
		public const string s_keyTriggerValue = "TriggerValue";
		public const string s_keyTriggerMode = "TriggerMode";
		public const string s_keyPreTrigger = "PreTrigger";
		public const string s_keyIsVisible = "IsVisible";
		public const string s_keyEnableCursor = "EnableCursor";
		public const string s_keyCursorMode = "CursorMode";
		public const string s_keyCursor1 = "Cursor1";
		public const string s_keyCursor2 = "Cursor2";
		/// <summary>
		/// Generic keys for an automatic flag and a minimum/maximum range.
		/// </summary>
		public const string s_keyAuto = "Auto";
		public const string s_keyMin = "Min";
		public const string s_keyMax = "Max";
		/// <summary>
		/// Jog and P-jog each have an internal and an external settings key, four keys in all.
		/// </summary>
		public const string s_keyJogSettings = "JogSettings";
		public const string s_keyJogExternalSettings = "JogExternalSettings";
		public const string s_keyPJogSettings = "PJogSettings";
		public const string s_keyPJogExternalSettings = "PJogExternalSettings";
		public const string s_keyValue = "Value";
		public const string s_keyAutoPosition = "AutoPosition";
		/// <summary>
		/// The stored texts are "LabelX" and "LabelY", not the field names.
		/// </summary>
		public const string s_keyLabelPosX = "LabelX";
		public const string s_keyLabelPosY = "LabelY";

		public const string s_keyScalingMode = "ScalingMode";
		public const string s_keyScalingGroup = "ScalingGroup";

		public const string s_keyPanelsSettings = "PanelsSettings";
		public const string s_keyMovePanel = "MovePanel";
		public const string s_keyConfigurationPanel = "ConfigurationPanel";

		public const string s_keyAutoHide = "AutoHide";
		
	}
}
