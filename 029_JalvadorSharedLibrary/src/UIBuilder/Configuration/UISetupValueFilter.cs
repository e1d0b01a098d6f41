namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains value filter.
	/// </summary>
	[Serializable]
	public class UISetupValueFilter
	{
		#region Properties

		/// <summary>
		/// Gets the filter identifier.
		/// </summary>
		[XmlAttribute("FilterId")]
		public string FilterId { get; set; }

		/// <summary>
		/// Gets the conditions collection.
		/// </summary>
		[XmlArray("Conditions"), XmlArrayItem("Condition")]
		public Collection<UISetupCondition> Conditions { get; } = new();

		#endregion Properties
	}
}
