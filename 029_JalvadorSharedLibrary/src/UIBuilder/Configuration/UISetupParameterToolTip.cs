namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System;
	using System.Xml.Serialization;

	/// <summary>
	/// Contains parameter tool tip setup data.
	/// </summary>
	[Serializable]
	public class UISetupParameterToolTip : UISetupObject
	{
		#region Properties

		/// <summary>
		/// Gets the dependence data.
		/// </summary>
		public UISetupItemDependence Dependence { get; set; }

		#endregion Properties
	}
}
