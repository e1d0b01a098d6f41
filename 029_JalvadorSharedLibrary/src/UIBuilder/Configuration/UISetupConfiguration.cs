namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Collections.ObjectModel;
	using System.Linq;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains configuration data.
	/// </summary>
	[Serializable]
	public class UISetupConfiguration : IUISetupConfigurationVersionProvider, IConditionsContainer
	{
		#region Properties

		/// <summary>
		/// Gets the configuration file version.
		/// </summary>
		[XmlAttribute("Version")]
		public double Version { get; set; }

		/// <summary>
		/// Gets the script data.
		/// </summary>
		[XmlElement("Script")]
		public UISetupScript Script { get; set; }

		/// <summary>
		/// Gets the conditions collection.
		/// </summary>
		[XmlArray("Conditions"), XmlArrayItem("ConditionsGroup")]
		public Collection<ConditionsGroup> Conditions { get; } = new();

		/// <summary>
		/// Gets the conditions group by identifier.
		/// </summary>
		/// <param name="id">The conditions group identifier.</param>
		/// <returns>The conditions group if found; <c>null</c> otherwise.</returns>
		public ConditionsGroup GetConditions(string id)
		{
			// Keys are compared case-sensitively and the first match wins if keys are duplicated;
			// a null id matches a group with no Key.
			return this.Conditions.FirstOrDefault(c => c.Key == id);
		}

		/// <summary>
		/// Gets the items dependencies.
		/// </summary>
		[XmlArray("Dependencies"), XmlArrayItem("Dependence")]
		public Collection<UISetupItemDependence> Dependencies { get; } = new();

		/// <summary>
		/// Gets the groups in the configuration.
		/// </summary>
		[XmlArray("Groups"), XmlArrayItem("Group")]
		public Collection<UISetupParameterGroup> Groups { get; } = new();

		/// <summary>
		/// Gets the parameters with which groups are filled.
		/// </summary>
		[XmlArray("Parameters"), XmlArrayItem("Parameter")]
		public Collection<UISetupParameter> Parameters { get; } = new();

		#endregion Properties
	}
}
