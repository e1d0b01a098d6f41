// Helper for the async response handling methods

using System.Collections.Generic;
using Jalvador.HMI.Support;
using Jalvador.TECP;

namespace Jalvador.HMIClient
{
	/// <summary>
	/// Implements the callbacks for the Async Response AR1.
	/// </summary>
	public class AR1Callback : TECPClient.ITECPResponseCallback
	{
		private StringArrayDelegate m_Channel9Delegate;

		private HMIWorkQueueProcessor m_Queue;
		private List<IHMIWorkQueueItem> m_ItemsToAdd;

		/// <summary>
		/// Creates the AR1Callback object
		/// Expects a delegate for receiving Channel9 messages
		/// and the queue the resulting work items are scheduled on
		/// </summary>
		/// <param name="z_Channel9Delegate">Receives the Channel9 messages</param>
		/// <param name="z_Queue">Queue for the work items</param>
		public AR1Callback(StringArrayDelegate z_Channel9Delegate,
						   HMIWorkQueueProcessor z_Queue)
		{
			m_Channel9Delegate = z_Channel9Delegate;
			m_Queue = z_Queue;

			m_ItemsToAdd = new List<IHMIWorkQueueItem>();
		}


		#region ITECPResponseCallback Members

		public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
		{
			// verify both arguments are received and of expected type
			// this could also happen if a simple AR command was sent
			if (z_mesg.m_numArgs == 2
				&& z_mesg.m_data[0].m_DataFormat == DataFormat.DF_INT32)
			{
				if (z_mesg.m_data[1].m_DataFormat == DataFormat.DF_TRIOSTRING)
				{
					int cmdBit = (int)z_mesg.m_data[0].m_Value;
					TelteRix.WriteLine("AsyncCallback1 {0}-{1}", cmdBit, (string)z_mesg.m_data[1].m_Value);

					// Bring up the Channel9 Form
					m_ItemsToAdd.Clear();
					// A single string is wrapped in a one-element array so that both branches hand
					// the same delegate a string array.
					string[] str = new string[1] { (string)z_mesg.m_data[1].m_Value };
					m_ItemsToAdd.Add(new StringArrayParamHMIWorkQueueItem(m_Channel9Delegate, str, "Channel9: string[" + str.Length + "]"));

					// Append all new WorkItems to the WorkItemQueue at once
					m_Queue.scheduleWorkItems(m_ItemsToAdd);
				}
        else if (z_mesg.m_data[1].m_DataFormat == DataFormat.DF_ARRAY)
        {
          int cmdBit = (int)z_mesg.m_data[0].m_Value;
          // This casts an array-format value to string, which throws unless m_Value actually holds
          // a string.
          TelteRix.WriteLine("AsyncCallback1 {0}-{1}", cmdBit, (string)z_mesg.m_data[1].m_Value);

          // Bring up the Channel9 Form
          m_ItemsToAdd.Clear();
          // The result has one entry per list item, taken from the first element of each item.
          string[] str = new string[z_mesg.m_data[1].m_ListItems.Length];
          for(uint i=0; i < z_mesg.m_data[1].m_ListItems.Length; i++)
          {
             str[i] = (string)z_mesg.m_data[1].m_ListItems[i][0].m_Value;
          }

          m_ItemsToAdd.Add(new StringArrayParamHMIWorkQueueItem(m_Channel9Delegate, str, "Channel9: array[" + str.Length + "]"));

          // Append all new WorkItems to the WorkItemQueue at once
          m_Queue.scheduleWorkItems(m_ItemsToAdd);
        }
				else
				{
					m_ItemsToAdd.Clear();
					// A null array tells the delegate that the second argument had an unexpected
					// format.
					m_ItemsToAdd.Add(new StringArrayParamHMIWorkQueueItem(m_Channel9Delegate, null, "Channel9: error"));

					// Append all new WorkItems to the WorkItemQueue at once
					m_Queue.scheduleWorkItems(m_ItemsToAdd);
				}
			}
		}

		/// <summary>
		/// Failure is taken to mean the server lacks AR1, so it is only logged.
		/// </summary>
		public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
		{
			// Who cares?
			TelteRix.WriteLine("Server doesn't support AR1");
		}

		#endregion
	}
}
