/*
 * Holds three EtherCAT node index values for one device and notifies bindings when any of them
 * changes. ReadFrom asks the controller for each value by reading a system variable keyed by the
 * device's slot and position. It stores the parsed number, or -1 when the read does not succeed.
 */
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.DeviceDialog
{
	class NodeIndecesConfig : NotifyPropertyChangedBase
	{
		#region Field
		/// <summary>
		/// -1 is the value before any read; ReadFrom also writes it when a read fails.
		/// </summary>
		int _node_io = -1;
		int _node_aio = -1;
		int _node_vr = -1;
		#endregion Field

		#region Property : NODE_IO (int) [Ethercat I/O Node index]

		public int NODE_IO
		{
			get { return _node_io; }
			set
			{
				// An equal value raises no notification, so bindings refresh only on a real
				// change.
				if (_node_io != value)
				{
					_node_io = value;
					NotifyPropertyChanged("NODE_IO");
				}
			}
		}
		#endregion
		#region Property : NODE_AIO (int) [Ethercat Analog I/O Node index ]

		public int NODE_AIO
		{
			get { return _node_aio; }
			set
			{
				if (_node_aio != value)
				{
					_node_aio = value;
					NotifyPropertyChanged("NODE_AIO");
				}
			}
		}
		#endregion
		#region Property : NODE_INDEX (int) [ Ethercat Node index ]

		/// <summary>
		/// This value is kept in _node_vr.
		/// </summary>
		public int NODE_INDEX
		{
			get { return _node_vr; }
			set
			{
				if (_node_vr != value)
				{
					_node_vr = value;
					NotifyPropertyChanged("NODE_INDEX");
				}
			}
		}
		#endregion
		internal void ReadFrom(IController controller, EtherCATDevice device, ICommunicationsContext context)
		{
			//Read NODE_AIO
			string sNODE_AIO = string.Empty;
			// For slot 2 and position 5 the query text is "NODE_AIO(2,5)". If int.Parse throws,
			// the reads after it are not run.
			if (SystemVariable.ExecuteGet(controller.CommandQueue, string.Format("NODE_AIO({0},{1})", device.Slot, device.Position), out sNODE_AIO, context) == true)
			{
				NODE_AIO = int.Parse(sNODE_AIO);
			}
			else
			{
				NODE_AIO = -1;
			}

			//Read NODE_IO
			string sNODE_IO = string.Empty;
			if (SystemVariable.ExecuteGet(controller.CommandQueue, string.Format("NODE_IO({0},{1})", device.Slot, device.Position), out sNODE_IO, context) == true)
			{
				NODE_IO = int.Parse(sNODE_IO);
			}
			else
			{
				NODE_IO = -1;
			}

			//Read NODE_INDEX
			string sNODE_VR = string.Empty;
			if (SystemVariable.ExecuteGet(controller.CommandQueue, string.Format("NODE_INDEX({0},{1})", device.Slot, device.Position), out sNODE_VR, context) == true)
			{
				NODE_INDEX = int.Parse(sNODE_VR);
			}
			else
			{
				NODE_INDEX = -1;
			}
		}
	}
}
