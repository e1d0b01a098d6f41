/*
 * Opens a non-blocking, no-delay TCP socket to the configured address and port and exposes it as
 * reader and writer streams. Each caller wraps its I/O in BeginIO, which registers a checker for
 * its communications context. Both streams ask AbortHandler whether to stop, and it answers true
 * once any registered context is cancelled with the Forced reason. Connect must come before
 * Reader, Writer or WaitForRead are used, and Disconnect or Dispose tears the streams and socket
 * down.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.IO;
using Jalvador.SharedLibrary;
using Jalvador.CommunicationsLibrary;
using Jalvador.ModbusLib.Properties;
using SelectMode = System.Net.Sockets.SelectMode;

namespace Jalvador.ModbusLib.Models.Transport.TCP
{
	class TcpTransport
		: ITransport, IDisposable
	{
		public string IpAddress { get { return _ipAddress; } set { _ipAddress = value; } }
		public Int32 Port { get { return _port; } set { _port = value; } }
		public bool IsConnected { get { return _socket != null && _socket.Connected; } }
		public Stream Reader { get { return _reader; } }
		public Stream Writer { get { return _writer; } }

		#region -- Abort Handling  --
		/// <summary>
		/// Constructing a checker registers it with the transport and disposing it unregisters it,
		/// so a context can abort the streams only between BeginIO and disposal of the returned
		/// object.
		/// </summary>
		private class AbortHandlerChecker : IDisposable
		{
			public AbortHandlerChecker(ICommunicationsContext context, TCP.TcpTransport transport)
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
				// A cancel counts only when CancelReasons includes Forced; a plain cancel leaves
				// transfers running.
				return _context != null && _context.Cancel && (_context.CancelReasons & CancelReasons.Forced) == CancelReasons.Forced;
			}

			ICommunicationsContext _context;
			TCP.TcpTransport _transport;
		}

		/// <summary>
		/// Every access takes _abortHandlersLock, as registration, removal and polling may come
		/// from different callers.
		/// </summary>
		private List<AbortHandlerChecker> _abortHandlers = new List<AbortHandlerChecker>();
		private object _abortHandlersLock = new object();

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
		#endregion

		/// <summary>
		/// Synchronously Waits for BytesAvailable to be > 0.
		/// </summary>
		public Boolean WaitForRead(UInt32 milliseconds)
		{
			// The wait is scaled to the microseconds Poll expects, e.g. 250 ms becomes 250000 µs.
			// It must stay below about 2147 seconds to fit in an int. True means data is readable
			// or the peer has closed.
			try
			{
				// Note Poll(...) always has at least 1 (one) microsecond of lock time, and +100 uS to get it's answer wrong on some systems
				return _socket.Poll((int)milliseconds * 1000, SelectMode.SelectRead);
			}
			catch (System.Net.Sockets.SocketException ex)
			{
				// "try again" error code
				// ... so that means we couldn't read right now, keep trying.
				if (ex.SocketErrorCode == SocketError.WouldBlock)
					return false;
				throw ex.PreserveStack();
			}
		}

		public bool CanConnect(ICommunicationsContext context)
		{
			// Reachability is judged by one ICMP ping with a 500 ms timeout; the context is not
			// used.
			Ping pingSender = new Ping();
			return (pingSender.Send(_ipAddress, 500).Status == IPStatus.Success);
		}

		public void Connect(ICommunicationsContext context)
		{
			if (IsConnected)
			{
				throw new InvalidOperationException("Can not open a new connection on an open socket.");
			}

			_socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
			_socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.Debug, true);
			// In non-blocking mode Connect returns at once with WouldBlock, which the catch below
			// turns into a polled wait. NoDelay sends short frames without Nagle buffering.
			_socket.Blocking = false;
			_socket.NoDelay = true;
			try
			{
				CancelableOperation.Progress.LogMessage(Resources.StrConnectingToModbusTCPServerAt_0_, IpAddress);
				_socket.Connect(IpAddress, Port);
			}
			catch (SocketException ex)
			{
				// WouldBlock means the connect is still in progress; any other error is rethrown
				// with its stack kept.
				if (ex.SocketErrorCode != SocketError.WouldBlock)
					throw ex.PreserveStack();

				// Wait until cancelled, or connected:
				while (!(context.Cancel) && !_socket.Poll(1000000, SelectMode.SelectWrite))
					if (_socket.Poll(0, SelectMode.SelectError))
					{
						// A socket error during the wait ends it: the pending error code is read,
						// the socket dropped so IsConnected is false, and the code rethrown.
						int error = (int)_socket.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
						_socket.Close();
						_socket = null;
						throw new SocketException(error);
					}

				// The loop above polls for writability in one-second steps, so a cancel is noticed
				// within about a second. Any cancel reason counts here, not only Forced.
				if (context.Cancel)
				{
					_socket.Close();
					_socket = null;
					throw new OperationCanceledException();
				}
			}

			// Both streams share the one socket and the same abort callback.
			_reader = new TcpSocketStream(_socket, AbortHandler);
			_writer = new TcpSocketStream(_socket, AbortHandler);
		}

		/// <summary>
		/// Returns true as soon as one registered checker reports a forced cancel; with none
		/// registered it returns false.
		/// </summary>
		bool AbortHandler()
		{
			lock (_abortHandlersLock)
				foreach (AbortHandlerChecker abortHandler in _abortHandlers)
					if (abortHandler.Abort())
						return true;
			return false;
		}

		public void Disconnect()
		{
			if (_socket != null)
			{
				// The streams are disposed first so they drop the socket before it is shut down
				// and closed.
				_reader.Dispose();
				_reader = null;

				_writer.Dispose();
				_writer = null;

				// Shutdown throws if the socket never finished connecting or was reset; the socket
				// is still closed in that case.
				try
				{
					_socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				_socket.Close();
				_socket.Dispose();
			}
			_socket = null;
		}

		public void Dispose()
		{
			Disconnect();
			_abortHandlersLock = null;
			_abortHandlers = null;
		}

		string _ipAddress;
		Int32 _port;
		Socket _socket;
		TcpSocketStream _reader;
		TcpSocketStream _writer;
	}
}
