/*
 * Talks to a USB device chosen by vendor ID, product ID and device path, and exposes endpoint 1 in
 * each direction as separate read and write streams. UsbTransport finds and opens the device.
 * UsbDevice selects configuration 1 and claims interface 0 where the device allows it, then opens
 * both endpoints. UsbDeviceStream wraps one endpoint, gives each transfer a two-second timeout and
 * records the bytes moved as text. Abort handling matches the TCP transport: BeginIO registers a
 * checker per context. Both streams throw OperationCanceledException after a transfer once any
 * registered context is cancelled with the Forced reason.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO;
using LibUsbDotNet;
using LibUsbDotNet.Main;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using Jalvador.ModbusLib.Properties;

namespace Jalvador.ModbusLib.Models.Transport.Usb
{
	/// <summary>
	/// Owns one opened LibUsbDotNet device and the endpoint reader and writer opened on it; Dispose
	/// drops the endpoints and closes the device.
	/// </summary>
	internal class UsbDevice
		: IDisposable
	{
		public UsbDevice(LibUsbDotNet.UsbDevice usbDevice)
		{
			_usbDevice = usbDevice;

			// Only devices exposing IUsbDevice have configuration and interface set up explicitly;
			// any other device has its endpoints opened directly.
			IUsbDevice wholeUsbDevice = _usbDevice as IUsbDevice;
			if (wholeUsbDevice != null)
			{
				// This is a "whole" USB device. Before it can be used, the desired
				// configuration and interface must be selected.

				// Select config #1
				wholeUsbDevice.SetConfiguration(1);

				// Claim interface #0.
				wholeUsbDevice.ClaimInterface(0);

				// Reader and writer both use endpoint number 1, in opposite directions.
				_reader = wholeUsbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
				_writer = wholeUsbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
			}
			else
			{
				_reader = _usbDevice.OpenEndpointReader(ReadEndpointID.Ep01);
				_writer = _usbDevice.OpenEndpointWriter(WriteEndpointID.Ep01);
			}
		}

		public void Dispose()
		{
			if (_usbDevice != null)
			{
				_reader = null;
				_writer = null;

				IUsbDevice wholeUsbDevice = _usbDevice as IUsbDevice;
				if (wholeUsbDevice != null)
				{
					// Be sure to close the UsbDevice!
					wholeUsbDevice.Close();
				}
				else
				{
					// Be sure to close the UsbDevice!
					_usbDevice.Close();
				}

				_usbDevice = null;
			}
		}

		/// <summary>
		/// Turns false after Dispose, because the device reference is cleared there.
		/// </summary>
		public bool IsOpen { get { return _usbDevice != null && _usbDevice.IsOpen; } }

		public UsbEndpointReader Reader { get { return _reader; } }

		public UsbEndpointWriter Writer { get { return _writer; } }

		public bool CanRead(uint milliseconds)
		{
			return true;
		}

		#region -- Members --
		LibUsbDotNet.UsbDevice _usbDevice;
		UsbEndpointReader _reader;
		UsbEndpointWriter _writer;
		#endregion
	}

	/// <summary>
	/// Adapts one USB endpoint to Stream. UsbTransport builds one instance holding only a reader
	/// and another holding only a writer, so CanRead and CanWrite tell them apart.
	/// </summary>
	internal class UsbDeviceStream
		: System.IO.Stream
	{
		public UsbDeviceStream(UsbEndpointReader reader, UsbEndpointWriter writer, Func<bool> abort)
		{
			_reader = reader;
			_writer = writer;
			_abort = abort;
		}

		#region -- System.IO.Stream Overloads --
		protected override void Dispose(bool disposing)
		{
			_reader = null;
			_writer = null;
			_abort = null;

			_readDump = null;
			_writeDump = null;

			base.Dispose(disposing);
		}

		public override bool CanRead { get { return _reader != null; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return _writer != null; } }
		public override long Length { get { return 0; } }
		public override long Position
		{
			get { return 0; }
			set { }
		}

		public override void Flush()
		{
			// Flush only discards the accumulated dump text; nothing is sent to or read from the
			// device.
			if (_readDump.Length > 0)
			{
				_readDump.Clear();
			}
			if (_writeDump.Length > 0)
			{
				_writeDump.Clear();
			}
		}

		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_reader == null)
				throw new InvalidOperationException("Can not read from device.");

			// count is reused as the out parameter, so after the call it holds the bytes actually
			// received within the 2000 ms timeout. That value is dumped and returned.
			ErrorCode ec = _reader.Read(buffer, offset, count, 2000, out count);

			// The abort check follows the transfer, so a forced cancel takes effect once the
			// current transfer finishes or times out. The bytes it read are not returned.
			if (_abort != null && _abort())
				throw new System.OperationCanceledException();

			// Any error code other than None, including a timeout, becomes a plain Exception
			// naming the code.
			if (ec == ErrorCode.None)
			{
				// The prefix is written only while the dump is empty, so one header covers all
				// reads until Flush clears it.
				if (_readDump.Length == 0)
				{
					_readDump.Append("ASCII Rx << ");
				}

				for (Int32 index = 0; index < count; ++index)
				{
					// Bytes 32 to 127 appear as quoted characters and all others as two hex
					// digits. For example, the bytes 0x41 0x0D are dumped as 'A' 0D.
					if (buffer[offset + index] >= 32 && buffer[offset + index] <= 127)
					{
						_readDump.Append("'");
						_readDump.Append((char)buffer[offset + index]);
						_readDump.Append("' ");
					}
					else
					{
						_readDump.AppendFormat("{0:X2} ", buffer[offset + index]);
					}
				}
				return count;
			}
			else
				throw new Exception(string.Format(Resources.StrUsbDeviceFailedWithError_0_, ec.ToString()));
		}

		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new System.NotSupportedException();
		}

		public override void SetLength(long value)
		{
			throw new System.NotSupportedException();
		}

		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_writer == null)
				throw new InvalidOperationException("Can not write to device.");

			// As in Read, count becomes the number of bytes written within 2000 ms, and only those
			// are dumped.
			ErrorCode ec = _writer.Write(buffer, offset, count, 2000, out count);

			// Abort is checked before the error code, so a forced cancel takes precedence over a
			// failed transfer.
			if (_abort != null && _abort())
				throw new System.OperationCanceledException();

			if (ec != ErrorCode.None)
				throw new Exception(string.Format(Resources.StrUsbDeviceFailedWithError_0_, ec.ToString()));

			if (_writeDump.Length == 0)
			{
				_writeDump.Append("ASCII Tx >> ");
			}

			for (Int32 index = 0; index < count; ++index)
			{
				if (buffer[offset + index] >= 32 && buffer[offset + index] <= 127)
				{
					_writeDump.Append("'");
					_writeDump.Append((char)buffer[offset + index]);
					_writeDump.Append("' ");
				}
				else
				{
					_writeDump.AppendFormat("{0:X2} ", buffer[offset + index]);
				}
			}
		}
		#endregion

		#region -- Members --
		UsbEndpointReader _reader;
		UsbEndpointWriter _writer;

		Func<bool> _abort;

		/// <summary>
		/// Dump text accumulates across calls until Flush clears it.
		/// </summary>
		StringBuilder _readDump = new StringBuilder();
		StringBuilder _writeDump = new StringBuilder();
		List<byte> _readBuffer = new List<byte>();
		List<byte> _writeBuffer = new List<byte>();
		#endregion
	}

	/// <summary>
	/// Implements ITransport over a USB device matched by vendor and product ID. A device path of
	/// "auto" accepts any matching device; any other value requires an exact path match.
	/// </summary>
	internal class UsbTransport
		: ITransport
		, IDisposable
	{
		#region -- Construction & Supporting Members --

		public UsbTransport(Int32 vendorID, Int32 productID, string devicePath)
		{
			_devicePath = devicePath;
			_VendorID = vendorID;
			_ProductID = productID;
		}

		public void Dispose()
		{
			Disconnect();
			_abortHandlersLock = null;
			_abortHandlers = null;
		}

		#endregion

		#region -- IPhysicalConnection Members --

		public bool IsConnected
		{
			get
			{
				return _device != null && _device.IsOpen;
			}
		}

		public Stream Reader { get { return _reader; } }
		public Stream Writer { get { return _writer; } }

		private bool AbortHandler()
		{
			lock (_abortHandlersLock)
				foreach (AbortHandlerChecker abortHandler in _abortHandlers)
					if (abortHandler.Abort())
						return true;
			return false;
		}

		public bool WaitForRead(UInt32 milliseconds)
		{
			return _device.CanRead(milliseconds);
		}

		public bool CanConnect(ICommunicationsContext context)
		{
			try
			{
				// Only WinUSB-registered devices are searched. Any exception while enumerating is
				// logged and reported as unable to connect.
				foreach (UsbRegistry usbDeviceRegistry in LibUsbDotNet.UsbDevice.AllWinUsbDevices)
				{
					if (usbDeviceRegistry != null && usbDeviceRegistry.Vid == _VendorID && usbDeviceRegistry.Pid == _ProductID)
					{
						if ((_devicePath == "auto") || (usbDeviceRegistry.DevicePath == _devicePath))
						{
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{
				Logger.LogMessage(LogMessageType.Error, e.Message, e);
			}
			return false;
		}

		public void Connect(ICommunicationsContext context)
		{
			if (this.IsConnected)
				throw new InvalidOperationException("Device already open.");

			UsbRegDeviceList devices = LibUsbDotNet.UsbDevice.AllWinUsbDevices;
			LibUsbDotNet.UsbDevice usbDevice;

			// Find and open the usb device, matched as CanConnect matches it.
			usbDevice = LibUsbDotNet.UsbDevice.OpenUsbDevice(r => r.Vid == _VendorID && r.Pid == _ProductID && ((_devicePath == "auto") || (r.DevicePath == _devicePath)));

			// If the device is open and ready
			if (usbDevice == null)
			{
				// With no matching device the transport stays disconnected.
				throw new System.ArgumentException("Device not found.");
			}

			// _device is set only after the wrapper has configured the device and opened its
			// endpoints, so a failure there leaves IsConnected false.
			_device = new Usb.UsbDevice(usbDevice);

			// Create corresponding stream adapters:
			_reader = new UsbDeviceStream(_device.Reader, null, AbortHandler);
			// Each stream gets only one direction's endpoint, and both poll the same AbortHandler.
			_writer = new UsbDeviceStream(null, _device.Writer, AbortHandler);
		}

		public void Disconnect()
		{
			// The streams are disposed before the device so they drop their endpoint references
			// first.
			if (_device != null)
			{
				_reader.Dispose();
				_reader = null;

				_writer.Dispose();
				_writer = null;

				_device.Dispose();
				_device = null;
			}
		}

		#endregion IPhysicalConnection Members
		#region -- Abort Handling  --
		/// <summary>
		/// Constructing a checker registers it with the transport and disposing it unregisters it,
		/// so it can abort the streams only while it is in scope.
		/// </summary>
		private class AbortHandlerChecker : IDisposable
		{
			public AbortHandlerChecker(ICommunicationsContext context, Usb.UsbTransport transport)
			{
				_context = context;
				_transport = transport;

				_transport.RegisterAbortHandler(this);
			}

			public void Dispose()
			{
				if (_transport != null)
					_transport.UnregisterAbortHandler(this);

				_context = null;
			}

			public bool Abort()
			{
				// Only a cancel that includes CancelReasons.Forced aborts I/O; cancels for other
				// reasons let transfers continue.
				return _context != null && _context.Cancel && (_context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced;
			}

			ICommunicationsContext _context;
			Usb.UsbTransport _transport;
		}

		public IDisposable BeginIO(ICommunicationsContext context)
		{
			return new AbortHandlerChecker(context, this);
		}

		private void RegisterAbortHandler(AbortHandlerChecker handler)
		{
			lock (_abortHandlersLock)
				_abortHandlers.Add(handler);
		}

		private void UnregisterAbortHandler(AbortHandlerChecker handler)
		{
			lock (_abortHandlersLock)
				_abortHandlers.Remove(handler);
		}

		/// <summary>
		/// Every access takes _abortHandlersLock, as BeginIO callers and stream abort checks may
		/// run on different threads.
		/// </summary>
		private List<AbortHandlerChecker> _abortHandlers = new List<AbortHandlerChecker>();
		private object _abortHandlersLock = new object();
		#endregion

		UsbDeviceStream _reader;
		UsbDeviceStream _writer;
		UsbDevice _device;

		string _devicePath;
		int _VendorID;
		int _ProductID;
	}
}
