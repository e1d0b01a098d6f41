/*
 * Shows read-only, in the capture category, how many capture buffers the configured channels need
 * against how many exist, as text such as "3/8". Both numbers come from the config's
 * LoadCalculator. A ScopeTarget change on any channel re-raises Value, both buffer counts and
 * Description, because all of them depend on the channel targets. Without a config or a
 * calculator, Value shows a not-available string and the counts are 0. Dispose unhooks every
 * channel.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Jalvador.BaseLib;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ScopeLoadPropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
   {
      protected ScopeConfig _config;
      private ResourceDictionary _resourceDictionary;

      public ScopeLoadPropertyDescriptor(ScopeConfig config, ResourceDictionary resourceDictionary)
      {
         _config = config;
         _resourceDictionary = resourceDictionary;

         // This subscribes to the channels present now; Dispose unhooks them by walking the same
         // Channels collection.
         foreach(var ch in _config.Channels)
         {
            ch.PropertyChanged += OnChannelPropertyChanged;
         }
      }

      private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if(e.PropertyName == nameof(ScopeChannel.ScopeTarget))
         {
            NotifyPropertyChanged(nameof(Value));
            NotifyPropertyChanged(nameof(UsedBuffers));
            NotifyPropertyChanged(nameof(AvailableBuffers));
            NotifyPropertyChanged(nameof(Description));
         }
      }

      #region IPropertyItemDescriptor
      public bool IsReadOnly => true;
      public object Value
      {
         get
         {
            if (_config == null)
            {
               return Jalvador.SharedLibrary.Properties.Localizable.StrNA;
            }

            if (_config.LoadCalculator == null)
            {
               return Jalvador.SharedLibrary.Properties.Localizable.StrNA;
            }

            // Each read asks the calculator afresh, so the text follows the latest targets without
            // any caching.
            return string.Format("{0}/{1}", _config.LoadCalculator.CalculateLoad(_config), _config.LoadCalculator.GetMaxLoad(_config));
         }
         // The setter ignores writes, which matches IsReadOnly.
         set { }
      }

      public uint UsedBuffers
      {
         get
         {
            if (_config == null || _config.LoadCalculator == null)
            {
               return 0;
            }

            return _config.LoadCalculator.CalculateLoad(_config);
         }
      }

      public uint AvailableBuffers
      {
         get
         {
            if (_config == null || _config.LoadCalculator == null)
            {
               return 0;
            }

            return _config.LoadCalculator.GetMaxLoad(_config); ;
         }
      }

      public bool CanResetValue => false;
      #endregion

      #region IMemberDescriptor
      public string DisplayName => Localizable.StrBuffers;
      public DataTemplate DisplayNameTemplate { get { return null; } }
      public string Description 
      {         
         get
         {
            // Example: 9 used against 8 available selects the not-enough text; with no calculator
            // both counts are 0, so 0 <= 0 keeps the normal text.
            if(UsedBuffers <= AvailableBuffers)
            {
               return Localizable.StrRequiredCaptureBuffersForCurrentConfiguredChannels_;
            }

            return Localizable.StrNotEnoughCaptureBuffers;
         }
      }
      public string Category => Localizable.StrCapture;
      public Type Type => typeof(string);
      /// <summary>
      /// The "dtBuffers" entry is looked up only when a dictionary was supplied.
      /// </summary>
      public DataTemplate EditorTemplate => _resourceDictionary == null ? null :  _resourceDictionary["dtBuffers"] as DataTemplate;
      #endregion

      #region Dispose
      public void Dispose()
      {
         if (_config != null)
         {
            foreach(var ch in _config.Channels)
            {
               ch.PropertyChanged -= OnChannelPropertyChanged;
            }
            _config = null;
         }
      }
      #endregion

      public void ResetValue() { }
   }
}
