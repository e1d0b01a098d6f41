namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains function parameter setup data.
	/// </summary>
	[Serializable]
	public class UISetupFunctionParameter
	{
		#region Properties

		/// <summary>
		/// Gets or sets value type.
		/// </summary>
		[DefaultValue(UISetupParameterBase.ParameterType.Parameter)]
		[XmlAttribute("Type")]
		public UISetupParameterBase.ParameterType Type { get; set; }

		/// <summary>
		/// Gets the object identifier.
		/// </summary>
		[XmlAttribute("ObjectId")]
		public string ObjectId { get; set; }

		/// <summary>
		/// Gets the object index. -1 should be provided if id is for a parameter group.
		/// </summary>
		[XmlAttribute("ObjectIndex")]
		public string ObjectIndex { get; set; }

		#endregion Properties
	}
}
