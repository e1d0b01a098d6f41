namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains item dependence data.
	/// </summary>
	[Serializable]
	public class UISetupItemDependence : ConditionsGroupBase
	{
		#region Types

		/// <summary>
		/// Contains dependency types.
		/// </summary>
		public enum DependenceType
		{
			/// <summary>
			/// The element is accessible.
			/// </summary>
			[XmlEnum(@"Accessible")]
			Accessible,

			/// <summary>
			/// The element is accessible but value set to N/A.
			/// </summary>
			[XmlEnum(@"AccessibleValueNA")]
			AccessibleValueNA,

			/// <summary>
			/// The element is visible.
			/// </summary>
			[XmlEnum(@"Visible")]
			Visible
		}

		#endregion Types

		#region Properties

		/// <summary>
		/// Gets the dependency type.
		/// </summary>
		/// <value>
		/// The type.
		/// </value>
		[XmlAttribute("Type")]
		public DependenceType TypeOfDependency { get; set; }

		/// <summary>
		/// Gets the conditions group identifier.
		/// </summary>
		[XmlAttribute("ConditionsGroupId")]
		public string ConditionsGroupId { get; set; }

		#endregion Properties
	}
}
