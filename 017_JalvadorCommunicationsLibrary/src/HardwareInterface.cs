using System;
using System.Diagnostics;
using System.Management;

namespace Jalvador.CommunicationsLibrary
{
	/////////////////////////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////////////////////////
	//
	// class HardwareInterface - base class for hardware access classes
	//
	//
	/////////////////////////////////////////////////////////////////////////////////
	/////////////////////////////////////////////////////////////////////////////////

	public abstract class HardwareInterface
	{
		/// <summary>
		/// Chains to the event constructor first, so Events and captureFile are set before these
		/// defaults; currentFifoLength stays 0 until an Open override sets it, and at 0 writes send
		/// nothing and reads return empty.
		/// </summary>
		public HardwareInterface() : this(new CommEvents())
		{
			portMode = PortMode_t.none;
			currentFifoLength = 0;
			forceACK_timeout = 0;
		}

		/// <summary>
		/// Set false by every open attempt; a failed read or write sets it true and it stays set,
		/// ending later retry and reconnect loops until the next open.
		/// </summary>
		public volatile bool cancel;
		/// <summary>
		/// When true, Read and Write wait for a pending Open or Close to finish instead of
		/// returning at once.
		/// </summary>
		public volatile bool blocking_mode;
		public volatile bool canReconnect = true;

		public CommunicationsMonitor captureFile;
		/// <summary>
		/// Number of Open or Close calls in progress; while it is non-zero, non-blocking reads and
		/// writes do not start.
		/// </summary>
		protected long lockCount;
		/// <summary>
		/// Number of reads and writes between Enter and Leave; Open and Close spin until it falls
		/// to 0.
		/// </summary>
		protected long useCount;
		/// <summary>
		/// 1 while one thread runs Reconnect; other readers and writers poll until it returns to 0.
		/// </summary>
		private volatile int reconnecting;

		public HardwareInterface(CommEvents events)
		{
			portType = PortType_t.none;
			openCapabilities = errorCapabilities = 0;
			Events = events;
			captureFile = new CommunicationsMonitor(this);
		}

		/// <summary>
		/// Releases whatever is still open when the object is finalized; Close masks with
		/// openCapabilities, so capabilities already closed are not closed twice.
		/// </summary>
		~HardwareInterface()
		{
			Close(CommunicationsCapability_t.all);
		}


		public CommunicationsCapability_t openCapabilities { get; private set; }

		public CommunicationsCapability_t errorCapabilities { get; private set; }


		public CommEvents Events { get; set; }

		public PortType_t portType { get; protected set; }

		public int currentFifoLength { get; protected set; } // set by Open functions, used by Read/Write functions

		public PortMode_t portMode { get; protected set; } // set by Open functions, used by Read/Write functions

		public int forceACK_timeout { get; protected set; }

		#region Abstract methods to be overridden by actual implementation
		//---------------------------------------------------------------------------------
		//---------------------------------------------------------------------------------

		///////////////////////////////////////////////////////////////////////
		//       Hardware Port Type Capability Functions - to be impimented in derived class
		///////////////////////////////////////////////////////////////////////

		public abstract bool CanSystemSoftwareDownload(); // true if this type of connection supports MotionPerfect System Software Download operations. Typically, anything other than direct serial connection

		public abstract bool CanMpe(); // true if this type of connection supports common byte transfer protocol

		public abstract bool CanMemory(); // true if this type of connection supports direct dual port memory access

		public abstract bool CanTextFileLoader(); // true if this type of connection supports direct Text File loader access

		public abstract bool CanTextFileLoaderNP();  // true if this type of connection supports direct Text File loader access without performing file system actions

		///////////////////////////////////////////////////////////////////////
		//       File Operation Functions - to be impimented in derived class
		///////////////////////////////////////////////////////////////////////

		protected abstract bool OpenMPE(ICommunicationsContext context);
		protected abstract bool OpenMemory(ICommunicationsContext context);
		protected abstract bool OpenTextFileLoader(ICommunicationsContext context);
		protected abstract bool OpenTextFileLoaderNP(ICommunicationsContext context);

		protected abstract void CloseMPE();
		protected abstract void CloseMemory();
		protected abstract void CloseTextFileLoader();
		protected abstract void CloseTextFileLoaderNP();

		protected abstract bool WriteMPE(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context);
		protected abstract bool WriteTextFileLoader(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context);
		protected abstract bool WriteTextFileLoaderNP(byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context);

		protected abstract bool ReadMPE(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context);
		protected abstract bool ReadTextFileLoader(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context);
		protected abstract bool ReadTextFileLoaderNP(ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context);

		public abstract bool SetPortMode(PortMode_t mode, ICommunicationsContext context);

		#endregion
		//---------------------------------------------------------------------------------
		//---------------------------------------------------------------------------------

		public bool IsAnyOpen(CommunicationsCapability_t capabilities)
		{
			return (openCapabilities & capabilities) != 0;
		}

		public bool AreAllOpen(CommunicationsCapability_t capabilities)
		{
			return (openCapabilities & capabilities) == capabilities;
		}

		/// <summary>
		/// Bumping lockCount first makes new Enter calls back off, then the spin waits out calls
		/// already inside; reversing the two steps could let a read start during the open.
		/// </summary>
		public bool Open(CommunicationsCapability_t capabilities, ICommunicationsContext context)
		{
			System.Threading.Interlocked.Increment(ref lockCount);
			try
			{
				while (System.Threading.Interlocked.Read(ref useCount) != 0)
				{
					// Just spin because we are doing an important acquire operation and we do not want other threads to get in the way
				}

				return InternalOpen(capabilities, context);
			}
			finally
			{
				System.Threading.Interlocked.Decrement(ref lockCount);
			}
		}
		
		/// <summary>
		/// Uses the same two-step handshake as Open, so no read or write is in progress while
		/// channels close.
		/// </summary>
		public void Close(CommunicationsCapability_t capabilities)
		{
			System.Threading.Interlocked.Increment(ref lockCount);
			try
			{
				while (System.Threading.Interlocked.Read(ref useCount) != 0)
				{
					// Just spin because we are doing an important acquire operation and we do not want other threads to get in the way
				}

				InternalClose(capabilities);
			}
			finally
			{
				System.Threading.Interlocked.Decrement(ref lockCount);
			}
		}

		/// <summary>
		/// Returns false without writing when an Open or Close is in progress in non-blocking mode.
		/// </summary>
		public bool Write(CommunicationsCapability_t capabilities, byte[] buffer, int offset, int length, ICommunicationsContext context)
		{
			if (!Enter())
			{
				return false;
			}
			bool success = true;
			try
			{
				success = InternalWrite(capabilities, buffer, offset, length, context);
			}
			finally
			{
				Leave();
			}
			return success;
		}

		/// <summary>
		/// Unlike Write, a read refused during Open or Close reports success with length 0, so
		/// polling callers retry rather than fail.
		/// </summary>
		public bool Read(CommunicationsCapability_t capabilities, ref byte[] buffer, ref int offset, ref int length, ICommunicationsContext context)
		{
			bool success = false;
			if (!Enter())
			{
				length = 0; // nothing returned
				return true; // not a failure to read as such
			}
			try
			{
				success = InternalRead(capabilities, ref buffer, ref offset, ref length, context);
			}
			finally
			{
				Leave();
			}
			return success;
		}

		public void AddEventHandler(JalvadorEventArgs.JalvadorEventType_t eventType, EventHandler<JalvadorEventArgs> handler)
		{
			Events.AddEventHandler(eventType, handler);
		}

		void RaiseJalvadorEvent(JalvadorEventArgs e)
		{
			if (Events != null) Events.RaiseEvent(this, e);
		}

		public void RaiseJalvadorEvent(object sender, JalvadorEventArgs e)
		{
			if (Events != null) Events.RaiseEvent(sender, e);
		}

		/// <summary>
		/// Returns true at once if any requested capability is already open, even if others in the
		/// mask are not. Capabilities open in the order mpe, text file loader, np loader, memory,
		/// and a failure skips the rest, leaving the earlier ones open.
		/// </summary>
		bool InternalOpen(CommunicationsCapability_t capabilities, ICommunicationsContext context)
		{
			if (IsAnyOpen(capabilities))
			{
				return true;
			}
			cancel = false;
			bool success = true;
			if (success && (capabilities & CommunicationsCapability_t.mpe) != 0)
			{
				if (success = OpenMPE(context))
				{
					openCapabilities |= CommunicationsCapability_t.mpe;
				}
			}
			if (success && (capabilities & CommunicationsCapability_t.text_file_loader) != 0)
			{
				if (success = OpenTextFileLoader(context))
				{
					openCapabilities |= CommunicationsCapability_t.text_file_loader;
				}
			}
			if (success && (capabilities & CommunicationsCapability_t.text_file_loader_np) != 0)
			{
				if (success = OpenTextFileLoaderNP(context))
				{
					openCapabilities |= CommunicationsCapability_t.text_file_loader_np;
				}
			}
			if (success && (capabilities & CommunicationsCapability_t.memory) != 0)
			{
				if (success = OpenMemory(context))
				{
					openCapabilities |= CommunicationsCapability_t.memory;
				}
			}
			// A failed mode change closes every capability, not only the ones this call opened.
			if (success && !SetPortMode(PortMode_t.normal, context)) // need to set the port to normal mode because opening eg. memory causes it to go to nonHandshaked mode
            {
				InternalClose(CommunicationsCapability_t.all);
				success = false;
			}
			return success;
		}

		/// <summary>
		/// Masking with openCapabilities means only open channels get their Close override called;
		/// their error bits are cleared with them.
		/// </summary>
		void InternalClose(CommunicationsCapability_t capabilities)
		{
			capabilities &= openCapabilities;
			if ((capabilities & CommunicationsCapability_t.mpe) != 0)
			{
				CloseMPE();
			}
			if ((capabilities & CommunicationsCapability_t.text_file_loader) != 0)
			{
				CloseTextFileLoader();
			}
			if ((capabilities & CommunicationsCapability_t.text_file_loader_np) != 0)
			{
				CloseTextFileLoaderNP();
			}
			if ((capabilities & CommunicationsCapability_t.memory) != 0)
			{
				CloseMemory();
			}
			openCapabilities &= ~capabilities;
			errorCapabilities &= ~capabilities;
		}

		/// <summary>
		/// Raises reconnectionStart before the reentrancy check, so a second caller raises a start
		/// event with no matching stop. That caller gets true at once and retries while the first
		/// thread reconnects.
		/// </summary>
		bool Reconnect(ICommunicationsContext context)
		{
			if (!canReconnect)
			{
				return false;
			}

			RaiseJalvadorEvent(this,new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.reconnectionStart, Properties.Resources.ErrStartReconnection));

			bool success = false;
			if (System.Threading.Interlocked.CompareExchange(ref reconnecting, 1, 0) == 1)
			{
				return true;
			}
			// Snapshot taken before closing, because InternalClose clears openCapabilities and the
			// same set must be reopened.
			CommunicationsCapability_t capabilities = openCapabilities;
			do
			{
				InternalClose(CommunicationsCapability_t.all);
				success = InternalOpen(capabilities, context);
			} while (!success && canReconnect && !cancel && !context.CancelReasons.IsForced());
			System.Threading.Interlocked.Exchange(ref reconnecting, 0);
			RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.reconnectionStop, success ? Properties.Resources.ErrReconnectionSuccessful : Properties.Resources.ErrReconnectionFailed));
			return success;
		}

		/// <summary>
		/// Splits the buffer into FIFO-sized blocks; with bufferLength 10 and currentFifoLength 4,
		/// blocks are 4, 4 and 2 bytes. A FIFO length of 0 sends nothing and still returns true.
		/// </summary>
		bool InternalWrite(CommunicationsCapability_t capabilities, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
		{
			int offset;
			bool success = true;
			for (offset = 0; success && currentFifoLength > 0 && offset < bufferLength; offset += currentFifoLength)
			{
				int blockLength = Math.Min(bufferLength - offset, currentFifoLength);        // this is the maximum length we may now write

				success = WriteBlock(capabilities, buffer, offset + bufferOffset, blockLength, context);
			}
			cancel = cancel || !success;
			return success;
		}

		/// <summary>
		/// Memory is not written here; only the mpe and the two text file loader channels are. A
		/// failed block triggers a reconnect and retries the same block.
		/// </summary>
		bool WriteBlock(CommunicationsCapability_t capabilities, byte[] buffer, int bufferOffset, int bufferLength, ICommunicationsContext context)
		{
			bool success = true;
			do
			{
				while (reconnecting != 0 && !cancel)	// we must hold off THIS thread if someone else is reconnecting
				{
					System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
				}

				// we want reads to come through if we are ACTUALLY opened, ie. AFTER we've finished reconnecting (that is what made us re-try the write)
				if ((capabilities & CommunicationsCapability_t.mpe) != 0 && IsAnyOpen(CommunicationsCapability_t.mpe))
				{
					success = WriteMPE(buffer, bufferOffset, bufferLength, context);
				}
				if (success && (capabilities & CommunicationsCapability_t.text_file_loader) != 0 && IsAnyOpen(CommunicationsCapability_t.text_file_loader))
				{
					success = WriteTextFileLoader(buffer, bufferOffset, bufferLength, context);
				}
				if (success && (capabilities & CommunicationsCapability_t.text_file_loader_np) != 0 && IsAnyOpen(CommunicationsCapability_t.text_file_loader_np))
				{
					success = WriteTextFileLoaderNP(buffer, bufferOffset, bufferLength, context);
				}
			} while (
				!success && 					// we attempted a write, but it failed AND 
				!cancel && 						// we are not currently aborting for some reason AND
				!context.CancelReasons.IsForced() &&            // we are not currently forcing a connection AND
				Reconnect(context)				// we're reconnecting successfully
			);

			if (!success)
			{
				// fail only if anything situation is permanent (as opposed to canceled)
				errorCapabilities |= capabilities;
			}
			else
			{
				// Only successful blocks are logged, so the capture holds no failed attempts.
				captureFile.CaptureRaw(ChannelDirection_t.PcToController, buffer, bufferOffset, bufferLength);

				errorCapabilities &= ~capabilities;
			}
			return success;
		}

		bool InternalRead(CommunicationsCapability_t capabilities, ref byte[] buffer, ref int bufferOffset, ref int bufferLength, ICommunicationsContext context)
		{
			// Without a channel mode the FIFO length is unset; sleeping one poll interval keeps a
			// caller's polling loop from spinning at full speed.
			if (currentFifoLength <= 0)
			{
				bufferLength = 0; // nothing returned
				Trace.Assert(false, Properties.Resources.mustSelectChannelMode);
				System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
				return true; // not a failure to read as such
			}
			bool success = true;
			do
			{
				while (reconnecting != 0 && !cancel) // we must hold off THIS thread if someone else is reconnecting
				{
					System.Threading.Thread.Sleep(context.PollTimeoutMilliSeconds);
				}

				// we want reads to come through if we are ACTUALLY opened, ie. AFTER we've finished reconnecting (that is what made us re-try the read)
				if ((capabilities & CommunicationsCapability_t.mpe) != 0 && IsAnyOpen(CommunicationsCapability_t.mpe))
				{
					success = ReadMPE(ref buffer, ref bufferOffset, ref bufferLength, context);
				}
				if (success && (capabilities & CommunicationsCapability_t.text_file_loader) != 0 && IsAnyOpen(CommunicationsCapability_t.text_file_loader))
				{
					success = ReadTextFileLoader(ref buffer, ref bufferOffset, ref bufferLength, context);
				}
				if (success && (capabilities & CommunicationsCapability_t.text_file_loader_np) != 0 && IsAnyOpen(CommunicationsCapability_t.text_file_loader_np))
				{
					success = ReadTextFileLoaderNP(ref buffer, ref bufferOffset, ref bufferLength, context);
				}
			} while (
				!success && 					// we attempted a read, but it failed AND 
				!cancel && 						// we are not currently aborting for some reason AND
				!context.CancelReasons.IsForced() &&            // we are not currently forcing a connection AND
				Reconnect(context)				// we're reconnecting successfully
			);

			if (!success)
			{
				// fail only if anything situation is permanent (as opposed to canceled)
				errorCapabilities |= capabilities;
			}
			else
			{
				captureFile.CaptureRaw(ChannelDirection_t.ControllerToPc, buffer, bufferOffset, bufferLength);

				errorCapabilities &= ~capabilities;
			}
			// A failed read also sets the shared cancel flag, which stops retry loops on other
			// threads.
			cancel = cancel || !success;

			return success;
		}

		/// <summary>
		/// Non-blocking mode returns false at once while Open or Close runs. Blocking mode polls
		/// every 10 ms. useCount is incremented before lockCount is checked and undone if an Open
		/// or Close is pending.
		/// </summary>
		bool Enter()
		{
			while (true)
			{
				System.Threading.Interlocked.Increment(ref useCount);
				if (System.Threading.Interlocked.Read(ref lockCount) == 0)
				{
					return true;
				}
				System.Threading.Interlocked.Decrement(ref useCount);
				if (!blocking_mode)
				{
					return false;
				}
				System.Threading.Thread.Sleep(10);
			}
		}

		void Leave()
		{
			System.Threading.Interlocked.Decrement(ref useCount);
		}
	}



	////////////////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////////////////
	//
	// class ErrorContext
	//
	////////////////////////////////////////////////////////////////////////////
	////////////////////////////////////////////////////////////////////////////

	public class ErrorContext
	{
		/// <summary>
		/// One controller error report; -1 in a number field and null in a name mean that part is
		/// absent.
		/// </summary>
		public class MinoLinError
		{
			public string command { get; private set; }
			public string includeProgramName { get; private set; }
			public int includeProgramLine { get; private set; }
			public int lineNumber { get; private set; }
			public int errorNumber { get; private set; }
			public long occurrences => _occurrences;
			public string errorText { get; private set; }

			private long _occurrences = 1;

			private void Initialise(string command, int lineNumber, string includeProgramName, int includeProgramLine, int errorNumber, string errorText)
			{
				this.command = command;
				this.errorNumber = errorNumber;
				this.errorText = errorText;
				this.lineNumber = lineNumber;
				this.includeProgramName = includeProgramName;
				this.includeProgramLine = includeProgramLine;
			}

			public MinoLinError(string command, int errorNumber, string errorText)
			{
				Initialise(command, -1, null, -1, errorNumber, errorText);
			}
			public MinoLinError(string command, int lineNumber, int errorNumber, string errorText)
			{
				Initialise(command, lineNumber, null, -1, errorNumber, errorText);
			}

			public MinoLinError(string command, int lineNumber, string includeProgramName, int includeProgramLine, int errorNumber, string errorText)
			{
				Initialise(command, lineNumber, includeProgramName, includeProgramLine, errorNumber, errorText);
			}

			public MinoLinError(string errorSource, string errorText)
			{
				Initialise(errorSource, -1, null, -1, -1, errorText);
			}

			public MinoLinError(string errorText)
			{
				Initialise(null, -1, null, -1, -1, errorText);
			}

			/// <summary>
			/// Counts a repeat only when every field matches; the caller only compares with the
			/// last entry, so non-adjacent repeats stay separate.
			/// </summary>
			public bool AddToOccurrences(MinoLinError minoLinError)
			{
				if (AreEquals(minoLinError))
				{
					System.Threading.Interlocked.Increment(ref _occurrences);
					return true;
				}
				return false;
			}

			private bool AreEquals(MinoLinError minoLinError)
			{
				if (minoLinError == null)
				{
					return false;
				}
				return command == minoLinError.command &&
						errorNumber == minoLinError.errorNumber &&
							errorText == minoLinError.errorText &&
								lineNumber == minoLinError.lineNumber &&
									includeProgramName == minoLinError.includeProgramName &&
										includeProgramLine == minoLinError.includeProgramLine;
			}
		}

		private object _lockMinoLinErrorList = new object();
		private System.Collections.Generic.List<MinoLinError> _MinoLinErrorList;
		public System.Collections.Generic.List<MinoLinError> MinoLinErrorList
		{
			get
			{
				lock (_lockMinoLinErrorList)
				{
					if (_MinoLinErrorList == null)
						_MinoLinErrorList = new System.Collections.Generic.List<MinoLinError>();
					return _MinoLinErrorList;
				}
			}
		}

		/// <summary>
		/// One line per error; repeated errors are wrapped as "(text - (3))". The format is chosen
		/// by which fields are present: no command, then no error number, then no line number.
		/// </summary>
		public string ErrorString
		{
			get
			{
				lock (_lockMinoLinErrorList)
				{
					System.Collections.Generic.List<MinoLinError> minoLinErrorList = _MinoLinErrorList;
					if (minoLinErrorList == null || minoLinErrorList.Count == 0)
					{
						return string.Empty;
					}
					System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
					foreach (MinoLinError minoLinError in minoLinErrorList)
					{
						if (stringBuilder.Length > 0)
							stringBuilder.Append("\r\n");
						if (minoLinError.occurrences > 1)
							stringBuilder.Append("(");
						if (minoLinError.command == null)
							stringBuilder.Append(minoLinError.errorText);
						else if (minoLinError.errorNumber == -1)
							stringBuilder.Append(string.Format(Properties.Resources.Err_0_1_, minoLinError.command, minoLinError.errorText));
						else if (minoLinError.lineNumber == -1)
							stringBuilder.Append(string.Format(Properties.Resources.Err_0_ErrorNumber_1_ErrorMessage_2_, minoLinError.command, minoLinError.errorNumber, minoLinError.errorText));
						else
							stringBuilder.Append(string.Format(Properties.Resources.Err_0_ErrorNumber_1_Line_2_ErrorMessage_3_, minoLinError.command, minoLinError.errorNumber, minoLinError.lineNumber, minoLinError.errorText));
						if (minoLinError.occurrences > 1)
							stringBuilder.Append(" - (").Append(minoLinError.occurrences).Append("))");
					}
					return stringBuilder.ToString();
				}
			}
		}

		/// <summary>
		/// Meant for a single error; with several, debug builds assert and release builds return
		/// the first.
		/// </summary>
		public int ErrorNumber
		{
			get
			{
				lock (_lockMinoLinErrorList)
				{
					System.Collections.Generic.List<MinoLinError> minoLinErrorList = _MinoLinErrorList;
					if (minoLinErrorList == null || minoLinErrorList.Count == 0)
					{
						return 0;
					}
					else
					{
						System.Diagnostics.Debug.Assert(minoLinErrorList.Count == 1);
						return minoLinErrorList[0].errorNumber;
					}
				}
			}
		}

		/// <summary>
		/// Returns null, not an empty array, when there are no errors.
		/// </summary>
		public int[] ErrorNumbers
		{
			get
			{
				lock (_lockMinoLinErrorList)
				{
					System.Collections.Generic.List<MinoLinError> minoLinErrorList = _MinoLinErrorList;
					if (minoLinErrorList == null || minoLinErrorList.Count == 0)
					{
						return null;
					}
					else
					{
						int[] errorNumbers = new int[minoLinErrorList.Count];
						for (int i = 0; i < minoLinErrorList.Count; i++)
							errorNumbers[i] = minoLinErrorList[i].errorNumber;
						return errorNumbers;
					}
				}
			}
		}

		public void Add(MinoLinError error)
		{
			lock (_lockMinoLinErrorList)
			{
				if (MinoLinErrorList.Count == 0 || !MinoLinErrorList[MinoLinErrorList.Count - 1].AddToOccurrences(error))
					MinoLinErrorList.Add(error);
			}
		}

		/// <summary>
		/// Drops the list; the next MinoLinErrorList read creates a new one, so references taken
		/// earlier keep the old entries.
		/// </summary>
		public void Clear()
		{
			lock (_lockMinoLinErrorList)
			{
				_MinoLinErrorList = null;
			}
		}
	}
}
