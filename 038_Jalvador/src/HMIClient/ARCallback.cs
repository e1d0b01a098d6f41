// Helpers for the async response handling methods
using System;
using System.Collections.Generic;
using Jalvador.HMI.Support;
using Jalvador.TECP;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Implements the callbacks for the Async Response
	/// </summary>
	public class ARCallback : TECPClient.ITECPResponseCallback
	{
		// separator within urls
		public const char AR_RESPONSE_SEPARATOR = ';';

		/// <summary>
		/// Each delegate handles one notification bit; it is only wrapped in a work item, never
		/// called from this callback thread.
		/// </summary>
		private StringUIntDelegate m_ReloadHMIDelegate;
		private StringUIntDelegate m_ReloadTGIDelegate;
		private StringUIntDelegate m_ReloadFirmDelegate;
		private StringDelegate m_SendTGIDelegate;
		private StringDelegate m_SetPageDelegate;
		private UIntDelegate m_SetTimeoutDelegate;

		private HMIWorkQueueProcessor m_Queue;
		/// <summary>
		/// One list is reused for every response, so the instance cannot serve two responses at the
		/// same time.
		/// </summary>
		private List<IHMIWorkQueueItem> m_ItemsToAdd;

		public ARCallback(StringUIntDelegate z_ReloadHMIDelegate,
						  StringUIntDelegate z_ReloadTGIDelegate,
						  StringUIntDelegate z_ReloadFirmDelegate,
						  StringDelegate z_SendTGIDelegate, 
						  StringDelegate z_SetPageDelegate,
						  UIntDelegate z_SetTimeoutDelegate, 
						  HMIWorkQueueProcessor z_Queue) 
		{
			m_ReloadHMIDelegate = z_ReloadHMIDelegate;
			m_ReloadTGIDelegate = z_ReloadTGIDelegate;
			m_ReloadFirmDelegate = z_ReloadFirmDelegate;
			m_SendTGIDelegate = z_SendTGIDelegate;
			m_SetPageDelegate = z_SetPageDelegate;
			m_SetTimeoutDelegate = z_SetTimeoutDelegate;

			m_Queue = z_Queue;

			m_ItemsToAdd = new List<IHMIWorkQueueItem>();
		}

		#region ITECPResponseCallback Members

		public void SuccessCallback(TECPClient owner, 
										TECPResponseMessage z_mesg, 
										Command z_command, 
										TECPTransmitMessage z_trans)
		{
			// The first argument must be an int bit mask; anything else is logged and dropped
			// without queuing work.
			if (z_mesg.m_numArgs < 1 || !(z_mesg.m_data[0].m_Value is int))
			{
				TelteRix.WriteLine("AsyncCallback: unexpected response format");
				return;
			}

			// df is read but nothing below uses it.
			DataFormat df = z_mesg.m_data[0].m_DataFormat;
			int cmdBit = (int) z_mesg.m_data[0].m_Value;

			TelteRix.WriteLine("AsyncCallback {0}", cmdBit);

			// clear for every response
			m_ItemsToAdd.Clear();

			// Starts empty, so when no string argument is present every length check below fails
			// and nothing is queued for those bits.
			string[] response = new string[0];
			if (z_mesg.m_numArgs >= 2 && z_mesg.m_data[1].m_Value is string)
			{
				// The fields are positional: 0 HMI name, 1 HMI size, 2 poll timeout, 3 TGI or
				// firmware name, 4 their size, 5 page. Example: "a;10;500;b;20;p".
				response = ((string)z_mesg.m_data[1].m_Value).Split(AR_RESPONSE_SEPARATOR);
			}
			uint number;

			// The update bits are additive. They should be checked from the lowest bit
			// to the highest. The method call order should be respected.

			if ((cmdBit & 0x08) == 8)
			{
				// 0x08 is the bit for reloading HMI firm. 
				// It must be done first so if more than one is
				// set the firm will still be reloaded first.
				if (response.Length > 4 && uint.TryParse(response[4], out number))
				{
					// The firmware reload uses fields 3 and 4, the same fields as the TGI reload.
					m_ItemsToAdd.Add(new StringUIntParamHMIWorkQueueItem(m_ReloadFirmDelegate, response[3], number,"ReloadFirm"));
				}
			}
			
			// Queue order follows these checks, so the firmware reload runs before the HMI reload,
			// the TGI send, the TGI reload, the page switch and the timeout change.
			if ((cmdBit & 0x01) == 1)
			{
				// 0x01 is the bit for reloading an HMI
				if (response.Length > 1 && uint.TryParse(response[1], out number))
				{
					m_ItemsToAdd.Add(new StringUIntParamHMIWorkQueueItem(m_ReloadHMIDelegate, response[0], number, "ReloadHMI"));
				}
			}

			if ((cmdBit & 0x02) == 2)
			{
				// 0x02 is the bit for sending a TGI
				if (response.Length > 3)
				{
					m_ItemsToAdd.Add(new StringParamHMIWorkQueueItem(m_SendTGIDelegate, response[3],"SendTGI"));
				}
			}
			
			if ((cmdBit & 0x04) == 4)
			{
				// 0x04 is the bit for reloading TGI URL
				if (response.Length > 4 && uint.TryParse(response[4], out number))
				{
					m_ItemsToAdd.Add(new StringUIntParamHMIWorkQueueItem(m_ReloadTGIDelegate, response[3], number, "ReloadTGI"));
				}
			}

			if ((cmdBit & 0x20) == 32)
			{
				// 0x20 is the bit for SetPage URL
				if (response.Length > 5)
				{
					m_ItemsToAdd.Add(new StringParamHMIWorkQueueItem(m_SetPageDelegate, response[5], "SetPage"));
				}
			}

			if ((cmdBit & 0x10) == 16)
			{
				// 0x10 is the bit for bgpoll timeout
				uint newTimeout = 0;
				try
				{
					// A missing field or a non-number is swallowed and leaves the timeout at 0. A
					// negative value wraps when cast to uint, so -1 becomes 4294967295.
					newTimeout = (uint)int.Parse(response[2]);
				}
				catch
				{}
					// A timeout item is always queued when this bit is set, even when parsing
					// failed.
					m_ItemsToAdd.Add(new UIntParamHMIWorkQueueItem(m_SetTimeoutDelegate, newTimeout, "SetTimeout"));
			}

			// Append all new WorkItems to the WorkItemQueue at once
			m_Queue.scheduleWorkItems(m_ItemsToAdd);
		}

		/// <summary>
		/// Only SuccessCallback is expected for async responses; reaching this method throws.
		/// </summary>
		public void ErrorCallback(TECPClient owner, 
								  TECPResponseMessage z_mesg, 
								  Command z_command, 
								  TECPTransmitMessage z_trans, 
								  TECPErrorCode z_err)
		{
			// Should never be called because AR is called async without a corresponding command (and we define
			// no error callbacks for it)
			throw new Exception("The method or operation is not implemented");
		}

		#endregion
	}
}
