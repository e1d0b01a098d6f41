namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains base class for structure setup elements.
	/// </summary>
	[Serializable]
	public abstract class UISetupItem : UISetupObject
	{
		#region Properties

		/// <summary>
		/// Gets the item dependencies.
		/// </summary>
		[XmlArray("Dependencies"), XmlArrayItem("Dependence")]
		public Collection<UISetupItemDependence> Dependencies { get; } = new();

		#endregion Properties
	}
}
