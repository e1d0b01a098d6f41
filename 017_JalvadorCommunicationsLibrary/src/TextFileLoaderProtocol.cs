using System;
using System.IO;
using System.Text;
using System.Threading;

namespace Jalvador.CommunicationsLibrary {
    /// <summary>
    /// Driver for the text file loader channel (TCP port 10001): streams a controller text area,
    /// such as a SCOPE FIFO, to a PC stream on a worker thread.
    /// </summary>
    /// <remarks>
    /// The PC opens a transfer with one request line:
    /// "TFL direction,area,protocol,compression,compression_level,decompression,timeout_seconds,send_char_back,name" + CR LF,
    /// numbers in decimal (flags 0/1, timeout 0 = none). The controller answers "OK" CR LF, or
    /// "ERROR text" CR LF, then sends the data and EOT (0x04) at its end. With send_char_back the
    /// PC answers every received block with ACK (0x06). CAN (0x18) from the PC ends the transfer;
    /// the controller then sends EOT.
    /// </remarks>
    public class TextFileLoaderProtocol {
        public enum transfer_mc_area {
            /// <summary>Data input area: a FIFO or text file the controller fills</summary>
            tm_mc_area_din = 0,
            SCOPE_FIFO = tm_mc_area_din,
        }

        public enum transfer_protocol {
            /// <summary>Plain text, ended by EOT</summary>
            tm_protocol_remcom = 0,
            TEXT2 = tm_protocol_remcom,
        }

        public enum transfer_direction {
            tm_direction_controller_to_pc = 1,
            FETCH = tm_direction_controller_to_pc,
        }

        private const byte EOT = 0x04;
        private const byte ACK = 0x06;
        private const byte CAN = 0x18;

        private HardwareInterface port;

        private Thread transferThread;
        private volatile bool abort;

        public TextFileLoaderProtocol(HardwareInterface port) {
            this.port = port;
        }

        /// <summary>
        /// Starts a transfer on a worker thread and returns at once; done is set when the transfer
        /// ends, and a failure is recorded in context. Returns false, with the reason in context,
        /// when the channel cannot be opened or the request cannot be sent.
        /// </summary>
        public bool Transfer(Stream pc_stream, transfer_mc_area mc_area, string mc_file, transfer_protocol protocol,
            bool compression, int compression_level, bool decompression, bool timeout, int timeout_seconds,
            transfer_direction direction, bool send_char_back_on_receive, ICommunicationsContext context, ManualResetEvent done) {
            AbortPreviousTransfer();
            if (done != null) {
                done.Reset();
            }

            if (!port.Open(CommunicationsCapability_t.text_file_loader, context)) {
                return false;
            }

            string request = string.Format("TFL {0},{1},{2},{3},{4},{5},{6},{7},{8}\r\n",
                (int)direction, (int)mc_area, (int)protocol, compression ? 1 : 0, compression_level, decompression ? 1 : 0,
                timeout ? timeout_seconds : 0, send_char_back_on_receive ? 1 : 0, mc_file);
            byte[] requestBytes = CommunicationsPort.GetEncoding().GetBytes(request);
            if (!port.Write(CommunicationsCapability_t.text_file_loader, requestBytes, 0, requestBytes.Length, context)) {
                return false;
            }

            abort = false;
            transferThread = new Thread(() => TransferThread(pc_stream, timeout ? timeout_seconds : 0, send_char_back_on_receive, context, done));
            transferThread.IsBackground = true;
            transferThread.Name = "TextFileLoader";
            transferThread.Start();
            return true;
        }

        /// <summary>
        /// Ends a running transfer, as if it had timed out, and waits for its thread.
        /// </summary>
        public void AbortPreviousTransfer() {
            Thread thread = transferThread;
            if (thread == null) {
                return;
            }
            abort = true;
            thread.Join(5000);
            transferThread = null;
        }

        private void TransferThread(Stream pc_stream, int timeout_seconds, bool send_char_back, ICommunicationsContext context, ManualResetEvent done) {
            byte[] buffer = new byte[4096];
            byte[] ackBuffer = new byte[] { ACK };
            StringBuilder reply = new StringBuilder();
            bool replied = false;
            bool aborted = false;
            int lastData = Environment.TickCount;
            try {
                while (true) {
                    if (!aborted && (abort || context.Cancel)) {
                        // Ask the controller to stop; it answers with EOT.
                        aborted = true;
                        lastData = Environment.TickCount;
                        byte[] can = new byte[] { CAN };
                        if (!port.Write(CommunicationsCapability_t.text_file_loader, can, 0, 1, context)) {
                            break;
                        }
                    }
                    if (aborted && Environment.TickCount - lastData > 1000) {
                        break;
                    }

                    int offset = 0;
                    int length = 0;
                    if (!port.Read(CommunicationsCapability_t.text_file_loader, ref buffer, ref offset, ref length, context)) {
                        break;
                    }
                    if (length <= 0) {
                        if (!aborted && timeout_seconds > 0 && Environment.TickCount - lastData > timeout_seconds * 1000) {
                            context.Error.Add(new ErrorContext.MinoLinError(ToString(), Properties.Resources.StrResponseTimeout));
                            break;
                        }
                        Thread.Sleep(1);
                        continue;
                    }
                    lastData = Environment.TickCount;

                    int start = offset;
                    int end = offset + length;
                    if (!replied) {
                        // The answer line comes first
                        while (start < end && !replied) {
                            char c = (char)buffer[start++];
                            if (c == '\n') {
                                replied = true;
                                string answer = reply.ToString().Trim();
                                if (answer != "OK") {
                                    context.Error.Add(new ErrorContext.MinoLinError(ToString(), answer.StartsWith("ERROR") ? answer.Substring(5).Trim() : string.Format(Properties.Resources.ErrUnknownReply_0_, answer)));
                                    return;
                                }
                            }
                            else {
                                reply.Append(c);
                            }
                        }
                    }

                    int eot = Array.IndexOf(buffer, EOT, start, end - start);
                    int dataEnd = eot >= 0 ? eot : end;
                    if (dataEnd > start && !aborted) {
                        pc_stream.Write(buffer, start, dataEnd - start);
                        pc_stream.Flush();
                        if (send_char_back && eot < 0) {
                            port.Write(CommunicationsCapability_t.text_file_loader, ackBuffer, 0, 1, context);
                        }
                    }
                    if (eot >= 0) {
                        break;
                    }
                }
            }
            catch (Exception e) {
                context.Error.Add(new ErrorContext.MinoLinError(ToString(), e.Message));
            }
            finally {
                if (done != null) {
                    done.Set();
                }
            }
        }
    }
}
