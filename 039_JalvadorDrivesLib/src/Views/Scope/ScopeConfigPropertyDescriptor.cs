/*
 * Wraps one property of a ScopeConfig, chosen by reflection, as a property-grid item in the
 * capture category. Reads and writes go through the PropertyInfo on the config. The config's
 * change notifications are filtered to that property's name to re-raise Value, and Dispose
 * detaches from the config.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using Jalvador.BaseLib;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ScopeConfigPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
   {
      /// <summary>
      /// This field is protected, and the trigger-channel subclass reads the config's capabilities
      /// through it.
      /// </summary>
      protected ScopeConfig _config;
      private PropertyInfo _property;
      private ResourceDictionary _resourceDictionary;
      private string _displayName;
      private string _templateName;

      public ScopeConfigPropertyDescriptor(ScopeConfig config, PropertyInfo property, string displayName, string templateName, ResourceDictionary resourceDictionary)
      {
         _config = config;
         _config.PropertyChanged += OnChannelPropertyChanged;
         _property = property;
         _resourceDictionary = resourceDictionary;
         _displayName = displayName;
         _templateName = templateName;
      }

      #region IPropertyItemDescriptor
      public bool IsReadOnly => false;
      public virtual object Value
      {
         get { return _property.GetValue(_config); }
         // Incoming values are converted to the property's type first; for example, the string "5"
         // becomes int 5 for an int property, and a value that cannot convert makes
         // Convert.ChangeType throw.
         set { _property.SetValue(_config, Convert.ChangeType(value, _property.PropertyType)); }
      }
      public bool CanResetValue => false;
      #endregion

      #region IMemberDescriptor
      public string DisplayName => _displayName;
      public DataTemplate DisplayNameTemplate { get { return null; } }
      public string Description => string.Empty;
      public string Category => Localizable.StrCapture;
      public Type Type => _property.PropertyType;
      /// <summary>
      /// No template name means the default editor; a name whose entry is not a DataTemplate also
      /// yields null.
      /// </summary>
      public DataTemplate EditorTemplate => string.IsNullOrEmpty(_templateName) ? null : _resourceDictionary[_templateName] as DataTemplate;
      #endregion

      public ScopeConfig Config { get { return _config; } }

      #region Dispose
      public void Dispose()
      {
         if (_config != null)
         {
            _config.PropertyChanged -= OnChannelPropertyChanged;
            _config = null;
         }
      }
      #endregion
      #region Handling Channel Property change
      private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if(e.PropertyName == _property.Name)
         {
            NotifyPropertyChanged(nameof(Value));
         }
      }
      #endregion

      public void ResetValue() { }
   }
}
