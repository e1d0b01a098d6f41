namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains value mapping configuration data.
	/// </summary>
	[Serializable]
	public class UISetupParameterValueMap : UISetupParameterBase
	{
		#region Properties

		/// <summary>
		/// Gets the value.
		/// </summary>
		[XmlAttribute("Value")]
		public string Value { get; set; }

		#endregion Properties
	}
}
