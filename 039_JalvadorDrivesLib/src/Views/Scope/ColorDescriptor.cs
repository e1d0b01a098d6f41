/*
 * Describes one editable color setting for a property grid, held as a System.Drawing.Color and
 * moved to and from the ApplicationSettingsBase entry named by the constructor's property name.
 * LoadFrom and SaveTo both go through Value, so a stored string or Color will load, and changes
 * raise PropertyChanged for Value.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Binding = System.Windows.Data.Binding;
using CategoryAttribute = System.ComponentModel.CategoryAttribute;
using Color = System.Drawing.Color;
using ColorConverter = System.Windows.Media.ColorConverter;

namespace Jalvador.DrivesLib.Views.Scope
{
	public class ColorDescriptor: NotifyPropertyChangedBase, IPropertyItemDescriptor
	{
		private readonly string _displayName;

		public ColorDescriptor( string displayName, string category, string propertyName )
		{
			_displayName = displayName;
			_category = category;
			_propertyName = propertyName;
		}
		
		public void LoadFrom( ApplicationSettingsBase settings )
		{
			// A settings value that is neither a string nor a Color, including null, leaves the
			// current color unchanged.
			Value = settings[_propertyName];
		}

		public void SaveTo( ApplicationSettingsBase settings )
		{
			settings[_propertyName] = Value;
		}
		
		#region IPropertyItemDescriptor Membres

		public bool IsReadOnly => false;

		private Color _color;
		public object Value
		{
			get { return _color; }
			set
			{
				// Strings are parsed with the WPF ColorConverter and copied channel by channel;
				// e.g. "#FF0000" becomes A 255, R 255, G 0, B 0.
				var strVal = value as string;
				if (strVal != null)
				{
					var mediaColor = ColorConverter.ConvertFromString( strVal ) as System.Windows.Media.Color?;
					if (mediaColor.HasValue)
						value = Color.FromArgb( mediaColor.Value.A, mediaColor.Value.R, mediaColor.Value.G, mediaColor.Value.B );
				}

				if (value is Color)
				{
					var val = (Color) value;
					// Notification fires only on a real change, so reloading an identical value
					// stays silent.
					if (_color != val)
					{
						_color = val;
						NotifyPropertyChanged( "Value" );
					}
				}
			}
		}

		public bool CanResetValue => false;

		public void ResetValue()
		{
		}

		#endregion

		#region IMemberItemDescriptor Membres

		public string DisplayName { get { return _displayName; } }

		public DataTemplate DisplayNameTemplate { get { return null; } }

		public string Description { get { return null; } }

		private readonly string _category;
		public string Category => _category;

		public Type Type => typeof( Color );

	    public DataTemplate EditorTemplate => null;

		#endregion

		private readonly string _propertyName;

		public void Dispose()
		{
		}
	}
}
