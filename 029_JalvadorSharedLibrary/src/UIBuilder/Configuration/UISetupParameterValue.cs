namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupParameterValue : UISetupObject
	{
		#region Properties

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		[XmlAttribute("Id")]
		public string Id { get; set; }

		/// <summary>
		/// Gets the value group identifier, that allows restricting values to the specific values only.
		/// </summary>
		[XmlAttribute("ValueGroup")]
		public string ValueGroup { get; set; }

		/// <summary>
		/// Gets the value mapping.
		/// </summary>
		[XmlElement]
		public UISetupParameterValueMap ValueMap { get; set; }

		/// <summary>
		/// Gets the filter identifier.
		/// </summary>
		[XmlAttribute("FilterId")]
		public string FilterId { get; set; }

		/// <summary>
		/// Gets the flag indicating whether include value.
		/// </summary>
		[XmlAttribute("FilterValue")]
		public bool FilterValue { get; set; }

		#endregion Properties
	}
}
