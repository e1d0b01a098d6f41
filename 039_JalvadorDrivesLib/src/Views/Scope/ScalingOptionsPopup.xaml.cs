/*
 * Edits a scope channel's scaling in a popup: the mode, a reference channel for group scaling, and
 * a manual Y offset and amplitude. The constructor copies these from the channel and lists the
 * other channels' display names as reference choices. The bound setters mark the popup modified.
 * ApplyAndClose validates the input, writes back only what the chosen mode uses, then closes and
 * invalidates the owner's view. The popup unsubscribes from the owner's IsVisibleChanged in
 * OnClosed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Jalvador.DrivesLib.Properties;
using Jalvador.ProfilesLib.Views;
using Jalvador.SharedLibrary;
using static Jalvador.DrivesLib.Models.Component_Scope;

namespace Jalvador.DrivesLib.Views.Scope
{
	public partial class ScalingOptionsPopup: EditorPopup
	{
		private ScopeView _owner;
		private ScopeChannel _channel;

		public override IInputElement FocusTarget => null;

		private ScalingMode _scalingMode;
		public ScalingMode ScalingMode
		{
			get { return _scalingMode; }
			set
			{
				if (_scalingMode != value)
				{
					_scalingMode = value;
					NotifyPropertyChanged( "ScalingMode" );
					IsModified = true;

					if (value == ScalingMode.Manual)
					{
						// load autoscale values and enter them to the yoffset/amplitude as defaults
						var curve = _owner.ViewModel.CurveSource.Curves.FirstOrDefault( c => c.Id == _channel.ID );
						if (curve != null)
						{
							double tMin;
							double tMax;
							double iMin;
							double iMax;

							// The offset is the midpoint and the amplitude the full span of the
							// curve's auto range; e.g. a range of -2 to 6 gives offset 2 and
							// amplitude 8. Nothing is seeded if no curve has the channel's ID.
							PlotScaleSetting.UpdateAutoRanges( new[] {curve}, out tMin, out tMax, out iMin, out iMax );
							YOffset = ( iMax + iMin ) * 0.5;
							YAmplitude = iMax - iMin;
						}
					}
				}
			}
		}

		private List<string> _channels = new List<string>();

		private string _referenceChannel;
		public string ReferenceChannel
		{
			get { return _referenceChannel; }
			set
			{
				if (_referenceChannel != value)
				{
					_referenceChannel = value;
					NotifyPropertyChanged( "ReferenceChannel" );
					IsModified = true;
				}
			}
		}

		public IEnumerable<string> Channels => _channels;

		private double _offset;
		public double YOffset
		{
			get { return _offset; }
			set
			{
				if (_offset != value)
				{
					_offset = value;
					NotifyPropertyChanged( "YOffset" );
					IsModified = true;
				}
			}
		}

		private double _amplitude;
		public double YAmplitude
		{
			get { return _amplitude; }
			set
			{
				if (_amplitude != value)
				{
					_amplitude = value;
					NotifyPropertyChanged( "YAmplitude" );
					IsModified = true;
				}
			}
		}

		public ScalingOptionsPopup( ScopeChannel channel, ScopeConfig config, ScopeView owner )
		{
			Title = string.Format( Localizable.Str_0_ScalingOptions, channel.DisplayName );
			DataContext = this;

			_scalingMode = channel.ScalingMode;
			_referenceChannel = channel.ScalingGroup;
			_offset = channel.PlotSettings.Offset;
			_amplitude = channel.PlotSettings.Amplitude;

			foreach (var ch in config.Channels)
			{
				// The reference comparison leaves the edited channel out, so it cannot be chosen
				// as its own reference.
				if (ch != channel)
					_channels.Add( ch.DisplayName );
			}

			SetDefaultLockedState( false, true );

			_owner = owner;
			_owner.IsVisibleChanged += OnOwnerIsvisibleChanged;

			_channel = channel;

			InitializeComponent();
		}

		protected override void OnClosed( EventArgs e )
		{
			if (_owner != null)
			{
				_owner.IsVisibleChanged -= OnOwnerIsvisibleChanged;
				_owner = null;
			}
			_channel = null;
			base.OnClosed( e );
		}

		private void OnOwnerIsvisibleChanged( object sender, DependencyPropertyChangedEventArgs e )
		{
			// close as soon as the parent view is not displayed any longer
			ForceClose( false );
		}

		protected override void OnEnterPressed( KeyEventArgs e )
		{
			ApplyAndClose();
		}

		public override void ApplyAndClose()
		{
			// Group scaling without a reference shows an error in the header and keeps the popup
			// open with nothing applied.
			if (ScalingMode == ScalingMode.Group && string.IsNullOrEmpty( ReferenceChannel ))
			{
				__header.Header.ShowErrorToolTip( Localizable.StrPleaseSelectAReferenceChannel );
				return;
			}
			
			_channel.ScalingMode = ScalingMode;
			// Offset and amplitude are written only in Manual mode and the reference only in Group
			// mode; the channel's other fields stay untouched.
			if (ScalingMode == ScalingMode.Group)
				_channel.ScalingGroup = ReferenceChannel;
			else if (ScalingMode == ScalingMode.Manual)
			{
				_channel.PlotSettings.Offset = YOffset;
				_channel.PlotSettings.Amplitude = YAmplitude;
			}
			// Kept in a local because closing may clear _owner in OnClosed.
			var owner = _owner;
			ForceClose( false );
			owner.__View.DeferredInvalidate( true );
		}
	}
}
