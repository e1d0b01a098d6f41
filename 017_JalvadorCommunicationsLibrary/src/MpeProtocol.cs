using System;
using System.Text;
using System.Threading;

namespace Jalvador.CommunicationsLibrary
{
	/// <summary>
	/// Multiplexes text over MPE channels in both directions. Index [0] holds PC-&gt;controller
	/// state and [1] holds controller-&gt;PC state. In channel mode, ESC followed by a channel
	/// character switches channels, and a doubled ESC carries a literal ESC.
	/// </summary>
	public class MpeProtocol
	{
		/// <summary>
		/// These forceACK fields are static, so the timestamp and the pending flag are shared by
		/// every MpeProtocol instance in the process.
		/// </summary>
		public static bool enableForceACK = true;
		private static DateTime forceACK_timestamp = DateTime.Now;
		private static bool forceACK = false;

		public ProgramProtocol programProtocol;

		private HardwareInterface port;

		public CommandQueue commandQueue { get; private set; }

		/// <summary>
		/// Indicates the state of the channel mode for this port
		/// </summary>
		public ChannelMode_t channelMode { get; private set; }

		/// <summary>
		/// Indicates the state of the sync mode for this port
		/// </summary>
		public bool sync { get; private set; }

		/// <summary>
		/// A sync is pending on the active PC->controller channel
		/// </summary>
		private bool syncActive;

		/// <summary>
		/// The previous received character was an ESC
		/// </summary>
		private bool escapeNextCharacter;

		public readonly object writeLock = new object();

		#region Data items associated with dispatch lock

		/// <summary>
		/// One for each direction, controller->PC and PC->controller
		/// We don't want more than one thread dispatching data in the same direction at the same time.
		/// </summary>
		private object[] dispatchLock = new object[2];

		/// <summary>
		/// One for each buffer, for each direction, controller->PC and PC->controller.
		/// </summary>
		/// <remarks>[0] is PC->Controller</remarks>
		/// <remarks>[1] is controller->PC</remarks>
		private CircularBuffer[,] channelBuffer = new CircularBuffer[2, (int)Buffer_t.buffers];

		/// <summary>
		/// Indentifiers for each channel/direction, for use by raw capture feature
		/// </summary>
		/// <remarks>[0] is PC->Controller</remarks>
		/// <remarks>[1] is controller->PC</remarks>
		private string[,] channelBufferId = new string[2, (int)Buffer_t.buffers];

		/// <summary>
		/// Channel most recently switched to in each direction: [0] outgoing, [1] incoming. The
		/// incoming one resets to channel0 whenever the channel mode changes.
		/// </summary>
		private Channel_t[] activeChannel = new Channel_t[2];

		#endregion

		/// <summary>
		/// Custom dispatcher for each receive channel
		/// </summary>
		private MpeReceiveChannelDispatcher[] MpeReceiveChannelDispatcherArray = new MpeReceiveChannelDispatcher[(int)Buffer_t.buffers];

		private const int GROW_SIZE = 1024;

		private byte[] writeBuffer = new byte[GROW_SIZE];

		/// <summary>
		/// temporary output buffer to let us collect all output characters bound for the controller for one dispatch sweep
		/// </summary>
		private char[] outBuffer = new char[GROW_SIZE];
		/// <summary>
		/// Fill level of outBuffer for one dispatch sweep. It resets at the start of each
		/// DispatchPcToController.
		/// </summary>
		private int outBufferIndex = 0;

		/// <summary>
		/// Buffer for characters received from controller
		/// </summary>
		private byte[] receiveBuffer;

		private enum Buffer_t
		{
			buffer0 = 0,
			buffer1,
			buffer2,
			buffer3,
			buffer4,
			buffer5,
			buffer6,
			buffers,

			/// <summary>
			/// Returned by ChannelToBuffer for unmapped channels. It must never be used as an array
			/// index.
			/// </summary>
			invalid = 99,
		};

        /** buffer: Channel:
         *  0: 0
         *  1: 5
         *  2: 6
         *  3: 7
         *  4: 8
         *  5: 9
         *  6: -1
         */

		/// <summary>
		/// Array of receive buffers indexed by buffer number
		/// </summary>
		private MpeReceiveBuffer[] receiveBuffers = new MpeReceiveBuffer[(int)Buffer_t.buffers];

		/// <summary>
		/// Creates one circular buffer per channel for each direction, plus an MPE receive buffer
		/// per channel. Channel mode starts off.
		/// </summary>
		public MpeProtocol( HardwareInterface port )
		{
			this.port = port;

			channelMode = ChannelMode_t.off;

			commandQueue = new CommandQueue(this, port);

			// Create the ProgramProtocol
			programProtocol = new ProgramProtocol(commandQueue, this, port);

			dispatchLock[0] = new object();
			dispatchLock[1] = new object();

			// Setup Circular Buffers
			for (Buffer_t index = Buffer_t.buffer0; index < Buffer_t.buffers; index++) {
				channelBuffer[0, (int)index] = new CircularBuffer();
				channelBuffer[1, (int)index] = new CircularBuffer();
				channelBufferId[0, (int)index] = string.Format("Channel[{0}][pc_to_controller]", BufferToChannel(index).ToString());
				channelBufferId[1, (int)index] = string.Format("Channel[{0}][controller_to_pc]", BufferToChannel(index).ToString());
				receiveBuffers[(int)index] = new MpeReceiveBuffer(BufferToChannel(index));
			}
		}

		#region Read logic

		/// <summary>
		/// Download mode returns true without reading, leaving the buffer untouched. Otherwise it
		/// reads from the controller only when this channel's receive buffer is empty. That read
		/// may fill other channels' buffers too.
		/// </summary>
		private bool InternalRead(Channel_t channel, out Buffer_t bufferIndex, ICommunicationsContext context) {
			bufferIndex = ChannelToBuffer(channel);
			if (bufferIndex == Buffer_t.invalid) {
				return false;
			}

			if (port.portMode == PortMode_t.download) {
				return true;
			}

			// Nothing buffered yet, so fetch from the controller
			if (channelBuffer[1, (int)bufferIndex].IsEmpty() && !DispatchControllerToPc(context)) {
				return false;
			}
			return true;
		}

		public bool Read(Channel_t channel, ref string buffer, ICommunicationsContext context) {
			Buffer_t bufferIndex;
			if (!InternalRead(channel, out bufferIndex, context)) {
				return false;
			}

			channelBuffer[1, (int)bufferIndex].Get(ref buffer);	// get a string of all characters in the CB
			return true;
		}

		public bool Read(Channel_t channel, out char buffer, out int count, ICommunicationsContext context) {
			buffer = (char)0;
			count = 0;

			Buffer_t bufferIndex;
			if (!InternalRead(channel, out bufferIndex, context)) {
				return false;
			}

			count = channelBuffer[1, (int)bufferIndex].Get(out buffer);
			return true;
		}

		public bool Read(Channel_t channel, ref char[] buffer, out int bufferLength, ICommunicationsContext context) {
			bufferLength = 0;

			Buffer_t bufferIndex;
			if (!InternalRead(channel, out bufferIndex, context)) {
				return false;
			}

			bufferLength = channelBuffer[1, (int)bufferIndex].Get(ref buffer);
			return true;
		}

		/// <summary>
		/// Raw read straight from the MPE port, bypassing channel decoding and buffering. The
		/// channel argument is ignored.
		/// </summary>
		public bool Read(Channel_t channel, ref byte[] buffer, out int bufferLength, ICommunicationsContext context) {
			int bufferOffset = 0;
			bufferLength = 0;
			return port.Read(CommunicationsCapability_t.mpe, ref buffer, ref bufferOffset, ref bufferLength, context);
		}

		#endregion

		#region Write logic

		/// <summary>
		/// In channel mode, each literal ESC is doubled so the controller does not take it as a
		/// channel switch.
		/// </summary>
		public bool Write(Channel_t channel, string buffer, ICommunicationsContext context) {
			if (port.portMode == PortMode_t.download) {
				context.Error.Add(new ErrorContext.MinoLinError("PortMode != Download"));
				return false;
			}

			Buffer_t bufferIndex = ChannelToBuffer(channel);
			if (bufferIndex == Buffer_t.invalid) {
				context.Error.Add(new ErrorContext.MinoLinError("Invalid BufferIndex"));
				return false;
			}

			int ret;

			if( channelMode == ChannelMode_t.on ){
				// Add ESCape characters for ESCape characters
				if( buffer.IndexOf( Protocol.MPE_ESCAPE_CHAR ) != Constants.NotFound ){
					StringBuilder temp = new StringBuilder( buffer );
					int index = buffer.IndexOf( Protocol.MPE_ESCAPE_CHAR );
					int inserted = 0;
					while( index != Constants.NotFound ){
						// Positions come from the original string, so each earlier insertion
						// shifts later targets by one; inserted makes up for that. For example,
						// "aEbE" has ESCs at 1 and 3, which are inserted at 1 and 4.
						temp.Insert( index + inserted, Protocol.MPE_ESCAPE_CHAR );
						inserted++;
						index = buffer.IndexOf( Protocol.MPE_ESCAPE_CHAR, index + 1);
					}
					buffer = temp.ToString();
				}
			}

			ret = 0;
			char[] charBuffer = buffer.ToCharArray();

			// The lock here keeps data bound for the same channel from being split up in the buffer.
			lock (writeLock) {
				// Put may accept only part of the data when the buffer is full. Dispatching
				// between Puts drains the buffer so the loop can continue.
				while (ret < charBuffer.Length && !context.Cancel) {
					int length = channelBuffer[0, (int)bufferIndex].Put(charBuffer, ret, charBuffer.Length - ret);
					if (!DispatchPcToController(context)) {
						context.Error.Add(new ErrorContext.MinoLinError("Error in DispatchPcToController"));
						break;
					}

					ret += length;
				}
			}

			// This compares against the length after escaping, which is also what ret counts.
			return ret == buffer.Length;
		}

		/// <summary>
		/// Escapes in place while buffering. Each ESC is queued as two ESCs, and putLength counts
		/// the pair as one source character consumed.
		/// </summary>
		public bool Write(Channel_t channel, char[] buffer, int bufferLength, ICommunicationsContext context) {
			if (port.portMode == PortMode_t.download) {
				return false;
			}

			if (ChannelToBuffer(channel) == Buffer_t.invalid) {
				return false;
			}

			int position = 0;
			// The lock here keeps data bound for the same channel from being split up in the buffer.
			lock (writeLock) {
				while (position < bufferLength && !context.Cancel) {
					int putLength = 0;

					if (channelMode != ChannelMode_t.on) {
						// The count passed is the part that remains, and Put limits itself to
						// what fits.
						putLength = channelBuffer[0, (int)ChannelToBuffer(channel)].Put(buffer, position, bufferLength - position);
					}
					else {
						// Find next ESC char
						int index;
						for (index = position; index < bufferLength && buffer[index] != Protocol.MPE_ESCAPE_CHAR; index++) { }
						if (index != 0) {
							putLength = channelBuffer[0, (int)ChannelToBuffer(channel)].Put(buffer, position, index - position);
						}
						if (index < bufferLength && putLength == index - position) {
							channelBuffer[0, (int)ChannelToBuffer(channel)].Put(Protocol.MPE_ESCAPE_CHAR);
							putLength += channelBuffer[0, (int)ChannelToBuffer(channel)].Put(Protocol.MPE_ESCAPE_CHAR);
						}
					}
					port.captureFile.Capture(channel, ChannelDirection_t.PcToController, buffer, bufferLength);

					if (!DispatchPcToController(context)) {
						break;
					}

					position += putLength;
				}
			}

			return position == bufferLength;
		}

		/// <summary>
		/// Bytes are decoded with the port encoding and written as text.
		/// </summary>
		public bool Write(Channel_t channel, byte[] buffer, int offset, int length, ICommunicationsContext context) {
			return Write(channel, CommunicationsPort.GetEncoding().GetString(buffer, offset, length), context);
		}

		#endregion

		/// <summary>
		/// Only on IPv4 TCP ports, and at most once per 10 ms. TimeSpan.Milliseconds is the 0-999
		/// component, not the total, so a gap of 1.005 s counts as 5 ms.
		/// </summary>
		public void ForceACK(ICommunicationsContext context) {
			if (enableForceACK && port.portType == PortType_t.ethernetIpv4Tcp) {
				DateTime now = DateTime.Now;
				TimeSpan ts = now - forceACK_timestamp;
				if (ts.Milliseconds >= 10) {
					forceACK_timestamp = now;
					forceACK = true;
					DispatchPcToController(context);
				}
			}
		}


		/// <summary>
		/// Associate a custom dispatcher with a channel
		/// </summary>
		public void SetDispatchControllerToPcChannel(Channel_t channel, MpeReceiveChannelDispatcher dispatcher) {
			// Channel 8 never gets a custom dispatcher; its data is always buffered in the port.
			if (channel != Channel_t.channel8) {
				MpeReceiveChannelDispatcherArray[(int)ChannelToBuffer(channel)] = dispatcher;
			}
		}


		/// <summary>
		/// Dispatch controller to port based on channel number
		/// </summary>
		private int InternalDispatchControllerToPcChannel(Channel_t channel, char[] buffer, int offset, int length) {
			Buffer_t bufferIndex = ChannelToBuffer(channel);

			int putLength = channelBuffer[1, (int)bufferIndex].Put(buffer, offset, length);
			if (putLength != 0) {
				// Advertise data available event
				port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.receive, (int)bufferIndex));
			}
			return putLength;
		}

		private int DispatchControllerToPcChannel(Channel_t channel, char[] buffer, int offset, int length) {
			Buffer_t bufferIndex = ChannelToBuffer(channel);

			port.captureFile.Capture(channel, ChannelDirection_t.ControllerToPc, buffer, offset, length);

			MpeReceiveChannelDispatcher dispatcher = MpeReceiveChannelDispatcherArray[(int)bufferIndex];

			// If no custom dispatcher has been assigned, buffer it in the port
			if (dispatcher == null || channel == Channel_t.channel8 || commandQueue.IsBusy(channel)) {
				return InternalDispatchControllerToPcChannel(channel, buffer, offset, length);
			}

			// Otherwise pass to upper layer dispatcher
			return dispatcher(channel, buffer, offset, length);
		}

		/// <summary>
		/// Sends a receive buffer's decoded data onward at most once per DispatchControllerToPc
		/// pass, because canDispatch is cleared either way. Whatever is not accepted stays queued,
		/// with its offset advanced, for the next pass.
		/// </summary>
		private void DispatchReceiveBufferContents(MpeReceiveBuffer buffer) {
			buffer.Decode();
			if (buffer.dispatchLength <= 0 || !buffer.canDispatch) {
				return;
			}

			int putLength = DispatchControllerToPcChannel(buffer.channel, buffer.dispatchBuffer, buffer.dispatchOffset, buffer.dispatchLength);

			if (putLength == buffer.dispatchLength) {
				buffer.dispatchLength = 0;
				buffer.dispatchOffset = 0;
				buffer.canDispatch = false;
			}
			else {
				buffer.dispatchLength -= putLength;
				buffer.dispatchOffset += putLength;
				buffer.canDispatch = false;
			}
		}

		/// <param name="context">This object must be set to cancel asynchronous write stuff</param>
		/// <returns>False in the event of an unrecoverable error, else true</returns>
		public bool DispatchControllerToPc(ICommunicationsContext context) {
			// Only one thread reads from the controller at a time. A second caller returns success
			// at once and relies on the thread holding the lock to fill the buffers.
			if (!Monitor.TryEnter(dispatchLock[1])) {
				return true;
			}

			Buffer_t bufferIndex = ChannelToBuffer(activeChannel[1]);
			MpeReceiveBuffer mpeReceiveBuffer = receiveBuffers[(int)bufferIndex];

			bool dispatched = true;
			bool catastrophicError = false;
			int originalStartPollTimeout = context.PollTimeoutMilliSeconds;

			try {
				foreach (MpeReceiveBuffer i in receiveBuffers) {
					i.canDispatch = true;
				}

				// Dispatch buffered contents and read more data until nothing more is received.
				while (dispatched) {
					dispatched = false;

					// Dispatch pending buffered data to receive channels
					foreach (MpeReceiveBuffer elements in receiveBuffers) {
						DispatchReceiveBufferContents(elements);
					}

					int bufferOffset = 0;
					int bufferLength = 0;

					if (receiveBuffer == null) {
						// Allocated once, from the FIFO length in effect at the first dispatch. A
						// later SetPortMode does not resize it.
						receiveBuffer = new byte[port.currentFifoLength];
					}
					if (!port.Read(CommunicationsCapability_t.mpe, ref receiveBuffer, ref bufferOffset, ref bufferLength, context)) {
						port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.readFail, CommunicationsLibrary.Properties.Resources.ErrErrorReadingPort));
						catastrophicError = true;
						break;
					}

					// No more data
					if (receiveBuffer == null || bufferLength <= 0) {
						break;
					}

					// No more blocking if we receive data.
					context.PollTimeoutMilliSeconds = 0;
					dispatched = true;

					if (ChannelMode_t.on != channelMode) {
						activeChannel[1] = Channel_t.channel0;
						mpeReceiveBuffer = receiveBuffers[0];

						mpeReceiveBuffer.Receive(receiveBuffer, bufferOffset, bufferLength, true);
					}
					else {
						// Decode MPE channel mode (ESC) sequences
						for (int i = 0; !catastrophicError && i < bufferLength; i++) {
							byte data = (byte)receiveBuffer[bufferOffset + i];

							// escape next character
							if (!escapeNextCharacter) {
								// Embedded ESC?
								if ((byte)Protocol.MPE_ESCAPE_CHAR != data) {
									mpeReceiveBuffer.Receive(data, i == bufferLength - 1);
								}
								else {
									escapeNextCharacter = true;
								}
							}
							else {
								escapeNextCharacter = false;
								// Channel Mode channel switch sequence (ESC, '/', 0, 5 - 9)
								if ((byte)(Protocol.MPE_ESCAPE_CHAR_0 - 1) == data
									|| (byte)Protocol.MPE_ESCAPE_CHAR_0 == data
									|| ((byte)Protocol.MPE_ESCAPE_CHAR_5 <= data && (byte)Protocol.MPE_ESCAPE_CHAR_9 >= data)) {
											// Data for the old channel is sent on before the
											// switch, so it is not credited to the new channel.
											DispatchReceiveBufferContents(mpeReceiveBuffer);
											activeChannel[1] = (Channel_t)(((byte)data) - (byte)Protocol.MPE_ESCAPE_CHAR_0);
											bufferIndex = ChannelToBuffer(activeChannel[1]);
											mpeReceiveBuffer = receiveBuffers[(int)bufferIndex];
								}
								// Not a special ESC sequence, so just pass the data to the receive handler queue directly.
								else {
									// A doubled ESC carries one literal ESC. An ESC followed by any
									// other byte is passed through as both bytes.
									if ((byte)Protocol.MPE_ESCAPE_CHAR != data) {
										mpeReceiveBuffer.Receive((byte)Protocol.MPE_ESCAPE_CHAR, false);
									}
									mpeReceiveBuffer.Receive(data, i == bufferLength - 1);
								}
							}
						}
					}
				}
			}
			finally {
				Monitor.Exit(dispatchLock[1]);
			}
			context.PollTimeoutMilliSeconds = originalStartPollTimeout;

			return !catastrophicError;
		}

		#region SetChannelMode

		/// <summary>
		/// Skips the controller command when the mode and sync already match, unless force is set.
		/// The internal state is updated even if the command fails, so it may not match the
		/// controller.
		/// </summary>
		public bool SetChannelMode(ChannelMode_t channel_mode, bool sync, bool force, ICommunicationsContext context) {
			if (!force && channel_mode == this.channelMode && sync == this.sync) {
				return true;
			}

			bool rc = false;
			switch (channel_mode) {
				case ChannelMode_t.on:
					// Reconnect is allowed only in plain mode (off).
					port.canReconnect = false;
					rc = port.SetPortMode(PortMode_t.normal, context) && MPE.Execute(commandQueue, sync ? MPE.MpeMode_t.MpeModeChannelSync : MPE.MpeMode_t.MpeModeChannel, context);
					break;

				case ChannelMode_t.off:
					rc = port.SetPortMode(PortMode_t.normal, context) && MPE.Execute(commandQueue, MPE.MpeMode_t.MpeModeOff, context);
					port.canReconnect = true;
					break;

				case ChannelMode_t.download:
					port.canReconnect = false;
					rc = port.SetPortMode(PortMode_t.download, context);
					break;
			}

			SetInternalChannelMode(channel_mode, sync);
			return rc;
		}

		public void SetInternalChannelMode(ChannelMode_t channel_mode, bool sync) {
			if (this.channelMode != channel_mode) {
				activeChannel[1] = Channel_t.channel0;
			}

			this.channelMode = channel_mode;

			if (channel_mode == ChannelMode_t.on) {
				this.sync = sync;
			}
			else {
				this.sync = false;
			}
			escapeNextCharacter = false;
		}

		#endregion

		private Buffer_t ChannelToBuffer(Channel_t channel) {
			switch (channel) {
				case Channel_t.channel0:
					return Buffer_t.buffer0;
				case Channel_t.channel5:
					return Buffer_t.buffer1;
				case Channel_t.channel6:
					return Buffer_t.buffer2;
				case Channel_t.channel7:
					return Buffer_t.buffer3;
				case Channel_t.channel8:
					return Buffer_t.buffer4;
				case Channel_t.channel9:
					return Buffer_t.buffer5;
				case Channel_t.channelMinus1:
					return Buffer_t.buffer6;
				default:
					return Buffer_t.invalid;
			}
		}

		private Channel_t BufferToChannel(Buffer_t buffer) {
			switch (buffer) {
				case Buffer_t.buffer0:
					return Channel_t.channel0;
				case Buffer_t.buffer1:
					return Channel_t.channel5;
				case Buffer_t.buffer2:
					return Channel_t.channel6;
				case Buffer_t.buffer3:
					return Channel_t.channel7;
				case Buffer_t.buffer4:
					return Channel_t.channel8;
				case Buffer_t.buffer5:
					return Channel_t.channel9;
				case Buffer_t.buffer6:
					return Channel_t.channelMinus1;
				default:
					return Channel_t.invalid;
			}
		}

		/// <summary>
		/// Send channel characters to <see cref="outBuffer"/>
		/// </summary>
		private void AppendToOutBuffer(char chr) {
			// Grows by 1024 characters one slot before full, so the write below always stays in
			// bounds.
			if (outBufferIndex + 1 >= outBuffer.Length) {
				Array.Resize<char>(ref outBuffer, outBuffer.Length + GROW_SIZE);
			}

			outBuffer[outBufferIndex++] = chr;
		}


		/// <summary>
		/// Dispatch data written to our host's channels to the controller
		/// </summary>
		private bool DispatchPcToController(ICommunicationsContext context) {
			if (!Monitor.TryEnter(dispatchLock[0])) {
				// We're already making progress, no need for us to push this along too.
				return true;
			}

			bool rc = false;

			try {
				Buffer_t index;

				string temp = "";
				bool hadData = false;

				outBufferIndex = 0;

				do {
					hadData = false;
					// Walk through the array of channels looking for any data that may have been written by the user
					for (index = Buffer_t.buffer0; index < Buffer_t.buffers; index++) {
						Channel_t channel = BufferToChannel(index);
						if (Channel_t.invalid == channel) {
							continue;
						}

						// No data? Bail
						if (channelBuffer[0, (int)index].IsEmpty()) {
							continue;
						}


						// While a sync is pending, only the active outgoing channel may send, so
						// replies stay tied to the channel that was synced.
						if (ChannelMode_t.on != channelMode || !syncActive || channel == activeChannel[0]) {
							hadData = true;

							// We don't have to deal with channel mode at all unless it was specifically enabled
							if (ChannelMode_t.on == channelMode) {
								// Don't dispatch data to other channels while waiting for a previous sync
								if (syncActive && channel != activeChannel[0]) {
									continue;
								}

								if (activeChannel[0] != channel) {
									AppendToOutBuffer(Protocol.MPE_ESCAPE_CHAR);
									// The switch character is the channel 0 character plus the
									// channel value, matching how incoming switches are decoded.
									AppendToOutBuffer((char)((ushort)Protocol.MPE_ESCAPE_CHAR_0 + (ushort)channel));
									activeChannel[0] = channel;
								}

								// Add support for overlapped syncs from channels 8 and 9
								syncActive = (Channel_t.channel8 == channel || Channel_t.channel9 == channel);
							}

							channelBuffer[0, (int)index].Get(ref temp);
							port.captureFile.Capture(channel, ChannelDirection_t.PcToController, temp);

							if (0 != temp.Length) {
								for (int i = 0; i < temp.Length; i++) {
									char c = temp[i];
									// With sync pending, a CR goes out as LF followed by 0x14. The
									// sync clears only when that CR is the last character queued.
									if (syncActive && Protocol.CR == c) {
										// translate CR to LF followed by 0x14
										AppendToOutBuffer(Protocol.LF);
										AppendToOutBuffer((char)0x14);
										syncActive = (i + 1 < temp.Length);
									}
									else {
										AppendToOutBuffer(c);
									}
								}
							}
						}
					}

					// continue the sweep if any data was gathered up this sweep
				} while (hadData);

				if (forceACK) {
					// outBufferIndex is the fill count, so this check and the one below depend on
					// how many characters were queued.
					if (port.forceACK_timeout > 0 && outBufferIndex == 0 && enableForceACK) {
						var now = DateTime.Now;
						TimeSpan ts = now - forceACK_timestamp;
						if (ts.Milliseconds > port.forceACK_timeout) {
							AppendToOutBuffer(Protocol.MPE_ESCAPE_CHAR);
							AppendToOutBuffer((char)((ushort)Protocol.MPE_ESCAPE_CHAR_0 + (ushort)activeChannel[0]));
						}
					}
					forceACK = false;
				}

				// Anything to send?
				if (outBufferIndex != 0 && !port.cancel && !context.Cancel) {
					forceACK_timestamp = DateTime.Now;

					// Only flush on complete data sequences
					// N.B., With the introduction of arbitrary channel syncing, channels can potentially split
					// up their own data by alternating syncs with pending high bandwidth channels like 9.  A
					// trivial example is character echoing since 9 is like an error log and probably has a high
					// volume of characters waiting to be output.  (The proper solution would be to add a
					// sequence or buffer id for each operation to disambiguate.  Alternatively, this function
					// could flush at the start of each subsequent call.  The thought is that when the host application
					// sends data off, it should have no immediate expectation that the data is buffered for transmission
					// V3.10 - this makes the channel syncing more effective in isolating channels from each other.
					int count = CommunicationsPort.GetEncoding().GetByteCount(outBuffer, 0, outBufferIndex);
					if (writeBuffer.Length < count) {
						writeBuffer = new byte[count];
					}

					int bufferOffset, bytesUsed;
					bool completed;
					CommunicationsPort.GetEncoding().GetEncoder().Convert(outBuffer, 0, outBufferIndex, writeBuffer, 0, count, true, out bytesUsed, out bufferOffset, out completed);

					// bufferOffset holds the byte count produced by the encoder, which is the
					// length written.
					rc = port.Write(CommunicationsCapability_t.mpe, writeBuffer, 0, bufferOffset, context);

					if (!rc) {
						port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.writeFail, CommunicationsLibrary.Properties.Resources.ErrErrorWritingPort));
					}
				}
				else {
					rc = true;
				}
			}
			catch (Exception e) {
				port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.writeFail, CommunicationsLibrary.Properties.Resources.ErrErrorWritingPort + ": " + e.Message));
			}
			finally {
				Monitor.Exit(dispatchLock[0]);
			}

			return rc;
		}
	}
}
