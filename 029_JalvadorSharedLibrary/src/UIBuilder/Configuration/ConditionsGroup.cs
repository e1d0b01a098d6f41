namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains conditions group.
	/// </summary>
	[Serializable]
	public class ConditionsGroup : ConditionsGroupBase
	{
		#region Properties

		/// <summary>
		/// Gets the condition key.
		/// </summary>
		[XmlAttribute("Key")]
		public string Key { get; set; }

		#endregion Properties
	}
}
