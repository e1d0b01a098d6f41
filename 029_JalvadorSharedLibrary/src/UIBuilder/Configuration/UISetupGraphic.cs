namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration for different cases structure switch graphic representation.
	/// </summary>
	[Serializable]
	public class UISetupGraphic : UISetupObject
	{
		#region Types

		/// <summary>
		/// Contains different cases constants.
		/// </summary>
		public enum GraphicType
		{
			/// <summary>
			/// Step switch graphic.
			/// </summary>
			[XmlEnum(@"StepSwitch")]
			StepSwitch,

			/// <summary>
			/// Curve switch graphic.
			/// </summary>
			[XmlEnum(@"CurveSwitch")]
			CurveSwitch
		}

		/// <summary>
		/// Contains change constants.
		/// </summary>
		public enum ChangeType
		{
			/// <summary>
			/// The switch never changes.
			/// </summary>
			[XmlEnum(@"No")]
			No,

			/// <summary>
			/// The switch changes of value is positive.
			/// </summary>
			[XmlEnum(@"WhenPositive")]
			WhenPositive,

			/// <summary>
			/// The switch changes of value is negative.
			/// </summary>
			[XmlEnum(@"WhenNegative")]
			WhenNegative
		}

		/// <summary>
		/// Contains orientation constants.
		/// </summary>
		public enum GraphicOrientation
		{
			/// <summary>
			/// Left to right orientation.
			/// </summary>
			[XmlEnum(@"LeftToRight")]
			LeftToRight,

			/// <summary>
			/// Right to left orientation.
			/// </summary>
			[XmlEnum(@"RightToLeft")]
			RightToLeft
		}

		/// <summary>
		/// Contains colour constants.
		/// </summary>
		public enum GraphicColours
		{
			/// <summary>
			/// Standard line colour.
			/// </summary>
			Standard,

			/// <summary>
			/// Line colour indicating a trigger.
			/// </summary>
			Trigger
		}

		#endregion Types

		#region Properties

		/// <summary>
		/// Gets the type of graphic.
		/// </summary>
		[XmlAttribute("Type")]
		public GraphicType TypeOfGraphic { get; set; }

		/// <summary>
		/// Gets the change type of the switch position.
		/// </summary>
		[XmlAttribute("Change")]
		public ChangeType Change { get; set; }

		/// <summary>
		/// Gets a flag indicating whether show axes.
		/// </summary>
		[XmlAttribute("ShowAxes")]
		[DefaultValue(false)]
		public bool ShowAxes { get; set; }

		/// <summary>
		/// Gets the beginning graph level.
		/// </summary>
		[XmlAttribute("InitialLevel")]
		public int InitialLevel { get; set; }

		/// <summary>
		/// Gets the ending graph level.
		/// </summary>
		[XmlAttribute("EndLevel")]
		public int EndLevel { get; set; }

		/// <summary>
		/// Gets the value at which switch happens.
		/// </summary>
		[XmlAttribute("SwitchValue")]
		public int SwitchValue { get; set; }

		/// <summary>
		/// Gets the graphic orientation.
		/// </summary>
		[XmlAttribute("Orientation")]
		[DefaultValue(GraphicOrientation.LeftToRight)]
		public GraphicOrientation Orientation { get; set; }

		/// <summary>
		/// Gets the graphic colour.
		/// </summary>
		[XmlAttribute("Colour")]
		[DefaultValue(GraphicColours.Standard)]
		public GraphicColours Colour { get; set; }

		#endregion Properties
	}
}
