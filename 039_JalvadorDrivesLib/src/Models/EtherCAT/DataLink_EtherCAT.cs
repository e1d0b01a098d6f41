/*
 * Connects drive parameter objects (DriveValue) to CANopen-over-EtherCAT object reads and writes,
 * sent through a controller's command queue and addressed by module slot and device address. The
 * public read and write methods take each parameter's index, sub-index and data type, then call
 * protected low-level methods. Those methods check medium availability, time the call with a read
 * or write tracker, and hold the controller's SDO channel lock for the transfer. Afterwards each
 * value's state is set to Fetching, Sync or Unknown, or an error is raised on it.
 * DeferWriteRequests installs a queue so that public writes are only recorded, and disposing it
 * replays them on a worker thread and restores any outer queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using DataType = Jalvador.CommunicationsLibrary.CO.DataType;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
	/// <summary>
	/// Each instance serves one device at one slot. The per-controller channel lock serialises SDO
	/// traffic between instances that share a controller.
	/// </summary>
	public class DataLink_EtherCAT : IDataLink, IDisposable
	{
		uint _deviceAddress;
		int _moduleSlot;
		IController _controller;
		IDataMediumState _mediumState;
		/// <summary>
		/// Non-null only while a deferral scope is open, and it points to the innermost queue. Each
		/// queue keeps the one it replaced.
		/// </summary>
		DeferredWriteRequestQueue _deferredWriteRequests;
		PerformanceTrackerWithHistory _readTracker;
		PerformanceTrackerWithHistory _writeTracker;
		/// <summary>
		/// Obtained per controller through GetOrCreate and stays null without a controller; the ?.
		/// calls then skip channel locking.
		/// </summary>
		private SdoChannelLock _channelLock;

		public DataLink_EtherCAT(uint deviceAddress, int moduleSlot, IController controller, IDataMediumState mediumState)
		{
			_deviceAddress = deviceAddress;
			_moduleSlot = moduleSlot;
			_controller = controller;
			_mediumState = mediumState;

			// Trackers and the channel lock are only created when a controller is given.
			if (controller != null)
			{
				_readTracker = new PerformanceTrackerWithHistory($"Slot {_moduleSlot}, Pos {_deviceAddress}, Read operations");
				_writeTracker = new PerformanceTrackerWithHistory($"Slot {_moduleSlot}, Pos {_deviceAddress}, Write operations");
				_channelLock = SdoChannelLock.GetOrCreate(controller);
			}
		}

		public virtual void Dispose()
		{
			if (_channelLock != null)
			{
				_channelLock.Dispose();
				_channelLock = null;
			}

			_controller = null;
			if (_readTracker != null)
			{
				_readTracker.Dispose();
				_readTracker = null;
			}
			if (_writeTracker != null)
			{
				_writeTracker.Dispose();
				_writeTracker = null;
			}
		}

		/// <summary>
		/// A missing medium state counts as available, so reads and writes are then never refused
		/// on this check.
		/// </summary>
		public virtual bool IsMediumAvailable => (_mediumState == null || _mediumState.IsAvailable);
		public virtual string ConnectionInfo => $"Slot {_moduleSlot}, Address {_deviceAddress}";
		/// <summary>
		/// A fixed limit reported to callers; the batch methods here send whatever count they are
		/// given.
		/// </summary>
		public uint MaxBatchReadCount => 25;


		/// <summary>
		/// No transport layer is held here, so callers get null; a using block on null simply does
		/// nothing.
		/// </summary>
		public IDisposable AcquireTransportLayer()
		{
			return null;
		}

		/// <summary>
		/// Any type not listed falls back to OCTETSTRINGType, which LowLevelRead reads through its
		/// separate octet-string call.
		/// </summary>
		public static DataType DriveDataTypeToCoE(paramDataType_t type)
		{
			switch (type)
			{
				case paramDataType_t.BOOLType:
					return DataType.BOOLType;
				case paramDataType_t.UINT8Type:
					return DataType.UINT8Type;
				case paramDataType_t.INT8Type:
					return DataType.INT8Type;
				case paramDataType_t.INT16Type:
					return DataType.INT16Type;
				case paramDataType_t.UINT16Type:
					return DataType.UINT16Type;
				case paramDataType_t.INT32Type:
					return DataType.INT32Type;
				case paramDataType_t.UINT32Type:
					return DataType.UINT32Type;
				case paramDataType_t.INT64Type:
					return DataType.INT64Type;
				case paramDataType_t.UINT64Type:
					return DataType.UINT64Type;
				case paramDataType_t.REAL64Type:
					return DataType.REAL64Type;
				case paramDataType_t.REAL32Type:
					return DataType.REAL32Type;
				default:
					return DataType.OCTETSTRINGType;
			}
		}

		/// <summary>
		/// The SDO channel is acquired with the write flag false and released in finally. A failed
		/// or cancelled read therefore never leaves the channel held for other instances on the
		/// same controller.
		/// </summary>
		protected virtual string LowLevelRead(uint address, uint subAddress, DataType dataType, ICommunicationsContext context)
		{
			if (_mediumState != null && _mediumState.IsAvailable == false)
				throw new System.ApplicationException((Jalvador.DrivesLib.Properties.Localizable.StrCanNotReadObjectInThisNetworkState));

			object value;
			using (_readTracker.BeginUpdateValue())
			{
				_channelLock?.AcquireSdoChannel(context, false, _mediumState);
				try
				{
					if (dataType != DataType.OCTETSTRINGType)
					{
						value = null;
						// A false result throws the context's error or cancel reason, or a generic
						// message when that is null.
						if (CO.ExecuteCANOpenRead(_controller.CommandQueue, _moduleSlot, _deviceAddress, address, subAddress, dataType, out value, context))
						{
							return value.ToString();
						}
						else
							throw new ApplicationException(context.ErrorStringOrCancelReason() ?? Localizable.StrDriveFailedToExecuteCommand);
					}
					else
					{
						object octetString = null;
						if (CO.ExecuteCANOpenRead(_controller.CommandQueue, _moduleSlot, _deviceAddress, address, subAddress, 32, out octetString, context))
						{
							return octetString.ToString();
						}
						else
							throw new ApplicationException(context.ErrorStringOrCancelReason() ?? Localizable.StrDriveFailedToExecuteCommand);

					}
				}
				finally
				{
					_channelLock?.ReleaseSdoChannel();
				}
			}
		}

		/// <summary>
		/// The returned array is passed on unchecked; ReadMultipleValues treats a null array as a
		/// failure for every parameter.
		/// </summary>
		protected virtual string[] LowLevelMultipleRead(uint[] address, uint[] subAddress, DataType[] dataType, ICommunicationsContext context)
		{
			if (_mediumState != null && _mediumState.IsAvailable == false)
				throw new ApplicationException(Localizable.StrCanNotReadObjectsInThisNetworkState);

			string[] values = null;
			using (_readTracker.BeginUpdateValue())
			{
				_channelLock?.AcquireSdoChannel(context, false, _mediumState);
				try
				{
					CO.ExecuteCANOpenReadMultiple(_controller.CommandQueue, _moduleSlot, _deviceAddress, address, subAddress, dataType, out values, context);
				}
				finally
				{
					_channelLock?.ReleaseSdoChannel();
				}
			}
			return values;
		}


		protected virtual bool[] LowLevelMultipleWrite(uint[] address, uint[] subAddress, DataType[] dataType, string[] values, ICommunicationsContext context)
		{
			if (_mediumState != null && _mediumState.IsAvailable == false)
				throw new ApplicationException(Localizable.StrCanNotWriteObjectInThisNetworkState);

			using (_writeTracker.BeginUpdateValue())
			{
				// Unlike the read paths, writes acquire the channel with the write flag set to
				// true.
				_channelLock?.AcquireSdoChannel(context, true, _mediumState);
				try
				{
					return CO.ExecuteCANOpenWriteMultiple(_controller.CommandQueue, _moduleSlot, _deviceAddress, address, subAddress, dataType, values, context);
				}
				finally
				{
					_channelLock?.ReleaseSdoChannel();

				}
			}
		}

		protected virtual void LowLevelWrite(uint address, uint subAddress, DataType dataType, string value, ICommunicationsContext context)
		{
			if (_mediumState != null && _mediumState.IsAvailable == false)
				throw new ApplicationException(Localizable.StrCanNotWriteObjectsInThisNetworkState);

			using (_writeTracker.BeginUpdateValue())
			{
				_channelLock?.AcquireSdoChannel(context, true, _mediumState);
				try
				{
					// A null or empty context error falls back to the generic drive failure
					// message.
					if (CO.ExecuteCANOpenWrite(_controller.CommandQueue, _moduleSlot, _deviceAddress, address, subAddress, dataType, value, context) == false)
						throw new ApplicationException(string.IsNullOrEmpty(context.ErrorStringOrCancelReason()) ? Localizable.StrDriveFailedToExecuteCommand : context.ErrorStringOrCancelReason());
				}
				finally
				{
					_channelLock?.ReleaseSdoChannel();
				}
			}

		}
		/// <summary>
		/// A blank or whitespace-only result is treated as a failure without throwing. An exception
		/// sets the state to Unknown and is rethrown, wrapped with the name, index and sub-index.
		/// </summary>
		public void ReadObjectValue(DriveValue pn, ICommunicationsContext context)
		{
			if (pn == null) throw new ArgumentNullException("Parameter");
			if (pn.Info.canOpenAddressInfo == null)
				throw new ApplicationException(string.Format(Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

			UInt32 index = pn.Info.canOpenAddressInfo.index;
			UInt32 subIndex = pn.Info.canOpenAddressInfo.subIndex;
			DataType type = DriveDataTypeToCoE(pn.Info.dataType);

			try
			{
				pn.Value.State = ValueState.Fetching;
				var value = LowLevelRead(index, subIndex, type, context);
				if (!String.IsNullOrWhiteSpace(value))
				{
					pn.Value.RawValue = value;
					pn.Value.State = ValueState.Sync;
				}
				else
				{
					pn.RaiseError(Localizable.StrFailedToReadValueFromDrive);
					pn.Value.State = ValueState.Unknown;
				}
			}
			catch (Exception ex)
			{
				pn.RaiseError(ex.Message);
				pn.Value.State = ValueState.Unknown;
				throw new Exception(string.Format(Localizable.StrFailedToRead_0_0x_1_2_FromDrive, pn.DisplayName, index, subIndex), ex);
			}
		}

		/// <summary>
		/// The sequence is enumerated three times (Count, building the arrays, storing results), so
		/// it must yield the same items in the same order each time. A parameter missing CoE
		/// configuration throws before any transfer and leaves earlier parameters in Fetching.
		/// </summary>
		public void ReadMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context)
		{
			int count = pn.Count();
			UInt32[] indices = new UInt32[count];
			UInt32[] subIndices = new UInt32[count];
			DataType[] types = new DataType[count];

			int n = 0;
			foreach (DriveValue param in pn)
			{
				if (param.Info.canOpenAddressInfo == null)
					throw new ApplicationException(string.Format(Localizable.StrMissingCoEConfigurationFor_0_, param.DisplayName));

				UInt32 index = param.Info.canOpenAddressInfo.index;
				UInt32 subIndex = param.Info.canOpenAddressInfo.subIndex;
				DataType type = DriveDataTypeToCoE(param.Info.dataType);

				indices[n] = index;
				subIndices[n] = subIndex;
				types[n] = type;

				n++;
				param.Value.State = ValueState.Fetching;
			}

			try
			{
				var values = LowLevelMultipleRead(indices, subIndices, types, context);

				// Store result in param objects
				n = 0;
				foreach (DriveValue param in pn)
				{
					try
					{
						// Example: for three parameters with values ["10", "", "7"], the first and
						// third become Sync, while the second gets an error and Unknown.
						if (values != null && !String.IsNullOrWhiteSpace(values[n]))
						{
							param.Value.RawValue = values[n];
							param.Value.State = ValueState.Sync;
						}
						else
						{
							param.RaiseError(Localizable.StrFailedToReadValueFromDrive);
							param.Value.State = ValueState.Unknown;
						}
					}
					catch (Exception ex)
					{
						param.RaiseError(ex.Message);
						param.Value.State = ValueState.Unknown;
					}
					finally
					{
						n++;
					}
				}
			}
			catch (Exception ex)
			{
				foreach (DriveValue param in pn)
				{
					param.RaiseError(ex.Message);
					param.Value.State = ValueState.Unknown;
				}
			}
		}

		public void WriteMultipleValues(IEnumerable<DriveValue> pn, ICommunicationsContext context)
		{
			// Locks on the same object that DeferredWriteRequestQueue locks, so a write cannot
			// race with a queue being installed or drained.
			lock (this)
			{
				if (DeferredWrite(pn))
					return;

				WriteMultipleValuesCore(pn, context);
			}
		}

		/// <summary>
		/// Parameters whose display value fails to parse are reported and left out of the batch.
		/// The batch failing as a whole raises the error on all parameters and is not rethrown.
		/// </summary>
		internal void WriteMultipleValuesCore(IEnumerable<DriveValue> pn, ICommunicationsContext context)
		{
			int count = pn.Count();
			UInt32[] indices = new UInt32[count];
			UInt32[] subIndices = new UInt32[count];
			DataType[] types = new DataType[count];
			string[] values = new string[count];
			bool[] parsed = new bool[count];

			int n = 0;
			foreach (DriveValue param in pn)
			{
				if (param.Info.canOpenAddressInfo == null)
					throw new ApplicationException(string.Format(Localizable.StrMissingCoEConfigurationFor_0_, param.DisplayName));

				// A parameter that fails to parse keeps its default slot entry and is left out
				// of the batch.
				try
				{
					UInt32 index = param.Info.canOpenAddressInfo.index;
					UInt32 subIndex = param.Info.canOpenAddressInfo.subIndex;
					DataType type = DriveDataTypeToCoE(param.Info.dataType);

					indices[n] = index;
					subIndices[n] = subIndex;
					types[n] = type;
					values[n] = param.Value.Formatter.ParseValue(param.Value.DisplayValue);
					parsed[n] = true;
				}
				catch (Exception ex)
				{
					param.RaiseError(ex.Message);
				}
				n++;
			}

			try
			{
				// Example: count 4 with parsed [T,F,T,T] gives sendIdx [0,2,3], so sentResults[1]
				// lands in writeResults[2].
				int[] sendIdx = Enumerable.Range(0, count).Where(i => parsed[i]).ToArray();
				bool[] writeResults = new bool[count];
				if (sendIdx.Length > 0)
				{
					bool[] sentResults = LowLevelMultipleWrite(sendIdx.Select(i => indices[i]).ToArray(), sendIdx.Select(i => subIndices[i]).ToArray(), sendIdx.Select(i => types[i]).ToArray(), sendIdx.Select(i => values[i]).ToArray(), context);
					for (int k = 0; k < sendIdx.Length; k++)
						writeResults[sendIdx[k]] = sentResults[k];
				}

				// Store result in param objects
				n = 0;
				foreach (DriveValue param in pn)
				{
					// A parsed value that failed to write keeps its previous state. Unparsed ones
					// were already reported during parsing and are skipped here.
					if (parsed[n] && !writeResults[n])
						param.RaiseError(Localizable.StrFailedToWriteValueToDrive);
					else if (parsed[n])
						param.Value.State = ValueState.Sync;
					n++;
				}
			}
			catch (Exception ex)
			{
				// This includes parameters that failed to parse, and no state is changed.
				foreach (DriveValue param in pn)
				{
					param.RaiseError(ex.Message);
				}
			}
		}

		public void WriteObjectValue(DriveValue pn, ICommunicationsContext context)
		{
			lock (this)
			{
				if (DeferredWrite(pn))
					return;

				WriteObjectValueCore(pn, context);
			}
		}

		/// <summary>
		/// Parsing happens inside the try, so a parse error is also raised on the value and
		/// rethrown wrapped with the address.
		/// </summary>
		internal void WriteObjectValueCore(DriveValue pn, ICommunicationsContext context)
		{
			if (pn.Value.Info.canOpenAddressInfo == null)
				throw new ApplicationException(string.Format(Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

			UInt32 index = pn.Value.Info.canOpenAddressInfo.index;
			UInt32 subIndex = pn.Value.Info.canOpenAddressInfo.subIndex;
			DataType type = DriveDataTypeToCoE(pn.Value.Info.dataType);
			try
			{
				LowLevelWrite(index, subIndex, type, pn.Value.Formatter.ParseValue(pn.Value.DisplayValue), context);
				pn.Value.State = ValueState.Sync;
			}
			catch (Exception ex)
			{
				pn.RaiseError(ex.Message);
				throw new Exception(string.Format(Localizable.StrFailedToWrite_0_0x_1_2_ToDrive, pn.DisplayName, index, subIndex), ex);
			}
		}


		/// <summary>
		/// A value counts as supported only when a CoE address is configured for it; every null
		/// along the path yields false.
		/// </summary>
		public bool IsObjectSupported(DriveValue pn)
		{
			return pn != null && pn.Value != null && pn.Value.Info != null && IsObjectSupported(pn.Value.Info);
		}

		public bool IsObjectSupported(deviceParameter_t pn)
		{
			return pn != null && pn.canOpenAddressInfo != null;
		}

		/// <summary>
		/// Without a value, only the slot and node address are returned. With one, its index,
		/// sub-index and the CoE type as an integer are added.
		/// </summary>
		public IDictionary<string, string> GetObjectAddressInfo(DriveValue pn = null)
		{
			var result = new Dictionary<string, string>();
			result.Add("slot", _moduleSlot.ToString());
			result.Add("node_addres", _deviceAddress.ToString());
			if (pn != null)
			{
				if (pn.Value.Info.canOpenAddressInfo == null)
					throw new ApplicationException(string.Format(Localizable.StrMissingCoEConfigurationFor_0_, pn.DisplayName));

				result.Add("index", pn.Value.Info.canOpenAddressInfo.index.ToString());
				result.Add("sub_index", pn.Value.Info.canOpenAddressInfo.subIndex.ToString());
				result.Add("type", ((int)DriveDataTypeToCoE(pn.Value.Info.dataType)).ToString());
			}

			return result;
		}

		/// <summary>
		/// Runs under the caller's lock on this data link. A true result means the write was queued
		/// and must not be sent now.
		/// </summary>
		private bool DeferredWrite(DriveValue value)
		{
			if (_deferredWriteRequests != null)
			{
				_deferredWriteRequests.Push(value);
				return true;
			}
			return false;
		}

		private bool DeferredWrite(IEnumerable<DriveValue> values)
		{
			if (_deferredWriteRequests != null)
			{
				foreach (var value in values)
					_deferredWriteRequests.Push(value);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Constructing the queue installs it. Writes stay deferred until the returned object is
		/// disposed, and nested scopes restore the outer queue in turn.
		/// </summary>
		public IDisposable DeferWriteRequests()
		{
			return new DeferredWriteRequestQueue(this);
		}

		private class DeferredWriteRequestQueue : IDisposable
		{
			DataLink_EtherCAT _dataLink;
			DeferredWriteRequestQueue _oldValue;
			/// <summary>
			/// Each entry stores the display text as it was at push time, so later edits to the
			/// value do not change what the replay writes.
			/// </summary>
			Queue<Tuple<DriveValue, string>> _queue = new Queue<Tuple<DriveValue, string>>();

			public DeferredWriteRequestQueue(DataLink_EtherCAT dataLink)
			{
				lock (dataLink)
				{
					_dataLink = dataLink;
					_oldValue = _dataLink._deferredWriteRequests;
					_dataLink._deferredWriteRequests = this;
				}
			}

			public void Push(DriveValue request)
			{
				_queue.Enqueue(Tuple.Create<DriveValue, string>(request, request.Value?.DisplayValue));
			}

			/// <summary>
			/// Clearing _dataLink first makes a second Dispose do nothing. ExecuteInThread receives
			/// a new SimpleCommunicationsContext and the value 500.
			/// </summary>
			public void Dispose()
			{
				if (_dataLink != null)
				{
					var dataLink = _dataLink;
					_dataLink = null;

					bool needsRestore = true;
					try
					{
						CancelableOperation.ExecuteInThread<SimpleCommunicationsContext>(
							(CommunicationsContext) =>
							{
								int count = 0;
								// The queue stays installed until its last item is taken, so
								// writes arriving during the flush are appended and replayed too.
								// Once it empties, the previous queue is restored and the next
								// pass finds nothing and exits.
								while (true)
								{
									// Cancelling stops the replay and leaves the remaining entries
									// unsent.
									if (CommunicationsContext.Cancel)
										break;

									Tuple<DriveValue, string> item = null;
									lock (dataLink)
									{
										if (_queue.Count > 0)
										{
											item = _queue.Dequeue();
											count = _queue.Count;
											if (count == 0)
											{
												needsRestore = false;
												dataLink._deferredWriteRequests = _oldValue;
											}
										}

										if (item != null && item.Item1 != null)
										{
											try
											{
												if (item.Item1.Value != null)
												{
													// The snapshot is put back because
													// WriteObjectValueCore parses the current
													// DisplayValue.
													item.Item1.Value.DisplayValue = item.Item2;
												}
												dataLink.WriteObjectValueCore(item.Item1, CommunicationsContext);
											}
											catch (Exception ex)
											{
												Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
											}
										}
										else
											break;
									}
								}
							}, new SimpleCommunicationsContext(), 500);
					}
					catch (Exception ex)
					{
						Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
					}
					finally
					{
						// Restores the previous queue when the loop did not, after a cancel or an
						// exception. Otherwise every later write on this data link would be queued
						// onto a queue that nothing drains.
						lock (dataLink)
						{
							if (needsRestore)
								dataLink._deferredWriteRequests = _oldValue;
						}
					}
				}
			}
		}
	}
}
