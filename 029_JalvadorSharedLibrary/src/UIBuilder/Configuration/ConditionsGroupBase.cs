namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains base for conditions structures.
	/// </summary>
	[Serializable]
	public abstract class ConditionsGroupBase
	{
		#region Properties

		/// <summary>
		/// Gets the conditions collection.
		/// </summary>
		[XmlArray("Conditions"), XmlArrayItem("Condition")]
		public Collection<UISetupCondition> Conditions { get; } = new();

		#endregion Properties
	}
}
