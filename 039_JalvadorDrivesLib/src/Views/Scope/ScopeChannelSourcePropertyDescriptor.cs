/*
 * Presents one scope channel's capture target as an editable property-grid item and offers a
 * filtered list of scope targets to pick from. The list is a CollectionViewSource whose filter
 * hides high-authority targets unless the drive state currently grants high authority. A change to
 * authority or access mask in the drive state re-runs that filter on the dispatcher. Choosing a
 * target writes through to the channel, and the channel's own change notification then re-raises
 * Value, recomputes the curve and asks the curves view to redraw. Dispose must be called to detach
 * the handlers hooked in the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Threading;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models;
using static Jalvador.DrivesLib.Models.Component_Scope;
using Jalvador.DrivesLib.Properties;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Scope
{
   internal class ScopeChannelSourcePropertyDescriptor : NotifyPropertyChangedBase, IPropertyItemDescriptor, IDisposable
   {
      private CollectionViewSource _targets;
      private ScopeChannel _channel;
      private ResourceDictionary _resourceDictionary;
      private IModuleState _driveState;
      private ProfilesLib.Views.ICurvesView _view;
      private ScopeCurve _curve;

      public ScopeChannelSourcePropertyDescriptor(ScopeChannel channel, ResourceDictionary resourceDictionary, IEnumerable<ScopeTarget> targets, IModuleState driveState, 
         ProfilesLib.Views.ICurvesView view, ScopeCurve curve)
      {
         _view = view;
         _curve = curve;
         _driveState = driveState;
         _driveState.PropertyChanged += OnDriveStateChanged;
         _targets = new CollectionViewSource { Source = targets };
         _targets.Filter += OnTargetsFilter;
         _channel = channel;
         _channel.PropertyChanged += OnChannelPropertyChanged;
         _resourceDictionary = resourceDictionary;
         // The filter was attached after Source was set, so the view is refreshed once to apply it
         // to the initial targets.
         _targets.View.Refresh();
      }


      

      #region EventHandling
      private void OnDriveStateChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(IModuleState.IsHighAuthority) ||
            e.PropertyName == nameof(IModuleState.CurrentAccessMask))
         {
            // The refresh is queued on the dispatcher that owns the view source rather than run
            // inside the notification; the null check covers a Dispose that clears _targets before
            // the queued action runs.
            _targets.Dispatcher.BeginInvoke(new Action(() =>
             {
                if (_targets != null)
                {
                   _targets.View.Refresh();
                }
             }));
         }
      }

      private void OnTargetsFilter(object sender, FilterEventArgs e)
      {
         var item = e.Item as ScopeTarget;
         // Example: a target with IsHighAuthorityObject true is hidden while IsHighAuthority is
         // false and shown once it turns true; items that are not ScopeTarget are always rejected.
         e.Accepted = item != null && (!item.IsHighAuthorityObject || _driveState.IsHighAuthority);
      }
      #endregion

      #region IPropertyItemDescriptor
      public string ChannelDisplayName => _channel.DisplayName;
      public IEnumerable ScopeTargets => _targets.View;

      #region IPropertyItemDescriptor
      public bool IsReadOnly => false;
      public object Value
      {
         get { return _channel.ScopeTarget; }
         // Anything that is not a ScopeTarget is stored as null.
         set { _channel.ScopeTarget = value as ScopeTarget; }
      }
      public bool CanResetValue => false;

      #endregion

      #region IMemberDescriptor
      public string DisplayName => Localizable.StrTarget;
      public DataTemplate DisplayNameTemplate { get { return null; } }
      public string Description => string.Empty;
      /// <summary>
      /// Items are grouped by channel name, and a DisplayName change on the channel re-raises
      /// Category.
      /// </summary>
      public string Category => _channel.DisplayName;
      public Type Type => typeof(ScopeTarget);
      public DataTemplate EditorTemplate => _resourceDictionary["dtScopeTarget"] as DataTemplate;
      #endregion

 
      #endregion

      #region Dispose
      /// <summary>
      /// Detaches from the channel, the drive state and the view source and drops every reference;
      /// each block checks for null, so calling it again does nothing more.
      /// </summary>
      public void Dispose()
      {
         if (_channel != null)
         {
            _channel.PropertyChanged -= OnChannelPropertyChanged;
            _channel = null;
         }

         if (_driveState != null)
         {
            _driveState.PropertyChanged -= OnDriveStateChanged;
            _driveState = null;
         }

         if (_targets != null)
         {
            _targets.Filter -= OnTargetsFilter;
            _targets.Source = null;
            _targets = null;
         }

         _view = null;
         _curve = null;
      }
      #endregion
      #region Handling Channel Property change
      private void OnChannelPropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         if (e.PropertyName == nameof(ScopeChannel.ScopeTarget))
         {
            NotifyPropertyChanged(nameof(Value));

            // A failing curve update is swallowed so that the view below still gets invalidated.
            try
            {
               if (_curve != null)
               {
                  _curve.Update(null);
               }
            }
            catch (Exception)
            {
               // Ignore exceptions raised while updating the curve
            }
            if (_view != null)
            {
               _view.DeferredInvalidate(true);
            }
         }
         else if (e.PropertyName == nameof(ScopeChannel.DisplayName))
         {
            NotifyPropertyChanged(nameof(Category));
         }
      }
      #endregion



      public void ResetValue() { }
   }
}
