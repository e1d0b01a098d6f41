namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupParameter : UISetupParameterBase
	{
		#region Properties

		/// <summary>
		/// Gets or sets group identifier.
		/// </summary>
		[XmlAttribute("GroupId")]
		public string GroupId { get; set; }

		/// <summary>
		/// Gets the presentation.
		/// </summary>
		[XmlElement("Presentation")]
		public UISetupParameterPresentation Presentation { get; set; }

		/// <summary>
		/// Gets the values.
		/// </summary>
		[XmlArray("Values"), XmlArrayItem("Value")]
		public Collection<UISetupParameterValue> Values { get; } = new();

		/// <summary>
		/// Gets the flag indicating whether merge values.
		/// </summary>
		[XmlAttribute("MergeValues")]
		public bool MergeValues { get; set; }

		/// <summary>
		/// Gets the globalization identifier of the graphic header.
		/// </summary>
		[XmlAttribute("GraphicsHeader")]
		public string GraphicsHeader { get; set; }

		/// <summary>
		/// Gets the values filters.
		/// </summary>
		[XmlArray("ValuesFilters"), XmlArrayItem("Filter")]
		public Collection<UISetupValueFilter> ValuesFilters { get; } = new();

		/// <summary>
		/// Gets different cases switch law graphic data.
		/// </summary>
		[XmlArray("Graphics"), XmlArrayItem("Graphic")]
		public Collection<UISetupGraphic> Graphics { get; } = new();

		#endregion Properties
	}
}
