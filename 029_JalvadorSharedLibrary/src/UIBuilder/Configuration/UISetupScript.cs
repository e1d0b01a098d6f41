namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupScript
	{
		#region Properties

		/// <summary>
		/// Gets the script class name.
		/// </summary>
		[XmlAttribute("ClassName")]
		public string ClassName { get; set; }

		/// <summary>
		/// Gets the script referenced assemblies names.
		/// </summary>
		[XmlAttribute("ReferencedAssemblies")]
		public string ReferencedAssemblies { get; set; }

		/// <summary>
		/// Gets the script source code.
		/// </summary>
		[XmlElement("Source")]
		public string Source { get; set; }

		#endregion Properties
	}
}
