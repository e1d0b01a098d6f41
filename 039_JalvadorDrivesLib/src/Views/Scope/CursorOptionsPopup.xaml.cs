/*
 * Edits the cursor settings of one scope channel in a popup that works on a local copy. The
 * constructor copies the channel's values into fields. The bound properties mark the popup
 * modified and may seed default cursor positions. ApplyAndClose writes the copy back and asks the
 * owner's view to redraw. The popup subscribes to the owner view's IsVisibleChanged and
 * unsubscribes in OnClosed, where it also drops its references.
 */
using System;
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Input;
using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using static Jalvador.DrivesLib.Models.Component_Scope;

namespace Jalvador.DrivesLib.Views.Scope
{
	[SuppressMessage( "ReSharper", "UnusedMember.Local" )]
	public partial class CursorOptionsPopup: EditorPopup
	{
		private ScopeView _owner;
		private ScopeChannel _channel;
		private Component_Scope _data;
		private int _channelIndex;

		public override IInputElement FocusTarget => null;

		private bool _enableCursor;
		public bool EnableCursor
		{
			get { return _enableCursor; }
			set
			{
				if (value != EnableCursor)
				{
					_enableCursor = value;
					NotifyPropertyChanged( "EnableCursor" );
					IsModified = true;

					// Enabling the cursor while both cursors sit at the same place, e.g. both
					// still 0, seeds them with defaults for the current mode; distinct positions
					// are kept.
					if (value && Math.Abs( Cursor1 - Cursor2 ) <= double.Epsilon)
					{
						double c1;
						double c2;
						if (ScopeChannelCursorModePropertyDescriptor.SetDefaultCursorValues( CursorMode, _data, _channel, _channelIndex,
							_owner.__View, out c1, out c2 ))
						{
							Cursor1 = c1;
							Cursor2 = c2;
						}
					}
				}
			}
		}

		private CursorMode _cursorMode;
		
		public CursorMode CursorMode
		{
			get { return _cursorMode; }
			set
			{
				if (_cursorMode != value)
				{
					_cursorMode = value;
					NotifyPropertyChanged( "CursorMode" );
					IsModified = true;

					double c1;
					double c2;
					// Every mode change replaces both cursors with the defaults whenever the
					// helper reports it produced them, discarding positions entered earlier.
					if (ScopeChannelCursorModePropertyDescriptor.SetDefaultCursorValues( value, _data, _channel, _channelIndex,
						_owner.__View, out c1, out c2 ))
					{
						Cursor1 = c1;
						Cursor2 = c2;
					}
				}
			}
		}

		private IEnumerable _cursorModes;
		public IEnumerable CursorModes
		{
			get
			{
				if (_cursorModes == null)
					_cursorModes = new[] {CursorMode.Horizontal, CursorMode.Vertical};

				return _cursorModes;
			}
		}

		private double _cursor1;
		public double Cursor1
		{
			get { return _cursor1; }
			set
			{
				if (_cursor1 != value)
				{
					_cursor1 = value;
					NotifyPropertyChanged( "Cursor1" );
					IsModified = true;
				}
			}
		}

		private double _cursor2;
		public double Cursor2
		{
			get { return _cursor2; }
			set
			{
				if (_cursor2 != value)
				{
					_cursor2 = value;
					NotifyPropertyChanged( "Cursor2" );
					IsModified = true;
				}
			}
		}
		
		private bool _autoLabelPosition;
		public bool AutoLabelPosition
		{
			get { return _autoLabelPosition; }
			set
			{
				if (_autoLabelPosition != value)
				{
					_autoLabelPosition = value;
					NotifyPropertyChanged( "AutoLabelPosition" );
					IsModified = true;
				}
			}
		}

		public CursorOptionsPopup( Component_Scope data, int channelIndex, ScopeChannel channel, ScopeView owner )
		{
			Title = string.Format( Localizable.Str_0_Cursor, channel.DisplayName );
			DataContext = this;

			_owner = owner;
			_owner.IsVisibleChanged += OnOwnerIsvisibleChanged;

			_channel = channel;
			_data = data;
			_channelIndex = channelIndex;
			
			// The fields are set directly, so the initial copy neither marks the popup modified
			// nor triggers default cursor seeding.
			_enableCursor = channel.EnableCursor;
			_cursorMode = channel.CursorMode;
			_cursor1 = channel.Cursor1;
			_cursor2 = channel.Cursor2;
			_autoLabelPosition = channel.AutoLabelPosition;

			SetDefaultLockedState( false, true );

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
			_data = null;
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
			// When the cursor is disabled only the flag is written, and the channel's mode,
			// positions and label setting stay as they were.
			_channel.EnableCursor = EnableCursor;
			if (EnableCursor)
			{
				_channel.CursorMode = CursorMode;
				_channel.Cursor1 = Cursor1;
				_channel.Cursor2 = Cursor2;
				_channel.AutoLabelPosition = AutoLabelPosition;
			}
			// The owner is kept in a local because closing may run OnClosed, which clears _owner
			// before the view is invalidated.
			var owner = _owner;
			ForceClose( false );
			owner.__View.DeferredInvalidate( true );
		}
	}
}
