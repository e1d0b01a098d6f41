/*
 * Holds the parameters of one controller communications interface by wrapping its static XML
 * description and the owning Controller. FromStaticData chooses the concrete subclass from the
 * runtime type of DefaultParameters.Item (Ethernet, serial, USB or PCI) and throws
 * ApplicationException for any other type. Subclasses supply IsEditable and UIString and may set
 * CanBeReadFromController.
 */
using System;
using System.Collections.Generic;
using CommsLib = Jalvador.CommunicationsLibrary;
using XML = Jalvador.SharedLibrary.XSD;
using LocalResources = Jalvador.MotionPerfect.LocalResources;
using Jalvador.BaseLib;

namespace Jalvador.MotionPerfect
{
	public abstract class ControllerCommsParameters : NotifyPropertyChangedBase
	{
		/// <summary>
		/// The iterator yields this object once, giving a sequence with exactly one element.
		/// </summary>
		public System.Collections.IEnumerable CommParameters
		{
			get { yield return this; }
		}

		protected XML.commsInterface_t _defaults;

		/// <summary>
		/// Name, Type, Supported and CommsSlot are read through to the wrapped description each
		/// time and are not copied.
		/// </summary>
		public string Name { get { return _defaults.Name; } }
		public XML.commsLink_t Type { get { return _defaults.Type; } }
		public bool Supported { get { return _defaults.Supported; } }
		public int CommsSlot { get { return _defaults.CommsSlot; } }

		public bool CanBeReadFromController { get; protected set; }

		public Controller Controller { get; private set; }

		public XML.commsInterface_t Defaults { get { return _defaults; } }

		public ControllerCommsParameters( Controller controller , XML.commsInterface_t defaults )
		{
			// Both arguments are required, and a null argument throws before any field is
			// assigned.
			if ( controller == null )
				throw new ArgumentNullException( "controller" );
			if ( defaults == null )
				throw new ArgumentNullException( "defaults" );
			_defaults = defaults;
			Controller = controller;
		}

		public static ControllerCommsParameters FromStaticData( Controller controller , XML.commsInterface_t defaults )
		{
			// The checks run in order and the first matching parameter type decides the subclass.
			if ( defaults.DefaultParameters.Item is XML.ethernetParameters_t )
				return new ControllerCommsParameters_Ethernet( controller , defaults );
			else if ( defaults.DefaultParameters.Item is XML.serialParameters_t )
				return new ControllerCommsParameters_Serial( controller , defaults );
			else if ( defaults.DefaultParameters.Item is XML.usbParameters_t )
				return new ControllerCommsParameters_USB( controller , defaults );
			else if ( defaults.DefaultParameters.Item is XML.pciParameters_t )
				return new ControllerCommsParameters_PCI( controller , defaults );
			else
				throw new ApplicationException( LocalResources.StringTable.StrControllerCommOfUnsupportedType );
		}

		public abstract bool IsEditable { get; }

		public abstract string UIString { get; }
	}
}
