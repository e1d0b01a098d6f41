namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupParameterBase : UISetupItem
	{
		#region Properties

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		[XmlAttribute("Id")]
		public string Id { get; set; }

		/// <summary>
		/// Gets the type.
		/// </summary>
		[DefaultValue(ParameterType.Parameter)]
		[XmlAttribute("Type")]
		public ParameterType Type { get; set; }

		/// <summary>
		/// Gets the index.
		/// </summary>
		[XmlAttribute("Index")]
		[DefaultValue(-1)]
		public int Index { get; set; } = -1;

		#endregion Properties

		#region Types

		/// <summary>
		/// Contains parameter types.
		/// </summary>
		public enum ParameterType
		{
			/// <summary>
			/// Regular parameter.
			/// </summary>
			[XmlEnum(@"Parameter")]
			Parameter,

			/// <summary>
			/// Encoder parameter.
			/// </summary>
			[XmlEnum(@"InfoEncoder")]
			InfoEncoder,

			/// <summary>
			/// Monitor parameter.
			/// </summary>
			[XmlEnum(@"Monitor")]
			Monitor,
			[XmlEnum(@"Text")]
			Text
		}

		#endregion Types
	}
}
