namespace Jalvador.PlugIns.RoboTool.Properties
{
	/// <summary>
	/// The plug-in's settings; the options page binds to them and saves, reloads and resets them.
	/// </summary>
	internal sealed class Settings : global::System.Configuration.ApplicationSettingsBase
	{
		private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

		public static Settings Default
		{
			get
			{
				return defaultInstance;
			}
		}

		/// <summary>
		/// The model reference offered first when a new robot is defined; the last one chosen.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("")]
		public string DefaultNewRobot
		{
			get
			{
				return ((string)(this["DefaultNewRobot"]));
			}
			set
			{
				this["DefaultNewRobot"] = value;
			}
		}

		/// <summary>
		/// The first TABLE index tried for a new robot's data; robots get blocks of 100 from here.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("1000")]
		public int DefaultTABLE_StartIndex
		{
			get
			{
				return ((int)(this["DefaultTABLE_StartIndex"]));
			}
			set
			{
				this["DefaultTABLE_StartIndex"] = value;
			}
		}

		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool UseRobotProgramsForGTAToolsAndFrames
		{
			get
			{
				return ((bool)(this["UseRobotProgramsForGTAToolsAndFrames"]));
			}
			set
			{
				this["UseRobotProgramsForGTAToolsAndFrames"] = value;
			}
		}

		/// <summary>
		/// The axis parameter names listed among the common ones; the rest are listed as rare.
		/// </summary>
		[global::System.Configuration.ApplicationScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
		public global::System.Collections.Specialized.StringCollection CommonParameters
		{
			get
			{
				return ((global::System.Collections.Specialized.StringCollection)(this["CommonParameters"]));
			}
		}

		/// <summary>
		/// Whether the jog window asks to enable the 3D visualizer when it opens.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool Show3DToolMessage
		{
			get
			{
				return ((bool)(this["Show3DToolMessage"]));
			}
			set
			{
				this["Show3DToolMessage"] = value;
			}
		}

		/// <summary>
		/// Whether the 3D visualizer follows the jog window (the last answer to that question).
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("False")]
		public bool Enable3DTool
		{
			get
			{
				return ((bool)(this["Enable3DTool"]));
			}
			set
			{
				this["Enable3DTool"] = value;
			}
		}

		/// <summary>
		/// Whether a validation of the robot definitions that finds nothing says so.
		/// </summary>
		[global::System.Configuration.UserScopedSettingAttribute()]
		[global::System.Configuration.DefaultSettingValueAttribute("True")]
		public bool ShowValidationSuccessMsg
		{
			get
			{
				return ((bool)(this["ShowValidationSuccessMsg"]));
			}
			set
			{
				this["ShowValidationSuccessMsg"] = value;
			}
		}
	}
}
