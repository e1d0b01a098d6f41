namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.ComponentModel;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains group data.
	/// </summary>
	[Serializable]
	public class UISetupParameterGroup : UISetupItem
	{
		#region Properties

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		[XmlAttribute("Id")]
		public string GroupId { get; set; }

		/// <summary>
		/// Gets the parent group identifier.
		/// </summary>
		[XmlAttribute("ParentGroupId")]
		public string ParentGroupId { get; set; }

		/// <summary>
		/// Gets the flag indicating whether show parameter number in header.
		/// </summary>
		[XmlAttribute("ShowPnInHeader")]
		public bool ShowParameterNumberInHeader { get; set; }

		/// <summary>
		/// Gets the flag indicating whether add separators between parameters.
		/// </summary>
		[XmlAttribute("AddSeparators")]
		public bool AddSeparators { get; set; }

		/// <summary>
		/// Gets the height share group name.
		/// </summary>
		[XmlAttribute("ShareHGroup")]
		public string ShareHeightGroup { get; set; }

		/// <summary>
		/// Gets the width share group name.
		/// </summary>
		[XmlAttribute("ShareWGroup")]
		public string ShareWidthGroup { get; set; }

		/// <summary>
		/// Gets the key of the template which can be me used for header.
		/// </summary>
		[XmlAttribute("HeaderTemplate")]
		public string HeaderTemplate { get; set; }

		/// <summary>
		/// Gets or sets the group orientation.
		/// </summary>
		[DefaultValue(GroupOrientation.Vertical)]
		[XmlAttribute("Orientation")]
		public GroupOrientation Orientation { get; set; } = GroupOrientation.Vertical;

		#endregion Properties

		/// <summary>
		/// Contains group orientation values.
		/// </summary>
		public enum GroupOrientation
		{
			/// <summary>
			/// Horizontal orientation.
			/// </summary>
			[XmlEnum(@"Horizontal")]
			Horizontal,

			/// <summary>
			/// Vertical orientation.
			/// </summary>
			[XmlEnum(@"Vertical")]
			Vertical
		}
	}
}
