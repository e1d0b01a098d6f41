namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupFunctionCall
	{
		#region Properties

		/// <summary>
		/// Gets the function name.
		/// </summary>
		[XmlAttribute("FunctionName")]
		public string FunctionName { get; set; }

		/// <summary>
		/// Gets the function parameters.
		/// </summary>
		[XmlArray("FunctionParameters"), XmlArrayItem("Parameter")]
		public Collection<UISetupFunctionParameter> Parameters { get; } = new();

		#endregion Properties
	}
}
