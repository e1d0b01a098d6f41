using System;

namespace Jalvador.CommunicationsLibrary {
    /// <summary>
    /// Driver for loading the controller's system software.
    /// </summary>
    internal class SystemSoftwareProtocol {
        private HardwareInterface port;

        /// <summary>
        /// Send a LOAD_SYSTEM command to the controller and download the current system software to the controller.
        /// </summary>
        /// <param name="system_software_file">File path with the controller system software</param>
        /// <param name="context">Execution context information</param>
        public bool Load(string system_software_file, ICommunicationsContext context) {
            this.system_software_file = system_software_file;
            this.run = true;
            this.port.cancel = false;
            bool rc = true;
            System.DateTime start;
            bool success;
            bool oldReconnectSetting;

            //Verify connection is opened
            var openCapabilities = this.port.openCapabilities;

            //Create a progress bar
            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressCreate));
            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrLoadingSystemSoftware));

            //Load the system software to the controller
            start = System.DateTime.Now;
            success = false;
            oldReconnectSetting = port.canReconnect;
            try {
                //We do not want the HardwareInterface to attempt reconnections here because they could succeed and then try to send a command in middle of the upload and just initiated the paused main loop.
                port.canReconnect = false;
                success = Load(context);
            } finally {
                //Restore the setting
                port.canReconnect = oldReconnectSetting;
            }
            if (success) {
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrChecksumIs_0_, checksum)));
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrSystemSoftwareDownloadTook_0_, System.DateTime.Now - start)));
            } else {
                // The message says aborted when the port was cancelled or the context has a forced
                // cancel reason; otherwise it says failed.
                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(port.cancel || context.Cancel && CancelReasonsExtensions.IsForced(context.CancelReasons) ? Properties.Resources.ErrSystemSoftwareDownloadAbortedAfter_0_ : Properties.Resources.ErrSystemSoftwareDownloadFailedAfter_0_, System.DateTime.Now - start)));
                rc = false;
            }

            //Remove the progress bar
            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressDestroy));
            // The cancel flag is cleared so a cancel of this load does not carry over to the next
            // operation on the port.
            port.cancel = false;

            return rc;
        }

        /*************************Implementation *************************/

        enum LoadStatus { Error, OpenFile, SendCommand, SendConfirmation, WaitSecond1, WaitSecond2, WaitSecond3, WaitSecond4, WaitSecond5, WaitSecond6, SetPortDownloadMode, LoadSectionHeader, PrepareSection, LoadSectionSize, LoadSectionAddress, LoadSectionBody, Done };

        //Actual implementation
        private bool Load(ICommunicationsContext context) {

            //Section tracking
            int section = 0;

            //This MUST be a uint so that it computes the right percentage
            uint size = 0;
            uint sizeLoaded = 0;

            //Progress bar
            uint progress = 0;
            uint progressOld = 0;

            //Big-endian computed sum of 32 bit words
            int sum32_msb = 0;

            //Receive buffer
            byte[] array = null;
            int offset = 0;
            int length = 0;

            //Positions sent and verified within the current section
            int pos = 0;
            int verified = 0;
            int sendBytes;

            LoadStatus status = LoadStatus.OpenFile;

            //Loading contents
            SytemSoftware system = new SytemSoftware(port);

            // The state machine runs one step per pass, so a cancel on the port or the context is
            // seen between any two steps, including between the one-second waits.
            while (run && LoadStatus.Error != status && (!this.port.cancel) && (!context.Cancel)) {
                switch (status) {
                case LoadStatus.OpenFile:
                    if (!system.Read(this.system_software_file)) {
                        status = LoadStatus.Error;
                        break;
                    }

                    //Output some diagnostic information
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrThereAre_0_SectionHeaders, system.sections)));

                    var version = system.versionStamp;
                    if (version >= 0) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.Err_0_CreatedWithToolsVersion_1_, this.system_software_file, version)));
                    }

                    for (section = 0; section < system.sections; section++) {
                        System.Diagnostics.Trace.WriteLine(string.Format("{0:s8} => address = 0x{1:x8}, length = 0x{2:x8}", system.sectionName(section), system.sectionAddress(section), system.sectionSize(section)));
                        // size is the total of all section data lengths. It is the divisor for
                        // progress, so a file with no section data would make that division by
                        // zero.
                        size += (uint)system.sectionData(section).Length;
                    }
                    status = LoadStatus.SendCommand;
                    break;
                case LoadStatus.SendCommand:
                    //Send the LOAD_SYSTEM command
                    if (!Write("LOADSYSTEM\r", "LOADSYSTEM\r\nWARNING: This will stop the controller\r\nContinue [Y/N] ? ", context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorSendingLOAD_SYSTEMCommand));
                        status = LoadStatus.Error;
                        break;
                    }
                    status = LoadStatus.SendConfirmation;
                    break;
                case LoadStatus.SendConfirmation:
                    // The confirmation echo is expected as "Y", a backspace, then the shutdown
                    // notice.
                    if (!Write("Y", "Y\b\r\nSystem will shut down in 5 seconds.", context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorConfirmingLOAD_SYSTEMCommand));
                        status = LoadStatus.Error;
                        break;
                    }
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrWaitingForControllerToReset));
                    status = LoadStatus.WaitSecond1;
                    break;
                // The six one-second steps give the controller time to reset after the
                // confirmation and move the progress bar 0 to 100 in steps of 20.
                case LoadStatus.WaitSecond1:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.WaitSecond2;
                    break;
                case LoadStatus.WaitSecond2:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 20));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.WaitSecond3;
                    break;
                case LoadStatus.WaitSecond3:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 40));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.WaitSecond4;
                    break;
                case LoadStatus.WaitSecond4:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 60));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.WaitSecond5;
                    break;
                case LoadStatus.WaitSecond5:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 80));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.WaitSecond6;
                    break;
                case LoadStatus.WaitSecond6:
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 100));
                    System.Threading.Thread.Sleep(1000);
                    status = LoadStatus.SetPortDownloadMode;
                    break;
                case LoadStatus.SetPortDownloadMode:
                    // Download mode is set only after the reset wait. If it fails, the load stops
                    // before any section data is sent.
                    if (!port.SetPortMode(PortMode_t.download, context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorExecutingCommandLOAD_PROJECT));
                        status = LoadStatus.Error;
                        break;
                    }
                    status = LoadStatus.LoadSectionHeader;
                    // Counters start again here because sections were walked once already while
                    // the file was read.
                    section = 0;
                    sizeLoaded = progress = progressOld = 0;
                    //Reset checksum
                    this.checksum = 0;

                    //Update the GUI
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, 0));
                    break;
                case LoadStatus.LoadSectionHeader:
                    // After the last section a zero word is sent and must be echoed back as zero;
                    // this marks the end of the load.
                    if (section >= system.sections) {
                        if (!Write((uint)0, 0, context)) {
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorSendingEndOfLoad));
                            status = LoadStatus.Error;
                            break;
                        }
                        status = LoadStatus.Done;
                        break;
                    }
                    port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrSendingSection_0_1_Bytes, system.sectionName(section), system.sectionSize(section))));
                    status = LoadStatus.LoadSectionSize;
                    break;
                case LoadStatus.LoadSectionSize:
                    // The size, and then the address, are sent as big-endian words, and the
                    // controller must echo each one back unchanged.
                    if (!Write(system.sectionSize(section), system.sectionSize(section), context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorSendingSectionSize));
                        status = LoadStatus.Error;
                        break;
                    }
                    status = LoadStatus.LoadSectionAddress;
                    break;
                case LoadStatus.LoadSectionAddress:
                    if (!Write(system.sectionAddress(section), system.sectionAddress(section), context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorSendingSectionAddress));
                        status = LoadStatus.Error;
                        break;
                    }
                    status = LoadStatus.LoadSectionBody;
                    // pos counts bytes sent and verified counts bytes echoed in the current
                    // section; both start again at zero for each section.
                    pos = verified = 0;
                    break;
                case LoadStatus.LoadSectionBody:
                    //The current FIFO length. We want to fill the FIFO with 1 word (network endian) at a time. So, the word sent/received should be 4 bytes.
                    //Subtract 4 to fill the FIFO.
                    sendBytes = System.Math.Min(system.sectionData(section).Length - pos, port.currentFifoLength - 4);

                    if (!Write(system.sectionData(section), pos, sendBytes, null, context)) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrErrorSendingDataAddress0x_0_, pos)));
                        status = LoadStatus.Error;
                        break;
                    }

                    pos += sendBytes;
                    int remaining, framedWordSize;
                    do {
                        //It is possible to send more than FIFO length, yet have received less bytes in the FIFO (especially with TMS-based boxes, where the TMS connection has its own, smaller PCI receiving buffer.
                        if (array == null) {
                            array = new byte[port.currentFifoLength];
                        }

                        if (!port.Read(CommunicationsCapability_t.mpe, ref array, ref offset, ref length, context)) {
                            port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, Properties.Resources.ErrErrorReceivingData));
                            status = LoadStatus.Error;
                            break;
                        }

                        // Each echoed byte must equal the file byte at the same position; the
                        // first mismatch ends the load with the address of that byte.
                        while (offset < length && verified < pos && LoadStatus.LoadSectionBody == status && (!this.port.cancel) && (!context.Cancel)) {
                            if (array[offset] == system.sectionData(section)[verified]) {
                                if (system.isTMS) {
                                    // For this format the checksum covers every section after the
                                    // first, but only the last 8 bytes of the first section.
                                    if (section > 0 || verified >= system.sectionData(section).Length - 8) {
                                        // Bytes are shifted in most significant first, so after
                                        // every fourth byte sum32_msb holds one big-endian 32-bit
                                        // word. For example, bytes 01 02 03 04 give 0x01020304.
                                        sum32_msb = sum32_msb << 8 | system.sectionData(section)[verified];
                                        // A word is added only when its fourth byte arrives, which
                                        // assumes the summed region starts on a 4-byte boundary.
                                        if ((verified & 3) == 3) {
                                            this.checksum += sum32_msb;
                                        }
                                    }
                                } else {
                                    // For other formats the checksum is a plain sum of every
                                    // verified byte.
                                    this.checksum += system.sectionData(section)[verified];
                                }
                                verified++;
                                offset++;
                                sizeLoaded++;
                            } else {
                                port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.message, string.Format(Properties.Resources.ErrErrorReceivingDataAddress_0_, verified)));
                                status = LoadStatus.Error;
                                break;
                            }
                        }

                        if (LoadStatus.LoadSectionBody != status || this.port.cancel || context.Cancel) {
                            break;
                        }

                        remaining = pos - verified;
                        // While more of the section is still to be sent, up to 4 unverified bytes
                        // may stay in flight and are checked on the next pass; after the last send
                        // every byte must be echoed before leaving.
                        framedWordSize = pos < system.sectionData(section).Length ? 4 : 0;
                        //Large chunks may overflow both the FIFO and the TMS pc-ends internal buffer, so we may have to do part at a time.
                        //Let us wait until we can fit a 4-byte word.
                    } while (remaining > framedWordSize);

                    if (LoadStatus.Error == status) {
                        break;
                    }

                    /*  Update progress bar */
                    progress = 100 * sizeLoaded / size;
                    // The progress event is raised only when the whole percent changes, not on
                    // every pass.
                    if (progress != progressOld) {
                        port.RaiseJalvadorEvent(this, new JalvadorEventArgs(JalvadorEventArgs.JalvadorEventType_t.progressSetPos, (int)(progressOld = progress)));
                    }

                    if (verified >= system.sectionData(section).Length) {
                        //Advance to next section
                        section++;
                        status = LoadStatus.LoadSectionHeader;
                    }
                    break;
                // This branch is only reached for Done: it clears run so the loop exits and
                // reports success.
                default:
                    status = LoadStatus.Done;
                    this.run = false;
                    break;
                }
            }

            // The port is put back in normal mode on every exit from the loop, whether the load
            // succeeded, failed or was cancelled.
            port.SetPortMode(PortMode_t.normal, context);

            return (LoadStatus.Done == status);
        }

        /// <summary>
        /// Write text to the Jalvador controller.
        /// </summary>
        /// <param name="send">Command to send to the controller.</param>
        /// <param name="recv">Expected controller response.</param>
        /// <param name="context">Execution context information</param>
        /// <returns>True if the string was sent and received correctly.</returns>
        bool Write(string send, string recv, ICommunicationsContext context) {
            // A null string gives a null byte array. A null send then fails when its Length is
            // read further down.
            return Write((send == null) ? null : CommunicationsPort.GetEncoding().GetBytes(send), (recv == null) ? null : CommunicationsPort.GetEncoding().GetBytes(recv), context);
        }

        byte[] Convert(uint inValue) {
            //Interpret as big-endian
            byte[] retValue = new byte[]{
                (byte)( (inValue >> 24) & 0xFF ),
                (byte)( (inValue >> 16) & 0xFF ),
                (byte)( (inValue >>  8) & 0xFF ),
                (byte)( (inValue >>  0) & 0xFF )
            };
            return retValue;
        }

        /// <summary>
        /// Write a 32 bit value to the Jalvador controller.
        /// </summary>
        /// <param name="send">Value to send to the controller.</param>
        /// <param name="recv">Expected value response sent by the controller.</param>
        /// <param name="context">Execution context information</param>
        /// <returns>True if the value was sent and received correctly.</returns>
        bool Write(uint send, uint recv, ICommunicationsContext context) {
            return Write(Convert(send), Convert(recv), context);
        }

        /// <summary>
        /// Write bytes to the Jalvador controller.
        /// </summary>
        /// <param name="send">Buffer to send to the controller.</param>
        /// <param name="recv">Expected response buffer to be sent by the controller. <c>null</c> if no confirmation is needed.</param>
        /// <param name="context">Execution context information</param>
        /// <returns>True if the buffer was sent and received correctly.</returns>
        bool Write(byte[] send, byte[] recv, ICommunicationsContext context) {
            return Write(send, 0, send.Length, recv, context);
        }

        /// <summary>
        /// Write bytes to the Jalvador controller.
        /// </summary>
        /// <param name="send">Buffer to send to the controller.</param>
        /// <param name="sendOffset">Start reading send buffer from this index.</param>
        /// <param name="sendLength">Send buffer length. If not important, use send.Length.</param>
        /// <param name="recv">Expected response buffer to be sent by the controller. <c>null</c> if no confirmation is needed.</param>
        /// <param name="context">Execution context information</param>
        /// <returns>True if the buffer was sent and received correctly.</returns>
        bool Write(byte[] send, int sendOffset, int sendLength, byte[] recv, ICommunicationsContext context) {
            int length, offset, index;

            //Send the command
            if (!this.port.Write(CommunicationsCapability_t.mpe, send, sendOffset, sendLength, context)) {
                return false;
            }

            // A null expected reply means the caller checks the echo itself, as the section body
            // send does.
            if (null == recv) {
                return true;
            }

            //Wait for confirmation
            byte[] buffer = new byte[port.currentFifoLength];
            offset = 0;
            length = 0;
            index = 0;
            // Bytes are compared against the expected reply as they come in; any mismatch returns
            // false at once. The loop also stops when run is cleared or either cancel is set.
            while (run && (index < recv.Length) && (!this.port.cancel) && (!context.Cancel)) {
                this.port.Read(CommunicationsCapability_t.mpe, ref buffer, ref offset, ref length, context);
                if (length != 0) {
                    // index keeps going across reads, so an expected reply that comes in several
                    // reads is still matched in order.
                    for (int i = offset; (i < length) && (index < recv.Length); i++) {
                        if (buffer[i] != recv[index++]) {
                            return false;
                        }
                    }
                }
            }
            // A reply that is cut short by a cancel counts as failure.
            return index >= recv.Length;
        }

        //File Information
        string system_software_file;

        public int checksum { get; private set; }
        bool run;

        public SystemSoftwareProtocol(HardwareInterface port) {
            this.port = port;

            this.checksum = 0;
        }
    }
}
