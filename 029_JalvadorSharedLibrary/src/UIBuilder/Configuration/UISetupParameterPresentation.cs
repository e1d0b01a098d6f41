namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains parameter presentation setup data.
	/// </summary>
	[Serializable]
	public class UISetupParameterPresentation
	{
		#region Types

		/// <summary>
		/// Contains presentation settings types.
		/// </summary>
		public enum PresentationType
		{
			/// <summary>
			/// Radio buttons.
			/// </summary>
			[XmlEnum(@"RadioButtons")]
			RadioButtons,

			/// <summary>
			/// Direct number input.
			/// </summary>
			[XmlEnum(@"DirectNumber")]
			DirectNumber,

			/// <summary>
			/// Drop down list.
			/// </summary>
			[XmlEnum(@"DropDown")]
			DropDown,

			/// <summary>
			/// Drop down list template.
			/// </summary>
			[XmlEnum(@"DropDownTemplate")]
			DropDownTemplate,

			/// <summary>
			/// Graphic.
			/// </summary>
			[XmlEnum(@"Graphic")]
			Graphic,

			/// <summary>
			/// Reserved.
			/// </summary>
			[XmlEnum(@"Reserved")]
			Reserved,

			/// <summary>
			/// Label.
			/// </summary>
			[XmlEnum(@"Label")]
			Label,

			/// <summary>
			/// Function evaluation.
			/// </summary>
			[XmlEnum(@"FunctionEvaluation")]
			FunctionEvaluation,

			/// <summary>
			/// Data template.
			/// </summary>
			[XmlEnum(@"DataTemplate")]
			DataTemplate
		}

		#endregion Types

		#region Properties

		/// <summary>
		/// Gets the presentation.
		/// </summary>
		[XmlAttribute("Type")]
		public PresentationType Presentation { get; set; }

		/// <summary>
		/// Gets the units format.
		/// </summary>
		[XmlAttribute("UnitsFormat")]
		public string UnitsFormat { get; set; }

		/// <summary>
		/// Gets the tool tip data.
		/// </summary>
		public UISetupParameterToolTip ToolTip { get; set; }

		/// <summary>
		/// Gets the function call data.
		/// </summary>
		public UISetupFunctionCall Function { get; set; }

		/// <summary>
		/// Gets the flag indicating whether show parameter number.
		/// </summary>
		[DefaultValue(true)]
		[XmlAttribute("ShowParameterNumber")]
		public bool ShowParameterNumber { get; set; } = true;

		/// <summary>
		/// Gets dataTemplate key.
		/// </summary>
		[XmlAttribute("DataTemplate")]
		public string DataTemplateKey { get; set; }

		/// <summary>
		/// Gets dataTemplate container style key.
		/// </summary>
		[XmlAttribute("DataTemplateContainerStyle")]
		public string DataTemplateContainerStyleKey { get; set; }

		#endregion Properties
	}
}
