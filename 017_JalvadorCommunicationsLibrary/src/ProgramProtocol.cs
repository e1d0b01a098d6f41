/*
 * Moves programs between local files and a remote controller, and checks stored programs against
 * local files by CRC. ProgramLoad and ProgramSave take a static lock without waiting, so only one
 * load or save runs at a time across all instances, and a busy lock makes them return false at
 * once. In the fast load path a background thread reads reply characters into the shared volatile
 * runFlags and exitFlags, while the calling thread sends each file as a framed, CRC-checked stream
 * and polls those flags for start and acknowledge. The slow paths and saving use the command queue
 * only. Every path sets done only when no other exit flag was raised, and AnalyzeExitStatus turns
 * the final flags into a single message.
 */
using System;
using System.IO;
using System.Linq;

namespace Jalvador.CommunicationsLibrary
{
    public partial class ProgramProtocol
    {
        public ProgramProtocol(CommandQueue commandQueue, MpeProtocol mpeProtocol, HardwareInterface port)
        {
            this.port = port;
            this.mpeProtocol = mpeProtocol;
            this.commandQueue = commandQueue;
        }

        /// <summary>
        /// Returns true only when the transfer ends with the done flag and the follow-up EDPROG
        /// commit also succeeds. It returns false without doing anything when another load or save
        /// holds the lock. With a null or empty list nothing is transferred: newAll sends NEW ALL
        /// and returns its result, otherwise the call returns true.
        /// </summary>
        public bool ProgramLoad(
            System.Collections.Generic.IEnumerable<ProgramEntry> programList,
            PROJECT_ENCRYPTION.KeyType_t keyType,
            string key,
            bool newAll,
            ProgramTransferType_t programTransferType,
            ICommunicationsContext context)
        {
            bool success = false;
            // TryEnter does not wait. Because protocolLock is static, a load or save running on
            // any ProgramProtocol instance makes this call skip straight to returning false.
            if (System.Threading.Monitor.TryEnter(protocolLock))
            {
                try
                {
                    // Emptiness is tested by starting an enumeration. The list is enumerated again
                    // further on, so it must give the same entries each time it is enumerated.
                    bool empty = programList == null || !programList.GetEnumerator().MoveNext();
                    if (!empty)
                    {
                        exitFlags = 0;
                        // deleteAll is read later by the transmit code. The fast path sends one
                        // clear command before the first file. The slow path runs NEW ALL once and
                        // then skips the per-program NEW.
                        runFlags = newAll ? ProgramRunFlags_t.deleteAll : 0;
                        start = DateTime.Now;

                        // Resets the shared receive buffer and its offset before the receive
                        // thread starts, so it begins with an empty buffer and reads fresh data
                        // from the channel.
                        programReceiveOffset = 0;
                        programReceiveBuffer = "";

                        port.cancel = false;
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));

                        // Any key type other than NoKey needs a non-empty key that the controller
                        // accepts. A failure sets commandError, which skips the whole transfer
                        // below and leads to a failed result and an error message.
                        if (keyType != PROJECT_ENCRYPTION.KeyType_t.NoKey)
                        {
                            if (key == null || key.Length == 0)
                            {
                                exitFlags = ProgramExitFlags_t.commandError;
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorSettingProjectKey));
                            }
                            else if (!PROJECT_ENCRYPTION.ExecuteSetDecryptionKey(commandQueue, keyType, key, context))
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, context.Error.ErrorString));

                                exitFlags = ProgramExitFlags_t.commandError;
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorSettingProjectKey));
                            }
                        }

                        // The transfer is only attempted when no error was set while applying the
                        // key.
                        if ((exitFlags & ProgramExitFlags_t.commandError) == 0)
                        {
                            switch (programTransferType)
                            {
                                case ProgramTransferType_t.fast:
                                case ProgramTransferType_t.fastWithStorage:
                                    // enableForceACK is static, so turning it off affects every
                                    // MpeProtocol user until it is set back to true after the fast
                                    // transfer.
                                    MpeProtocol.enableForceACK = false;
                                    // With channel mode on, one LOAD_PROJECT call in
                                    // channelMinusOneEraseFirst mode prepares the device.
                                    // Otherwise NEW ALL is sent first, whatever the value of
                                    // newAll, and then LOAD_PROJECT in dedicatedChannel mode. Any
                                    // failure sets commandError, so the threads below are not
                                    // started.
                                    if (mpeProtocol.channelMode == ChannelMode_t.on)
                                    {
                                        if (LOAD_PROJECT.Execute(commandQueue, LOAD_PROJECT.LoadProjectMode_t.channelMinusOneEraseFirst, context))
                                        {
                                            // nothing to do
                                        }
                                        else
                                        {
                                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorExecutingCommandLOAD_PROJECT));

                                            exitFlags = ProgramExitFlags_t.commandError;
                                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorSendingLOAD_PROJECTCommand));
                                        }
                                    }
                                    else
                                    {
                                        if (NEW.Execute(commandQueue, "ALL", context))
                                        {
                                            if (LOAD_PROJECT.Execute(commandQueue, LOAD_PROJECT.LoadProjectMode_t.dedicatedChannel, context))
                                            {
                                                // nothing to do
                                            }
                                            else
                                            {
                                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorExecutingCommandLOAD_PROJECT));

                                                exitFlags = ProgramExitFlags_t.commandError;
                                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorSendingLOAD_PROJECTCommand));
                                            }
                                        }
                                        else
                                        {
                                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorExecutingCommandLOAD_PROJECT));

                                            exitFlags = ProgramExitFlags_t.commandError;
                                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorSendingLOAD_PROJECTCommand));
                                        }

                                    }
                                    if ((exitFlags & ProgramExitFlags_t.commandError) == 0)
                                    {
                                        // The receiver starts before anything is sent so that it
                                        // can see the start character the transmit side waits for.
                                        // Transmission runs on the calling thread. Join returns
                                        // only once the receive loop sees a non-zero exitFlags:
                                        // done from the transmitter, or userAbort,
                                        // communicationsError or remoteFileError from the
                                        // receiver.
                                        System.Threading.Thread receiveThread = new System.Threading.Thread(LoadReceiveThreadFast)
                                        {
                                            IsBackground = true
                                        };
                                        receiveThread.Start(context);
                                        LoadTransmitThreadFast(programTransferType, programList, context);
                                        receiveThread.Join();
                                    }
                                    MpeProtocol.enableForceACK = true;
                                    break;
                                // The slow types send commands through the command queue and get
                                // their replies from it, so no receive thread is needed.
                                case ProgramTransferType_t.slowEdProg1:
                                case ProgramTransferType_t.slowEdProg:
                                    LoadTransmitThreadSlow(programList, programTransferType, context);
                                    break;
                            }
                        }

                        // Commit is only attempted after a transfer that ended with the done flag.
                        // Its result becomes the return value.
                        success = (exitFlags & ProgramExitFlags_t.done) != 0;
                        if (success)
                            success = EDPROG.ExecuteCommit(commandQueue, context);

                        // Reports the outcome as a message even when the transfer failed or was
                        // never started.
                        AnalyzeExitStatus(context);

                        port.cancel = false;
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
                    }
                    else
                    {
                        if (newAll)
                            success = NEW.Execute(commandQueue, "ALL", context);
                        else
                            success = true;
                    }
                }
                finally
                {
                    System.Threading.Monitor.Exit(protocolLock);
                }
            }
            return success;
        }

        /// <summary>
        /// Reads each listed program from the device into its local file. The result is true only
        /// if the lock was free and the save ended with the done flag. exitFlags is read after the
        /// lock has been released.
        /// </summary>
        public bool ProgramSave(
            System.Collections.Generic.IEnumerable<ProgramEntry> programList,
            ProgramTransferType_t programTransferType,
            ICommunicationsContext context)
        {
            bool success = false;
            if (System.Threading.Monitor.TryEnter(protocolLock))
            {
                try
                {
                    exitFlags = 0;
                    start = DateTime.Now;
                    port.cancel = false;
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));

                    // success only marks that the save routine returned. The real outcome comes
                    // from the done check after the lock is released.
                    SaveTransmitThread(programList, programTransferType, context);
                    success = true;

                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
                    AnalyzeExitStatus(context);
                    port.cancel = false;
                }
                finally
                {
                    System.Threading.Monitor.Exit(protocolLock);
                }
            }
            success = success && (exitFlags & ProgramExitFlags_t.done) != 0;
            return success;
        }

        /// <summary>
        /// Asks the device for one program's checksum. Both fast types are mapped to slowEdProg1,
        /// so the request always goes through EDPROG. slowEdProg first SELECTs the program and then
        /// asks for the checksum of the selected program, while slowEdProg1 passes the name with
        /// the request. On any failure crc is 0 and an error is added to context.
        /// </summary>
        public bool GetProgramCRC(string programName, ProgramTransferType_t programTransferType, out ushort crc, ICommunicationsContext context)
        {
            if (programTransferType == ProgramTransferType_t.fast || programTransferType == ProgramTransferType_t.fastWithStorage)
                programTransferType = ProgramTransferType_t.slowEdProg1;
            string hex = string.Empty;
            if (
                    (programTransferType == ProgramTransferType_t.slowEdProg && (!SELECT.Execute(commandQueue, programName, context) || !EDPROG.ExecuteGetProgramChecksum(commandQueue, out hex, context)))
                    ||
                    (programTransferType == ProgramTransferType_t.slowEdProg1 && !EDPROG.ExecuteGetProgramChecksum(commandQueue, programName, out hex, context))
                )
            {
                crc = 0;
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorGettingProgramChecksum));
                return false;
            }
            try
            {
                // ushort.Parse reads the reply as a decimal integer in the current culture. Text
                // that is not a number, or a value outside 0 to 65535, throws and is reported
                // through context.Error as a failure.
                crc = ushort.Parse(hex);
            }
            catch (Exception ex)
            {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                crc = 0;
                return false;
            }

            return true;
        }

        public bool GetProgramCRC(ProgramEntry programEntry, ProgramTransferType_t programTransferType, out ushort crc, ICommunicationsContext context)
        {
            // Only a fastWithStorage entry stored on the SD card asks for a file CRC16 through
            // FILE. Because the storage is SD card in this branch, the conditional sends the file
            // name part of fileName rather than the program name. All other entries go to the
            // name-based overload.
            if (programTransferType == ProgramTransferType_t.fastWithStorage && programEntry.programStorage == ProgramStorage_t.sdcardStorage)
            {
                if (!FILE.ExecuteCRC16(commandQueue, programEntry.programStorage == ProgramStorage_t.internalStorage ? programEntry.programName : Path.GetFileName(programEntry.fileName), out crc, context))
                {
                    crc = 0;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorGettingFileChecksum));
                    return false;
                }
            }
            else if (!GetProgramCRC(programEntry.programName, programTransferType, out crc, context) )
                return false;

            return true;
        }

        /// <summary>
        /// Compares the device's CRC of each program with a CRC worked out from the local file and
        /// sets each entry's success. It does not take protocolLock. A failure on one program is
        /// recorded in exitFlags and checking moves on to the next program. Only fast is mapped to
        /// slowEdProg1 here, so fastWithStorage entries keep their own path in GetProgramCRC.
        /// </summary>
        public bool ProgramCheck(System.Collections.Generic.IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            Channel_t channel = mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channelMinus1 : Channel_t.channelDefault;
            System.IO.StreamReader fileReader;

            if (programTransferType == ProgramTransferType_t.fast)
                programTransferType = ProgramTransferType_t.slowEdProg1;

            exitFlags = 0;
            runFlags = 0;
            start = DateTime.Now;
            port.cancel = false;

            foreach (ProgramEntry program in programList)
            {
                if (port.cancel)
                    break;
                if (context.Cancel)
                    break;

                currentFileName = program.fileName;

                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrChecking_0_, Path.GetFileName(currentFileName)))); port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));
                // success is reset before each check, so an entry is true only when this check
                // matched.
                program.success = false;
                ushort fileCRC = 0;

                if (!GetProgramCRC(program, programTransferType, out fileCRC, context))
                {
                    // The error flag is added with OR and checking goes on with the next program.
                    // Because the flag is now non-zero, done is not set at the end.
                    exitFlags |= ProgramExitFlags_t.commandError;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorGettingCRC));
                    continue;
                }
                ushort programCRC;
                // Encrypted types are not hashed locally. The expected CRC is the fileCRC given
                // when the entry was built, which is 0 for constructors that do not take one.
                if (program.programType == ProgramType_t.encryptedBasic ||
                   program.programType == ProgramType_t.encryptedBasicLibrary ||
                   program.programType == ProgramType_t.encryptedRealtimeBasicLibrary ||
                   program.programType == ProgramType_t.encryptedIECProgram)
                {
                    programCRC = program.fileCRC;
                }
                else
                {
                    try
                    {
                        fileReader = new StreamReader(program.fileName, CommunicationsPort.GetEncoding());
                    }
                    catch (Exception ex)
                    {
                        // The flag is assigned rather than ORed, so flags set earlier are replaced
                        // and the final message reports a local file error for currentFileName.
                        exitFlags = ProgramExitFlags_t.localFileError;
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                        continue;
                    }

                    // Hashes the file with the same transfer encoding the fast load would use:
                    // text lines, raw character blocks, or raw bytes.
                    communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);
                    byte[] checksum = null;

                    // Only the value returned by the last ComputeHash call is kept as the file's
                    // CRC.
                    CRC16 crc16 = new CRC16(CRC16.DefaultPolynomial);
                    switch (communicationsTransferType)
                    {
                        case communicationsTransferType_t.line_by_line:
                            {
                                crc16.Initialize();
                                String readText;
                                // Each line is hashed without its line ending, followed by this
                                // one-byte array.
                                var eotChar = new byte[] { 0x0AA };
                                while ((readText = fileReader.ReadLine()) != null)
                                {
                                    if (port.cancel || context.Cancel) break;
                                    checksum = crc16.ComputeHash(readText);
                                    checksum = crc16.ComputeHash(eotChar);
                                    // Progress is 100 × Position / Length of the underlying
                                    // stream. StreamReader reads ahead into a buffer, so the value
                                    // moves in buffer-sized steps. For example, position 2500 in a
                                    // 10000-byte file gives 25. An empty file never enters the
                                    // loop, so the division never runs with a zero length.
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                }
                            }
                            break;
                        case communicationsTransferType_t.direct_block:
                            {
                                int n;
                                int max_size = 200;
                                char[] dawnloadBuffer = new char[max_size];
                                // Reads up to 200 characters at a time. n is the count actually
                                // read, so a short final block is hashed only up to n.
                                while ((n = fileReader.ReadBlock(dawnloadBuffer, 0, max_size)) > 0)
                                {
                                    if (port.cancel || context.Cancel) break;
                                    checksum = crc16.ComputeHash(dawnloadBuffer, 0, n);
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                }
                            }
                            break;
                        case communicationsTransferType_t.encode64_block:
                            {
                                // No text has been read through fileReader yet, so the binary
                                // reader starts at the beginning of the file and hashes its raw
                                // bytes in 150-byte blocks.
                                using (BinaryReader binaryReader = new BinaryReader(fileReader.BaseStream))
                                {
                                    int block_size = 150;

                                    byte[] downLoadBuffer;
                                    while ((downLoadBuffer = binaryReader.ReadBytes(block_size)).Length > 0)
                                    {
                                        if (port.cancel || context.Cancel) break;

                                        checksum = crc16.ComputeHash(downLoadBuffer);
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                    }
                                }
                            }
                            break;
                    }

                    fileReader.Close();
                    fileReader.Dispose();

                    // The first two bytes of the last hash become the CRC, in the byte order
                    // BitConverter uses on this machine. With an empty file, or a cancel before
                    // the first block, checksum stays null and the CRC is 0.
                    programCRC = (checksum == null) ? (ushort)0 : BitConverter.ToUInt16(checksum, 0);
                }

                if (programCRC == fileCRC)
                {
                    program.success = true;
                }
            }

            // done is set only when no program raised a flag, so a single failure anywhere makes
            // the check return false, even though entries that matched keep success true.
            if (exitFlags == 0) exitFlags = ProgramExitFlags_t.done;

            AnalyzeExitStatus(context);

            return (exitFlags & ProgramExitFlags_t.done) != 0;
        }

        const int controllerReceiveBuffer = 127;

        /// <summary>
        /// Receive loop of the fast load. It runs on a background thread and gets the context as
        /// the thread start argument. It takes reply characters one at a time from
        /// programReceiveBuffer and refills the buffer when the offset reaches its end. Until 0x05
        /// arrives every other character is ignored. After that each character is treated as a
        /// status code. The loop ends only when exitFlags becomes non-zero.
        /// </summary>
        void LoadReceiveThreadFast(Object obj)
        {
            var context = obj as ICommunicationsContext;

            Channel_t channel = mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channelMinus1 : Channel_t.channelDefault;

            while (exitFlags == 0)
            {
                // Cancellation is checked only when the buffer is used up, so characters already
                // received are still processed first.
                if (programReceiveOffset >= programReceiveBuffer.Length)
                {
                    if (port.cancel || context.Cancel)
                    {
                        exitFlags = ProgramExitFlags_t.userAbort;
                        continue;
                    }

                    programReceiveBuffer = "";
                    // A failed read ends both loops through communicationsError. An empty read
                    // sleeps for 1 ms and polls again.
                    if (!mpeProtocol.Read(channel, ref programReceiveBuffer, context))
                    {
                        exitFlags = ProgramExitFlags_t.communicationsError;
                        continue;
                    }

                    if (programReceiveBuffer.Length == 0)
                    {
                        System.Threading.Thread.Sleep(1);
                        continue;
                    }

                    programReceiveOffset = 0;
                }

                char c = programReceiveBuffer[programReceiveOffset++];

                // Once start is set, 0x06 sets acknowledge, which the transmitter waits for. 0x15
                // sets remoteFileError in exitFlags and so ends both loops. The other codes only
                // set remote error bits in runFlags, which AnalyzeExitStatus reports later.
                // Unknown characters are dropped.
                if ((runFlags & ProgramRunFlags_t.start) != 0)
                {
                    if (0x15 == c)
                    {
                        exitFlags |= ProgramExitFlags_t.remoteFileError;
                    }
                    else if (0x06 == c)
                    {
                        runFlags |= ProgramRunFlags_t.acknowledge;
                    }
                    else if (0x07 == c)
                    {
                        runFlags |= ProgramRunFlags_t.remoteOutOfMemoryError;
                    }
                    else if (0x08 == c)
                    {
                        runFlags |= ProgramRunFlags_t.remoteTimeoutError;
                    }
                    else if (0x09 == c)
                    {
                        runFlags |= ProgramRunFlags_t.remoteLineTooLongError;
                    }
                    else if (0x0B == c)
                    {
                        runFlags |= ProgramRunFlags_t.remoteCannotCreateFileError;
                    }
                    else if (0x0C == c)
                    {
                        runFlags |= ProgramRunFlags_t.remoteCannotLockFileError;
                    }
                    continue;
                }

                // 0x05 sets start, which releases the transmitter's first wait.
                if (0x05 == c)
                {
                    runFlags |= ProgramRunFlags_t.start;
                }
            }
        }

        /// <summary>
        /// Packs bits with the lowest first into 6-bit groups and writes each group as the
        /// character 0x20 + value, so every output character falls between 0x20 and 0x5F. It
        /// returns the number of characters written: one 8-bit byte gives 2 characters, 2 bytes
        /// give 3, and 3 bytes give 4. dst is replaced only when it is shorter than ceil(n/3)×4, so
        /// callers must use the returned length and not dst.Length.
        /// </summary>
        int encode64(ref char[] dst, byte[] src, bool reverse_output)
        {
            int required_dstLength = ((src.Length + 2) / 3) * 4;
            if (dst == null || dst.Count() < required_dstLength)
                dst = new char[required_dstLength];

            int s = 0, len = 0, accLength = 0;
            Int16 acc = 0;
            // The loop goes on while input bytes remain or buffered bits are left. Each pass emits
            // one character and uses 6 bits, so accLength can end negative once the input runs
            // out.
            for (; s < src.Length || accLength > 0; accLength -= 6)
            {
                // A byte is loaded only when fewer than 6 bits are buffered. This keeps at most 13
                // bits in acc, which fits in a positive Int16.
                if (accLength < 6 && s < src.Length)
                {
                    acc |= (Int16)((Int16)src[s] << accLength);
                    ++s;
                    accLength += 8;
                }
                dst[len] = (char)(0x20 + (acc & 0x3F));
                acc >>= 6;
                ++len;
            }
            // CRCs are sent reversed, with the character holding the highest bits first. Data
            // blocks are sent in order.
            if (reverse_output)
                Array.Reverse(dst, 0, len);

            return len;
        }

        /// <summary>
        /// Chooses how a program's content is read and sent. The three encrypted Basic kinds are
        /// sent as raw characters. Encrypted IEC and all binary-like kinds use encode64 blocks. Any
        /// other type uses encode64 only for a fastWithStorage transfer to the SD card, and
        /// line-by-line text otherwise. The type checks come first, so they win over the storage
        /// rule.
        /// </summary>
        communicationsTransferType_t GetCommunicationsTransferType(ProgramTransferType_t programTransferType, ProgramEntry program)
        {
            communicationsTransferType_t communicationsTransferType = communicationsTransferType_t.line_by_line;
            if (program.programType == ProgramType_t.encryptedBasic) communicationsTransferType = communicationsTransferType_t.direct_block;
            else if (program.programType == ProgramType_t.encryptedBasicLibrary) communicationsTransferType = communicationsTransferType_t.direct_block;
            else if (program.programType == ProgramType_t.encryptedRealtimeBasicLibrary) communicationsTransferType = communicationsTransferType_t.direct_block;
            else if (program.programType == ProgramType_t.encryptedIECProgram) communicationsTransferType = communicationsTransferType_t.encode64_block;

            else if (program.programType == ProgramType_t.binary) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.hmiDesign) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.hmiLibrary) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.iecProgram) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.iecLibrary) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.tempFile) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.project) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.recipe) communicationsTransferType = communicationsTransferType_t.encode64_block;
            else if (program.programType == ProgramType_t.alarms) communicationsTransferType = communicationsTransferType_t.encode64_block;

            else if ((programTransferType == ProgramTransferType_t.fastWithStorage) &&
                (program.programStorage == ProgramStorage_t.sdcardStorage)) communicationsTransferType = communicationsTransferType_t.encode64_block;

            return communicationsTransferType;
        }

        /// <summary>
        /// Transmit side of the fast load, run on the caller's thread while LoadReceiveThreadFast
        /// parses replies. Each program is sent as a header frame and then a body, and the
        /// transmitter waits for the receiver to set acknowledge after each. A trailer holding the
        /// CRC of the body follows, and 0x04 ends the whole batch.
        /// </summary>
        void LoadTransmitThreadFast(ProgramTransferType_t programTransferType, System.Collections.Generic.IEnumerable<ProgramEntry> programList, ICommunicationsContext context)
        {
            Channel_t channel = mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channelMinus1 : Channel_t.channelDefault;

            CRC16 crc16 = new CRC16(CRC16.DefaultPolynomial);

            // Polls every millisecond until the receiver has seen the start character or an exit
            // flag or cancel appears.
            while (((runFlags & ProgramRunFlags_t.start) == 0) && (exitFlags == 0) && !context.Cancel && !port.cancel)
            {
                System.Threading.Thread.Sleep(1);
            }

            // Without start nothing is sent and done is never set, so ProgramLoad reports failure.
            if ((runFlags & ProgramRunFlags_t.start) == 0)
                return;

            // writeLock is held for the whole batch so that no other writer can put data between
            // the frames of this transfer.
            lock (mpeProtocol.writeLock)
            {
                if ((runFlags & ProgramRunFlags_t.deleteAll) != 0)
                    mpeProtocol.Write(channel, "\x08", context);

                foreach (ProgramEntry program in programList)
                {
                    if (exitFlags != 0 || port.cancel) break;
                    if (context.Cancel)
                        break;

                    currentFileName = program.fileName;

                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrLoading_0_, Path.GetFileName(currentFileName))));
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

                    communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);

                    try
                    {
                        using (StreamReader fileReader = new StreamReader(program.fileName, CommunicationsPort.GetEncoding()))
                        {
                            // acknowledge is cleared before each frame so that an acknowledge left
                            // from an earlier step cannot be taken as the reply to this one.
                            runFlags &= ~(ProgramRunFlags_t.acknowledge);
                            String command;
                            // For fast the header is the name, 0x1C and the numeric type. For
                            // example, a name PROG with a type whose value is 3 gives PROG, 0x1C,
                            // 3. fastWithStorage adds 0x1D and then the download and storage
                            // values as decimal numbers written next to each other.
                            if (programTransferType == ProgramTransferType_t.fast)
                                command = string.Format("{0}{1}{2}", program.programName, (char)0x1C, (int)program.programType);
                            else
                                command = string.Format("{0}{1}{2}{3}{4}{5}", program.programName, (char)0x1C, (int)program.programType, (char)0x1D, (int)program.programDownload, (int)program.programStorage);

                            crc16.Initialize();
                            char[] encodedCRC = null;
                            // The header CRC covers only the command text. It is sent
                            // reversed-encoded between 0x03 and the closing 0x02 after the 0x01
                            // opener, so a 2-byte CRC adds 3 characters.
                            int encodedCRCLength = encode64(ref encodedCRC, crc16.ComputeHash(command), true);
                            mpeProtocol.Write(channel, string.Format("{0}{1}{2}{3}{4}", (char)0x01, command, (char)0x03, new string(encodedCRC, 0, encodedCRCLength), (char)0x02), context);

                            while (((runFlags & ProgramRunFlags_t.acknowledge) == 0) && (exitFlags == 0) && !context.Cancel && !port.cancel)
                            {
                                System.Threading.Thread.Sleep(1);
                            }

                            // The wait can only end without acknowledge on an exit flag or a
                            // cancel. The next pass of the loop then breaks, and this program's
                            // success is not set.
                            if ((runFlags & ProgramRunFlags_t.acknowledge) == 0)
                                continue;

                            crc16.Initialize();
                            // Resets the CRC and gives checksum a value before the body is sent,
                            // so an empty file still has a CRC for the trailer.
                            byte[] checksum = crc16.ComputeHash("");
                            String buffer;
                            switch (communicationsTransferType)
                            {
                                case communicationsTransferType_t.line_by_line:
                                    while ((buffer = fileReader.ReadLine()) != null)
                                    {
                                        if (exitFlags != 0 || port.cancel) break;
                                        if (context.Cancel)
                                            break;
                                        // Every line is sent with a carriage return, whatever line
                                        // ending the file used, and the CRC includes that
                                        // character.
                                        buffer += "\r";
                                        checksum = crc16.ComputeHash(buffer);
                                        mpeProtocol.Write(channel, buffer, context);

                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                    }
                                    break;
                                case communicationsTransferType_t.encode64_block:
                                    {
                                        using (BinaryReader binaryReader = new BinaryReader(fileReader.BaseStream))
                                        {
                                            char[] encodedBuffer = new char[4];

                                            if (communicationsTransferType == communicationsTransferType_t.encode64_block)
                                            {   // first 4 char is size of the file
                                                // The file length goes first as four 6-bit
                                                // characters, lowest bits first, each plus 0x20.
                                                // This holds lengths up to 2^24 − 1 bytes. For
                                                // example, 1000 bytes = 15×64 + 40 gives 0x48, 0x2F,
                                                // 0x20, 0x20.
                                                encodedBuffer[0] = (char)((binaryReader.BaseStream.Length & 0x3F) + 0x20);
                                                encodedBuffer[1] = (char)(((binaryReader.BaseStream.Length >> 6) & 0x3F) + 0x20);
                                                encodedBuffer[2] = (char)(((binaryReader.BaseStream.Length >> 12) & 0x3F) + 0x20);
                                                encodedBuffer[3] = (char)(((binaryReader.BaseStream.Length >> 18) & 0x3F) + 0x20);
                                                mpeProtocol.Write(channel, encodedBuffer, 4, context);
                                            }

                                            // 150 bytes encode to exactly 200 characters. Because
                                            // 150 is a multiple of 3, no bits carry across a block
                                            // boundary, so blocks can be encoded separately. Only
                                            // the last block may be shorter.
                                            int block_size = 150;
                                            byte[] downLoadBuffer;
                                            while ((downLoadBuffer = binaryReader.ReadBytes(block_size)).Length > 0)
                                            {
                                                if (exitFlags != 0 || port.cancel)
                                                    break;
                                                if (context.Cancel)
                                                    break;

                                                checksum = crc16.ComputeHash(downLoadBuffer);

                                                int encodedLenght = encode64(ref encodedBuffer, downLoadBuffer, false);
                                                mpeProtocol.Write(channel, encodedBuffer, encodedLenght, context);

                                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                            }
                                        }
                                    }
                                    break;
                                case communicationsTransferType_t.direct_block:
                                    {
                                        int n;
                                        // Raw characters are sent 16 at a time, and only the n
                                        // characters read are hashed and written.
                                        int max_size = 16;
                                        char[] dawnloadBuffer = new char[max_size];
                                        while ((n = fileReader.ReadBlock(dawnloadBuffer, 0, max_size)) > 0)
                                        {
                                            if (exitFlags != 0 || port.cancel)
                                                break;
                                            if (context.Cancel)
                                                break;
                                            checksum = crc16.ComputeHash(dawnloadBuffer, 0, n);
                                            mpeProtocol.Write(channel, dawnloadBuffer, n, context);

                                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                                        }
                                    }
                                    break;
                            }

                            fileReader.Close();

                            // The trailer carries the CRC of the body only, since the CRC was
                            // reset after the header. acknowledge is cleared before sending so
                            // that the wait below sees the reply to this trailer.
                            encodedCRCLength = encode64(ref encodedCRC, checksum, true);
                            runFlags &= ~(ProgramRunFlags_t.acknowledge);
                            mpeProtocol.Write(channel, string.Format("{0}{1}", (char)0x03, new string(encodedCRC, 0, encodedCRCLength)), context);

                            while (((runFlags & ProgramRunFlags_t.acknowledge) == 0) && (exitFlags == 0) && !context.Cancel && !port.cancel)
                            {
                                System.Threading.Thread.Sleep(1);
                            }

                            // A program counts as loaded only if the trailer was acknowledged.
                            program.success = (runFlags & ProgramRunFlags_t.acknowledge) != 0;
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A file open or read error replaces exitFlags with localFileError, so the
                        // next pass of the loop breaks. The batch terminator is still sent below.
                        exitFlags = ProgramExitFlags_t.localFileError;
                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                        continue;
                    }
                }

                // The terminator is sent once after the loop, also when the loop ended early
                // through an error or a cancel.
                mpeProtocol.Write(channel, string.Format("{0}", (char)0x04), context);

                // done ends the receive thread's loop as well, which lets ProgramLoad's Join
                // return.
                if (exitFlags == 0 && !context.Cancel && !port.cancel)
                    exitFlags |= ProgramExitFlags_t.done;
            }
        }

        void LoadTransmitThreadSlow(System.Collections.Generic.IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            Channel_t channel = mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channelMinus1 : Channel_t.channelDefault;
            System.IO.StreamReader fileReader;

            // With deleteAll, NEW ALL runs once before any program. If it fails, commandError
            // stops the loop before the first file is opened.
            if ((runFlags & ProgramRunFlags_t.deleteAll) != 0 && !NEW.Execute(commandQueue, "ALL", context))
            {
                exitFlags |= ProgramExitFlags_t.commandError;
            }

            foreach (ProgramEntry program in programList)
            {
                if (exitFlags != 0 || port.cancel)
                    break;

                if (context.Cancel)
                    break;

                currentFileName = program.fileName;

                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrLoading_0_, System.IO.Path.GetFileName(currentFileName))));
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

                try
                {
                    fileReader = new System.IO.StreamReader(program.fileName, CommunicationsPort.GetEncoding());
                }
                catch (Exception ex)
                {
                    exitFlags = ProgramExitFlags_t.localFileError;
                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                    continue;
                }

                if (!SELECT.Execute(commandQueue, program.programName, context))
                {
                    exitFlags |= ProgramExitFlags_t.commandError;
                    continue;
                }

                // When deleteAll is set, every program was already cleared by NEW ALL, so the
                // per-program NEW and the second SELECT are skipped.
                if ((runFlags & ProgramRunFlags_t.deleteAll) == 0)
                {
                    if (!NEW.Execute(commandQueue, program.programName, context))
                    {
                        exitFlags |= ProgramExitFlags_t.commandError;
                        continue;
                    }
                    if (!SELECT.Execute(commandQueue, program.programName, program.programType, context))
                    {
                        exitFlags |= ProgramExitFlags_t.commandError;
                        continue;
                    }
                }

                String line;
                int lineIndex = 0;
                while ((line = fileReader.ReadLine()) != null)
                {
                    if (exitFlags != 0 || port.cancel) break;
                    if (context.Cancel)
                        break;

                    String result;
                    bool success = false;

                    if (lineIndex == 0)
                    {
                        // slowEdProg works on the SELECTed program, while slowEdProg1 passes the
                        // program name with each line.
                        if (programTransferType == ProgramTransferType_t.slowEdProg)
                            success = EDPROG.ExecuteReplaceLine(commandQueue, lineIndex, line, out result, context);
                        else
                            success = EDPROG.ExecuteReplaceLine(commandQueue, program.programName, lineIndex, line, out result, context);
                    }
                    else
                    {
                        if (programTransferType == ProgramTransferType_t.slowEdProg)
                            success = EDPROG.ExecuteInsertLine(commandQueue, lineIndex, line, out result, context);
                        else
                            success = EDPROG.ExecuteInsertLine(commandQueue, program.programName, lineIndex, line, out result, context);
                    }

                    if (success)
                    {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(100 * fileReader.BaseStream.Position / fileReader.BaseStream.Length)));
                    }
                    else
                    {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrErrorLoadingLine_0_1_, lineIndex, line)));
                        // A rejected line sets commandError, so the next pass breaks the line loop
                        // and then the program loop.
                        exitFlags |= ProgramExitFlags_t.commandError;
                    }

                    lineIndex += 1;
                }

                fileReader.Close();
                // Uses the flags of the whole batch, so a program is marked loaded only while no
                // error has happened so far.
                program.success = exitFlags == 0;
            }

            if (exitFlags == 0) exitFlags |= ProgramExitFlags_t.done;
        }

        /// <summary>
        /// Collects the characters between the first 0x02 and the next 0x03 from the channelMinus1
        /// channel and returns them in block. Characters before 0x02, and those after 0x03 in the
        /// same read, are dropped. If a read fails or a cancel happens before 0x03 arrives, block
        /// is null and the result is false.
        /// </summary>
        bool ReadBlock(ref string block, int block_start, int block_size, int file_size, ICommunicationsContext context)
        {
            const int none = 0;
            const int start = 1;
            const int end = 2;

            int state = 0;

            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            bool success = true;

            int percent = 0;
            int old_percent = 0;

            if (mpeProtocol.Read(Channel_t.channelMinus1, ref programReceiveBuffer, context))
            {
                do
                {
                    String receiveBuffer = programReceiveBuffer;

                    for (int i = 0; i < receiveBuffer.Length; ++i)
                    {
                        char c = receiveBuffer[i];

                        switch (state)
                        {
                            case none:
                                if (c == 0x02) state = start;
                                break;
                            case start:
                                if (c == 0x03)
                                {
                                    state = end;
                                    break;
                                }
                                builder.Append(c);
                                break;
                        }
                    }

                    // Progress is counted in received characters against file_size. For example,
                    // file_size 4096 with block_start 1024 and 512 characters received gives 1536,
                    // which is 37%. A file_size of 0 turns progress off.
                    if (file_size > 0)
                    {
                        block_start += programReceiveBuffer.Length;

                        percent = (100 * block_start) / file_size;
                        if (percent != old_percent)
                        {
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, old_percent = percent));
                        }
                    }

                    if (state == end) break;

                } while (mpeProtocol.Read(Channel_t.channelMinus1, ref programReceiveBuffer, context) && programReceiveBuffer.Length >= 0 && !port.cancel && !context.Cancel);
            }

            if (state == end)
                block = builder.ToString();
            else
            {
                block = null;
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Copies each listed program from the device into its local file, creating or overwriting
        /// that file. Text programs are listed line by line, or in 100-line blocks for the fast
        /// types. SD card files are read in raw chunks through FILE block commands. Other encode64
        /// programs are listed in 1024-wide ranges and decoded. After any error the file being
        /// written is deleted.
        /// </summary>
        void SaveTransmitThread(System.Collections.Generic.IEnumerable<ProgramEntry> programList, ProgramTransferType_t programTransferType, ICommunicationsContext context)
        {
            Channel_t channel = mpeProtocol.channelMode == ChannelMode_t.on ? Channel_t.channelMinus1 : Channel_t.channelDefault;
            System.IO.FileStream fileStream = null;
            System.IO.StreamWriter fileWriter = null;
            System.IO.BinaryWriter binaryWriter = null;
            String buffer;

            exitFlags = 0;
            foreach (ProgramEntry program in programList)
            {
                if (exitFlags != 0 || port.cancel)
                    break;
                if (context.Cancel)
                    break;
                currentFileName = program.fileName;

                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrSaving_0_, Path.GetFileName(currentFileName))));
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));

                communicationsTransferType_t communicationsTransferType = GetCommunicationsTransferType(programTransferType, program);

                switch (communicationsTransferType)
                {
                    case communicationsTransferType_t.line_by_line:
                        {
                            int lineCount = 0;
                            // A failed line count leaves the switch with commandError. The cleanup
                            // below then runs, and the next pass of the loop breaks.
                            if (
                                (programTransferType == ProgramTransferType_t.slowEdProg && (!SELECT.Execute(commandQueue, program.programName, context) || !EDPROG.ExecuteGetProgramLineCount(commandQueue, out lineCount, context)))
                                ||
                                (programTransferType != ProgramTransferType_t.slowEdProg && !EDPROG.ExecuteGetProgramLineCount(commandQueue, program.programName, out lineCount, context))
                                )
                            {
                                exitFlags |= ProgramExitFlags_t.commandError;
                                break;
                            }
                            try
                            {
                                fileStream = new System.IO.FileStream(program.fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                fileWriter = new System.IO.StreamWriter(fileStream, CommunicationsPort.GetEncoding());
                            }
                            catch (Exception ex)
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                exitFlags = ProgramExitFlags_t.localFileError;
                                break;
                            }

                            // The slow types list one line per command, and the fast types list
                            // 100 lines per ExecuteListBlock, read back through ReadBlock.
                            int block_size = 1;
                            if (programTransferType != ProgramTransferType_t.slowEdProg && programTransferType != ProgramTransferType_t.slowEdProg1)
                                block_size = 100;

                            buffer = null;
                            int percent, old_percent = 0;
                            for (int n = 0; n < lineCount && exitFlags == 0 && !port.cancel && !context.Cancel; n += block_size)
                            {
                                bool success = false;

                                if (programTransferType == ProgramTransferType_t.slowEdProg)
                                    success = EDPROG.ExecuteListLine(commandQueue, n, out buffer, context);
                                else if (programTransferType == ProgramTransferType_t.slowEdProg1)
                                    success = EDPROG.ExecuteListLine(commandQueue, program.programName, n, out buffer, context);
                                else
                                {
                                    success = EDPROG.ExecuteListBlock(commandQueue, program.programName, n, n + block_size - 1, context);
                                    if (success)
                                        success = ReadBlock(ref buffer, 0, 0, 0, context);
                                }

                                if (success && buffer != null)
                                {
                                    try
                                    {
                                        fileWriter.Write(buffer);
                                        // Progress counts the lines already requested. For
                                        // example, 250 lines after the first 100-line block give
                                        // 40%.
                                        percent = (100 * (n + block_size)) / lineCount;
                                        if (percent != old_percent)
                                        {
                                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, old_percent = percent));
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                        exitFlags |= ProgramExitFlags_t.localFileError;
                                    }
                                    continue;
                                }

                                // Runs only when a listing failed or returned null. buffer may
                                // then still hold text from an earlier block.
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrErrorLoadingLine_0_1_, n, buffer)));
                                exitFlags |= ProgramExitFlags_t.commandError;
                            }
                        }
                        break;
                    case communicationsTransferType_t.encode64_block:
                        if ((programTransferType == ProgramTransferType_t.fastWithStorage) && (program.programStorage == ProgramStorage_t.sdcardStorage))
                        {
                            // ExecuteBLOCK_START returns result, which is the divisor for
                            // progress, and the first chunk. Each chunk is written raw, and
                            // BLOCK_NEXT fetches the next one until an empty or null chunk
                            // arrives.
                            int result;
                            byte[] binaryBuffer;
                            int percent = 0;
                            int old_percent = 0;
                            int total_read = 0;

                            // get file size
                            if (!FILE.ExecuteBLOCK_START(commandQueue, program.programName, out result, out binaryBuffer, context))
                            {
                                exitFlags |= ProgramExitFlags_t.commandError;
                                break;
                            }

                            try
                            {
                                fileStream = new System.IO.FileStream(program.fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                binaryWriter = new System.IO.BinaryWriter(fileStream);
                            }
                            catch (Exception ex)
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                exitFlags = ProgramExitFlags_t.localFileError;
                                break;
                            }

                            while (binaryBuffer != null && binaryBuffer.Length != 0 && exitFlags == 0 && !port.cancel && !context.Cancel)
                            {
                                try
                                {
                                    binaryWriter.Write(binaryBuffer, 0, binaryBuffer.Length);
                                    total_read += binaryBuffer.Length;
                                    percent = (100 * total_read) / result;
                                    if (percent != old_percent)
                                    {
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, old_percent = percent));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                    exitFlags |= ProgramExitFlags_t.localFileError;
                                }

                                if (!FILE.ExecuteBLOCK_NEXT(commandQueue, program.programName, out binaryBuffer, context))
                                    exitFlags |= ProgramExitFlags_t.commandError;
                            }

                            // BLOCK_ABORT is sent after the chunk loop on both success and
                            // failure.
                            FILE.ExecuteBLOCK_ABORT(commandQueue, context);
                        }
                        else
                        {
                            // The count from ExecuteGetProgramLineCount is the upper bound for
                            // 1024-wide ranges sent to ExecuteListBlock and is also passed as
                            // file_size for ReadBlock's progress.
                            int result = 0;
                            if (
                                (programTransferType == ProgramTransferType_t.slowEdProg && (!SELECT.Execute(commandQueue, program.programName, context) || !EDPROG.ExecuteGetProgramLineCount(commandQueue, out result, context)))
                                ||
                                (programTransferType != ProgramTransferType_t.slowEdProg && !EDPROG.ExecuteGetProgramLineCount(commandQueue, program.programName, out result, context))
                                )
                            {
                                exitFlags |= ProgramExitFlags_t.commandError;
                                break;
                            }

                            try
                            {
                                fileStream = new System.IO.FileStream(program.fileName, System.IO.FileMode.Create, System.IO.FileAccess.Write);
                                binaryWriter = new System.IO.BinaryWriter(fileStream);
                            }
                            catch (Exception ex)
                            {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                exitFlags = ProgramExitFlags_t.localFileError;
                                break;
                            }

                            buffer = null;
                            int block_size = 1024;
                            for (int n = 0; n < result && exitFlags == 0 && !port.cancel && !context.Cancel; n += block_size)
                            {
                                bool success = false;
                                success = EDPROG.ExecuteListBlock(commandQueue, program.programName, n, n + block_size - 1, context);
                                if (success)
                                    success = ReadBlock(ref buffer, n, block_size, result, context);

                                if (success && buffer != null)
                                {
                                    try
                                    {
                                        int index = 0;
                                        // Each block starts with a 12-bit byte count in two
                                        // characters, lowest 6 bits first, each minus 0x20. For
                                        // example, the characters 0x30 and 0x20 mean 16 bytes. The
                                        // rest is unpacked 6 bits per character, lowest first,
                                        // which reverses encode64 without reversal. A block
                                        // shorter than two characters throws and is recorded as a
                                        // local file error.
                                        int temp_length = buffer[index++] - 0x20;
                                        temp_length |= (buffer[index++] - 0x20) << 6;

                                        int acc = 0;
                                        int accLength = 0;
                                        for (; temp_length > 0; temp_length -= 1)
                                        {
                                            // Characters are added until at least 8 bits are
                                            // buffered. If the characters run out first, the byte
                                            // is written from the bits that remain.
                                            for (; accLength < 8 && index < buffer.Length;)
                                            {
                                                acc |= (buffer[index++] - 0x20) << accLength;
                                                accLength += 6;
                                            }
                                            binaryWriter.Write((byte)(acc & 0xFF));
                                            acc >>= 8;
                                            accLength -= 8;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, ex.Message));
                                        context.Error.Add(new ErrorContext.MinoLinError(ToString(), ex.Message));
                                        exitFlags |= ProgramExitFlags_t.localFileError;
                                    }
                                    continue;
                                }
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.StrErrorLoadingBlock_0_1_, n, buffer)));
                                exitFlags |= ProgramExitFlags_t.commandError;
                            }
                        }
                        break;
                }

                // Runs after every program. Disposing a writer also closes fileStream, and closing
                // it again is harmless. When any exit flag is set the file just written is
                // deleted, and success is set only for programs whose file was opened.
                if (binaryWriter != null)
                {
                    binaryWriter.Dispose();
                    binaryWriter = null;
                }
                if (fileWriter != null)
                {
                    fileWriter.Dispose();
                    fileWriter = null;
                }
                if (fileStream != null)
                {
                    fileStream.Close();
                    if (exitFlags != 0)
                        File.Delete(fileStream.Name);
                    fileStream = null;
                    program.success = exitFlags == 0;
                }
            }

            if (binaryWriter != null)
                binaryWriter.Dispose();
            if (fileWriter != null)
                fileWriter.Dispose();
            if (fileStream != null)
            {
                fileStream.Close();
                if (exitFlags != 0)
                    File.Delete(fileStream.Name);
            }

            // done is set only when no program raised a flag, so the save counts as complete only
            // if every file was written.
            if (exitFlags == 0) exitFlags |= ProgramExitFlags_t.done;
        }

        /// <summary>
        /// Chooses one message by priority: user abort first, then the remote error bits in
        /// runFlags, then remote file, local file and command errors. When none of these flags is
        /// set, it reports success with the time since start. The message is raised as an event and
        /// always added to context.Error.
        /// </summary>
        void AnalyzeExitStatus(ICommunicationsContext context)
        {
            String buffer;

            if ((exitFlags & ProgramExitFlags_t.userAbort) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrOperationAbortedByUser;
            else if ((runFlags & ProgramRunFlags_t.remoteOutOfMemoryError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrOutOfMemoryErrorReportedByMotionCoordinator;
            else if ((runFlags & ProgramRunFlags_t.remoteTimeoutError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrTimeoutErrorReportedByMotionCoordinator;
            else if ((runFlags & ProgramRunFlags_t.remoteLineTooLongError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrLineTooLongErrorReportedByMotionCoordinator;
            else if ((runFlags & ProgramRunFlags_t.remoteCannotCreateFileError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrLineCannotCreateFileErrorReportedByMotionCoordinator;
            else if ((runFlags & ProgramRunFlags_t.remoteCannotLockFileError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrLineCannotLockFileErrorReportedByMotionCoordinator;
            else if ((exitFlags & ProgramExitFlags_t.remoteFileError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrFileErrorReportedByMotionCoordinator;
            else if ((exitFlags & ProgramExitFlags_t.localFileError) != 0)
                buffer = string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorAccessingFile_0_, currentFileName == null ? Jalvador.CommunicationsLibrary.Properties.Resources.ErrUNKNOWN : currentFileName);
            else if ((exitFlags & ProgramExitFlags_t.commandError) != 0)
                buffer = Jalvador.CommunicationsLibrary.Properties.Resources.ErrErrorRunningCommandOnTheMotionCoordinator;
            else
                buffer = string.Format(Jalvador.CommunicationsLibrary.Properties.Resources.ErrOperationSuccessful_0_, (DateTime.Now - start).ToString());

            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, buffer));
            context.Error.Add(new ErrorContext.MinoLinError(buffer));
        }

        HardwareInterface port;
        MpeProtocol mpeProtocol;
        CommandQueue commandQueue;
        String currentFileName = null;

        public int fastSaveBlockSize = 100;

        /// <summary>
        /// Read position in programReceiveBuffer. It is shared by the receive thread and the load
        /// setup, and it is volatile because another thread reads it.
        /// </summary>
        volatile int programReceiveOffset;
        string programReceiveBuffer = "";

        DateTime start;
        /// <summary>
        /// exitFlags and runFlags are shared between the transmit and receive threads. volatile
        /// makes each thread's polling loop see the other thread's updates.
        /// </summary>
        volatile ProgramExitFlags_t exitFlags;
        volatile ProgramRunFlags_t runFlags;
        /// <summary>
        /// Static, so at most one load or save runs at a time across all ProgramProtocol instances.
        /// </summary>
        static object protocolLock = new Object();
    }
}
