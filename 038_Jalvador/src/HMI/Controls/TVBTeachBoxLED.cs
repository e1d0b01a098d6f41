/*
 * Exposes a teach box's LEDs 0 to 3 and its buzzer as integer properties on a Windows Forms
 * control, and lets the control be styled. Each property passes its index to TeachBox, but only
 * once TeachBox is initialized; otherwise the failure is logged. Setting CustomStyle to a new
 * value runs the style provider, repaints the control and raises CustomStyleChanged.
 * SetStyleProvider2 applies an already stored style as soon as a provider arrives.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using Jalvador.HMIClient;
using Jalvador.HMI.Support;
using System.Xml.Serialization;

namespace Jalvador.HMI.Controls
{
	/// <summary>
	/// Summary description for TVBTeachBoxLED.
	/// </summary>
	public class TVBTeachBoxLED : System.Windows.Forms.Control , IStylable
	{
		#region Public Properties

		// ------------------------------------------------------------------------------------------

		private bool get_led( int led )
		{
			// When TeachBox is not initialized, the failure is logged and the LED reads as off
			// instead of throwing.
			if ( TeachBox.IsInitialized ) {
				return TeachBox.get_led( led );
			} else {
				ProblemReport.AddMsgAndLog( this, "Failed to get LED state - HTQ not enabled" );
				return false;
			}
		}

		// ------------------------------------------------------------------------------------------

		private void set_led( int led, bool on )
		{
			if ( TeachBox.IsInitialized ) {
				TeachBox.set_led( led, on );
			} else {
				ProblemReport.AddMsgAndLog( this, "Failed to set LED - HTQ not enabled" );
			}
		}

		// ------------------------------------------------------------------------------------------

		public int LED0 {
			// On maps to -1 and off to 0, so a read never returns 1. Writes treat any nonzero
			// value as on, so assigning either 1 or -1 switches LED 0 on.
			get { return get_led( 0 ) ? -1 : 0; }
			set { set_led( 0, value != 0 ); }}

		public int LED1 {
			get { return get_led( 1 ) ? -1 : 0; }
			set { set_led( 1, value != 0 ); }}

		public int LED2 {
			get { return get_led( 2 ) ? -1 : 0; }
			set { set_led( 2, value != 0 ); }}

		public int LED3 {
			get { return get_led( 3 ) ? -1 : 0; }
			set { set_led( 3, value != 0 ); }}

		public int Buzzer {
			// The buzzer shares the LED accessors at index 7; indexes 4 to 6 are not exposed by
			// this control.
			get { return get_led( 7 ) ? -1 : 0; }
			set { set_led( 7, value != 0 ); }}

		#endregion
		
		#region Style Properties and Methods

		private string _customStyle;

		[
		Description( "Set/get the custom style ID." ),
		Browsable( true ),
		EditorBrowsable( EditorBrowsableState.Always )
		]
		public virtual string CustomStyle {
			get { return _customStyle; }
			set {
				// Assigning the same string again does nothing, so there is no restyle, repaint or
				// event.
				if ( _customStyle != value ) {
					
					_customStyle = value;				
					ApplyStyle();
					Invalidate();
					// notify other clients
					OnCustomStyleChanged( value );
			}}
		}
		
		/// <summary>
		/// Raised when CustomStyle property changed
		/// </summary>
		protected virtual void OnCustomStyleChanged( string style )
		{
			if ( CustomStyleChanged != null )
				CustomStyleChanged( this, EventArgs.Empty );
		}
		[
		Browsable( true ),
		EditorBrowsable( EditorBrowsableState.Always ),
		Description( "Raised when CustomStyle property changed" )
		]

		public event EventHandler CustomStyleChanged;

		/// <summary>
		/// Sets the initial value of the <see cref="StyleProvider"/> property.
		/// </summary>
		public void SetStyleProvider2( StyleProviderDelegate2 styleProvider )
		{
			if ( _styleProvider != styleProvider ) {
				_styleProvider = styleProvider;

				// Apply the initial style information if necessary.
				if ( _customStyle != null )
					ApplyStyle();
		}}

		private ulong _styledProperties;	// bit mask; 1 = not modified externally, 0 = modified

		StyleProviderDelegate2 _styleProvider;

		public StyleProviderDelegate2 StyleProvider { get { return _styleProvider; } }
		
		private void ApplyStyle()
		{
			// Without a provider the style is only stored until SetStyleProvider2 supplies one.
			// Each call replaces the whole mask with the provider's result.
			if ( _styleProvider != null )
				_styledProperties = _styleProvider( this, _customStyle, NavigationProvider.CustomStyles.For_Mobile );
		}
		
		#endregion	

		#region Overridden methods

		/// <summary>
		/// Backs the DefaultSize override, so a new control starts at 20 by 20 pixels.
		/// </summary>
		private 		Size _DefaultSize = new Size( 20 , 20);
		[Category("Box")]
		protected override Size DefaultSize
		{
			get { return _DefaultSize; }
		}

		#endregion

		public TVBTeachBoxLED()
		{
			InitializeComponent();			
		}

		// Custom Member Initialisation
		private void InitializeComponent()
		{
			SuspendLayout();
			this.ResumeLayout( false );
		}

	}
}
