namespace Jalvador.SharedLibrary.UIBuilder.Configuration
{
	using System.Xml.Serialization;
	using BaseLib;

	/// <summary>
	/// Contains configuration base data.
	/// </summary>
	public abstract class UISetupObject : NotifyPropertyChangedBase
	{
		#region Fields

		private string _text;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the object text.
		/// </summary>
		[XmlAttribute("Text")]
		public string Text
		{
			// Raises change notification only when the text really changes, so a localizer setting
			// the same text causes no UI update.
			get => this._text;
			set
			{
				if (this._text != value)
				{
					this._text = value;
					this.NotifyPropertyChanged(nameof(this.Text));
				}
			}
		}

		/// <summary>
		/// Gets the localization identifier.
		/// </summary>
		[XmlAttribute("LocalizationId")]
		public string LocalizationId { get; set; }

		#endregion Properties
	}
}
