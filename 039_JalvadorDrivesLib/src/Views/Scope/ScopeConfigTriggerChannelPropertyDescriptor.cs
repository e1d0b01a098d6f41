/*
 * Specialises the reflected TriggerChannel property so the editor offers ScopeChannel objects
 * while the config stores an integer index. When the config allows changing the trigger channel,
 * the list starts with a "not set" placeholder followed by the supported trigger channels, so a
 * list position equals the stored index plus one. Otherwise the list holds only the first
 * supported channel and the value is fixed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.DrivesLib.Properties;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ScopeConfigTriggerChannelPropertyDescriptor : ScopeConfigPropertyDescriptor
   {
      private static int UnSetIndex = -1;
      private ScopeChannel NotSetValue = new ScopeChannel(Localizable.StrNotSet, (uint)UnSetIndex);
      private List<ScopeChannel> _channels = new List<ScopeChannel> ();
      public ScopeConfigTriggerChannelPropertyDescriptor(ScopeConfig config, ResourceDictionary resources)
         :base(config, config.GetType().GetProperty(nameof(ScopeConfig.TriggerChannel)), Localizable.StrTriggerChannel, "dtTriggerChannel", resources)
      {
         if ((config.Capabilities & ScopeCapability.CanChangeTriggerChannel) == ScopeCapability.CanChangeTriggerChannel)
         {
            _channels.Add(NotSetValue);
            _channels.AddRange(config.SupportedTriggerChannels.Select(ch => config.Channels.ElementAt(ch)));
         }
         else
         {
            _channels.Add(config.Channels.ElementAt(config.SupportedTriggerChannels.First()));
         }
      }
      #region IPropertyItemDescriptor
      public override object Value
      {
         get
         {
            if ((_config.Capabilities & ScopeCapability.CanChangeTriggerChannel) != ScopeCapability.CanChangeTriggerChannel)
            {
               return Config.Channels.ElementAt(Config.SupportedTriggerChannels.First());
            }

            int? index = base.Value as int?;

            if (index == null)
            {
               return NotSetValue;
            }

            // Example: stored 0 maps to _channels[1], the first supported channel, and stored -1
            // maps to position 0, the placeholder; indexes past the end of the list also fall back
            // to the placeholder.
            if (index.Value + 1 < 0 || index.Value + 1 >= _channels.Count)
            {
               return NotSetValue;
            }

            return _channels[index.Value + 1];
         }
         set
         {
            if ((_config.Capabilities & ScopeCapability.CanChangeTriggerChannel) != ScopeCapability.CanChangeTriggerChannel)
            {
               throw new System.InvalidOperationException(Localizable.StrChangingTriggerChannelNotAllowed);
            }

            // A null value, the placeholder or a channel that is not in the list all store -1.
            if(value == null || value == NotSetValue || !_channels.Contains<object>(value))
            {
               base.Value = UnSetIndex;
               return;
            }

            // This is the inverse of the getter: list position 2 is stored as index 1.
            base.Value = _channels.IndexOf(value as ScopeChannel) - 1;
         }
      }

      public IEnumerable<ScopeChannel> Channels
      {
         get { return _channels; }
      }
      #endregion

   }
}
