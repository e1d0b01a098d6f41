/*
 * Implements the Ethernet form of the controller communications parameters. The constructor reads
 * each Ethernet function's value from the controller into Values, and StoreValues writes chosen
 * entries back. Both loops run through CancelableOperation.ExecuteInThread with a new
 * SimpleCommunicationsContext and use the controller's command queue and this interface's
 * CommsSlot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using SI = Jalvador.SharedLibrary;
using CommsLib = Jalvador.CommunicationsLibrary;
using XML = Jalvador.SharedLibrary.XSD;
using LocalResources = Jalvador.MotionPerfect.LocalResources;

namespace Jalvador.MotionPerfect
{
	public class ControllerCommsParameters_Ethernet : ControllerCommsParameters
	{
		/// <summary>
		/// Holds one value per Ethernet function that was read successfully, keyed by function.
		/// </summary>
		public Dictionary<CommsLib.ETHERNET.Function_t, CommsLib.ETHERNET.Value_t> Values { get; private set; }

		public ControllerCommsParameters_Ethernet( Controller controller , XML.commsInterface_t defaults )
			: base( controller , defaults )
		{
			CanBeReadFromController = true;
			//Read out the communications settings from the controller
			Values = new Dictionary<CommsLib.ETHERNET.Function_t, CommsLib.ETHERNET.Value_t>();
			SI.CancelableOperation.ExecuteInThread( delegate( CommsLib.SimpleCommunicationsContext oc )
				{
					CommsLib.ETHERNET.Value_t val = default( CommsLib.ETHERNET.Value_t );
					// The string returned by ExecuteGet is discarded.
					string dontcare = null;
					foreach ( CommsLib.ETHERNET.Function_t f in Enum.GetValues( typeof( CommsLib.ETHERNET.Function_t ) ) )
					{
						switch ( f )
						{
							// REMOTE_ID and SUPPORTED_IF are never read, so they never become keys
							// in Values and StoreValues never writes them.
							case CommsLib.ETHERNET.Function_t.REMOTE_ID:
							case CommsLib.ETHERNET.Function_t.SUPPORTED_IF:
								break;
							default:
								// The first failed read throws with the context's error string and
								// ends the loop; values already read stay in Values.
								if ( CommsLib.ETHERNET.ExecuteGet( controller.CommandQueue , CommsSlot , f , out val , out dontcare , oc ) == false )
								{
									throw new ApplicationException( oc.Error.ErrorString );
								}
								else
									Values[f] = val;
								break;
						}
					}
				} , new CommsLib.SimpleCommunicationsContext() , 1000 );
		}

		public override bool IsEditable
		{
			get { return true; }
		}

		public override string UIString
		{
			get
			{
				// Fills the format with the interface name, the member name of its link type and
				// its slot number.
				return string.Format( LocalResources.StringTable.Str_0_1_Slot_2_ , Name , Enum.GetName( typeof( XML.commsLink_t ) , Type ) , CommsSlot );
			}
		}

		public void StoreValues( IEnumerable<CommsLib.ETHERNET.Function_t> functions )
		{
			string error = null;
			SI.CancelableOperation.ExecuteInThread( delegate( CommsLib.SimpleCommunicationsContext oc )
				{
					foreach ( CommsLib.ETHERNET.Function_t f in functions )
					{
						// Functions that have no entry in Values are skipped without any error.
						if ( Values.Keys.Contains( f ) )
						{
							if ( f == CommsLib.ETHERNET.Function_t.RESET ) //The reset value is not stored.
								continue;
							CommsLib.ETHERNET.Value_t val = Values[f];
							// A failed write is logged and the loop continues, and error keeps
							// only the most recent message.
							if ( CommsLib.ETHERNET.ExecuteSet( Controller.CommandQueue , CommsSlot , f , false , ref val , oc ) == false )
							{
								error = oc.Error.ErrorString;
								SI.Logger.LogMessage( SI.LogMessageType.Error , error );
							}
						}
					}
				} , new CommsLib.SimpleCommunicationsContext() , 1000 );
			// The Values notification is raised even when a write failed. The thrown exception
			// carries only the last error, so if two writes fail, both are logged but only the
			// second message is thrown.
			NotifyPropertyChanged( "Values" );
			if ( error != null )
				throw new ApplicationException( error );
		}
	}
}
