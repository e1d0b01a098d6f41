using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Jalvador.HMI.Support;

namespace Jalvador.TECP
{
    /// <summary>
    /// The HMI's own TECP server: other panels connect to it and get what this HMI got from the
    /// controller: the design file (from the TGD directory), its name and size, the poll timeout,
    /// variable types and the last values of each parameter block, and the page shown.
    /// </summary>
    public class TECPServer
    {
        private readonly object m_Lock = new object();
        private TcpListener m_Listener;
        private Thread m_AcceptThread;
        private readonly List<TcpClient> m_Clients = new List<TcpClient>();
        private string m_TGDDirectory;
        private string m_HMIPage = string.Empty;
        private readonly Dictionary<string, int> m_VariableInfo = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<long, TECPParamBlockValue[]> m_ParamBlocks = new Dictionary<long, TECPParamBlockValue[]>();
        private readonly Dictionary<int, FileStream> m_OpenFiles = new Dictionary<int, FileStream>();
        private int m_NextHandle = 1;

        public string HMIFileName { get; set; }
        public int HMIFileSize { get; set; }
        public int PollTimeout { get; set; }

        public TECPServer()
        {
            HMIFileName = string.Empty;
            PollTimeout = 1000;
        }

        public void Start(string address, int port, string TGDDirectory)
        {
            Stop();
            IPAddress ip;
            if (string.IsNullOrEmpty(address) || !IPAddress.TryParse(address, out ip))
            {
                ip = IPAddress.Any;
            }
            m_TGDDirectory = TGDDirectory;
            m_Listener = new TcpListener(ip, port);
            m_Listener.Start();
            m_AcceptThread = new Thread(AcceptLoop);
            m_AcceptThread.Name = "TECP server";
            m_AcceptThread.IsBackground = true;
            m_AcceptThread.Start();
        }

        public void Stop()
        {
            TcpListener listener = m_Listener;
            m_Listener = null;
            if (listener != null)
            {
                listener.Stop();
            }
            lock (m_Lock)
            {
                foreach (TcpClient client in m_Clients)
                {
                    client.Close();
                }
                m_Clients.Clear();
                foreach (FileStream fs in m_OpenFiles.Values)
                {
                    fs.Close();
                }
                m_OpenFiles.Clear();
            }
        }

        public void SetHMIPage(string page)
        {
            lock (m_Lock)
            {
                m_HMIPage = page ?? string.Empty;
            }
        }

        public void SetVariableInfo(string name, string program, int dataType)
        {
            lock (m_Lock)
            {
                m_VariableInfo[VariableKey(name, program)] = dataType;
            }
        }

        public void SetParameterBlock(int block, int axis, TECPParamBlockValue[] values, int count)
        {
            TECPParamBlockValue[] copy = new TECPParamBlockValue[Math.Max(0, Math.Min(count, values != null ? values.Length : 0))];
            Array.Copy(values ?? new TECPParamBlockValue[0], copy, copy.Length);
            lock (m_Lock)
            {
                m_ParamBlocks[BlockKey(block, axis)] = copy;
            }
        }

        static string VariableKey(string name, string program)
        {
            return (program ?? string.Empty) + ":" + name;
        }

        static long BlockKey(int block, int axis)
        {
            return ((long)block << 32) | (uint)axis;
        }

        private void AcceptLoop()
        {
            try
            {
                while (m_Listener != null)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    lock (m_Lock)
                    {
                        m_Clients.Add(client);
                    }
                    Thread t = new Thread(delegate() { Serve(client); });
                    t.IsBackground = true;
                    t.Start();
                }
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("TECP server stopped: " + e.Message);
            }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte[] header = new byte[Constants.HEADER_SIZE];
                byte[] payload = new byte[Constants.MAX_PAYLOAD];
                while (ReadFully(stream, header, Constants.HEADER_SIZE))
                {
                    int len = BitConverter.ToInt32(header, 0) - 8;
                    if (len < 0 || len > Constants.MAX_PAYLOAD || !ReadFully(stream, payload, len))
                    {
                        break;
                    }
                    TECPResponseMessage request = new TECPResponseMessage();
                    request.setFields(header, payload);
                    byte[] reply = Answer(request);
                    if (reply != null)
                    {
                        stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("TECP server client closed: " + e.Message);
            }
            finally
            {
                lock (m_Lock)
                {
                    m_Clients.Remove(client);
                }
                client.Close();
            }
        }

        static bool ReadFully(Stream stream, byte[] buffer, int count)
        {
            int got = 0;
            while (got < count)
            {
                int n = stream.Read(buffer, got, count - got);
                if (n <= 0)
                {
                    return false;
                }
                got += n;
            }
            return true;
        }

        private byte[] Answer(TECPResponseMessage request)
        {
            string id = request.m_cmd.ToUpperInvariant();
            string reply = request.m_cmd.ToLowerInvariant();
            TECPResponseData[] d = request.m_data;
            lock (m_Lock)
            {
                switch (id)
                {
                    case "IN":
                        return Message(request.m_msgID, reply,
                            DataFormat.DF_INT32, Constants.ENGINE_VERSION_MAJOR, DataFormat.DF_INT32, Constants.ENGINE_VERSION_MINOR,
                            DataFormat.DF_INT32, 0, DataFormat.DF_INT32, 2, DataFormat.DF_INT32, TECPParamBlockPoller.MAX_PARAM_BLOCK_SIZE,
                            DataFormat.DF_TIME, (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds,
                            DataFormat.DF_TRIOSTRING, HMIFileName ?? string.Empty, DataFormat.DF_INT32, HMIFileSize, DataFormat.DF_INT32, PollTimeout);
                    case "CS":
                        return null;
                    case "AR":
                    case "AS":
                        // asynchronous requests are answered when an event occurs; this server
                        // raises none, so they stay pending
                        return null;
                    case "PL":
                    case "TS":
                        return Message(request.m_msgID, reply);
                    case "VI":
                        {
                            int type;
                            if (m_VariableInfo.TryGetValue(VariableKey(Text(d, 0), Text(d, 1)), out type))
                            {
                                return Message(request.m_msgID, reply, DataFormat.DF_INT32, type);
                            }
                            return Error(request.m_msgID, 1, "Unknown variable");
                        }
                    case "P3":
                    case "P4":
                        {
                            TECPParamBlockValue[] values;
                            if (!m_ParamBlocks.TryGetValue(BlockKey(Int(d, 0), Int(d, 1)), out values))
                            {
                                return Error(request.m_msgID, 1, "Unknown parameter block");
                            }
                            return ParamBlockReply(request.m_msgID, reply, values);
                        }
                    case "LP":
                        return ListPrograms(request.m_msgID);
                    case "FG":
                        return FileGet(request.m_msgID, Text(d, 3), d.Length > 1 && d[0].m_Value is bool && (bool)d[0].m_Value, Int(d, 1));
                    case "FH":
                        return FileNextBlock(request.m_msgID, Int(d, 0), Int(d, 1));
                    default:
                        return Error(request.m_msgID, 2, "Command not served by the HMI: " + request.m_cmd);
                }
            }
        }

        static string Text(TECPResponseData[] d, int i)
        {
            return (d.Length > i && d[i].m_Value != null) ? d[i].m_Value.ToString() : string.Empty;
        }

        static int Int(TECPResponseData[] d, int i)
        {
            return (d.Length > i && d[i].m_Value is int) ? (int)d[i].m_Value : 0;
        }

        /// <summary>
        /// The first block of a file; when the client sent the CRC of its copy and it matches,
        /// only "files are same" and the CRC.
        /// </summary>
        private byte[] FileGet(int msgID, string name, bool crcSent, int clientCrc)
        {
            string path = LocalFile(name);
            if (!File.Exists(path))
            {
                return Error(msgID, 3, "File not found: " + name);
            }
            UInt16 crc;
            int fileCrc = Utilities.CalculateFileCrc(path, out crc) ? crc : 0;
            if (crcSent && clientCrc == fileCrc)
            {
                return Message(msgID, "fg", DataFormat.DF_BOOL, true, DataFormat.DF_INT32, fileCrc);
            }
            FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            int handle = m_NextHandle++;
            byte[] block = ReadBlock(fs);
            bool eof = fs.Position >= fs.Length;
            int size = (int)fs.Length;
            if (eof)
            {
                fs.Close();
            }
            else
            {
                m_OpenFiles[handle] = fs;
            }
            return Message(msgID, "fg",
                DataFormat.DF_BOOL, false, DataFormat.DF_INT32, 0, DataFormat.DF_INT32, handle, DataFormat.DF_BOOL, eof,
                DataFormat.DF_INT32, size, DataFormat.DF_INT32, fileCrc, DataFormat.DF_INT32, (int)File.GetAttributes(path),
                DataFormat.DF_TIME, (long)(File.GetLastWriteTimeUtc(path) - new DateTime(1970, 1, 1)).TotalSeconds,
                DataFormat.DF_RAW, block);
        }

        private byte[] FileNextBlock(int msgID, int clientHandle, int serverHandle)
        {
            FileStream fs;
            if (!m_OpenFiles.TryGetValue(serverHandle, out fs))
            {
                return Error(msgID, 4, "Bad file handle");
            }
            byte[] block = ReadBlock(fs);
            bool eof = fs.Position >= fs.Length;
            if (eof)
            {
                fs.Close();
                m_OpenFiles.Remove(serverHandle);
            }
            return Message(msgID, "fh", DataFormat.DF_INT32, clientHandle, DataFormat.DF_INT32, serverHandle,
                DataFormat.DF_BOOL, eof, DataFormat.DF_RAW, block);
        }

        /// <summary>
        /// The design folder's file for a controller file name, without its device ("RAM:")
        /// and path.
        /// </summary>
        private string LocalFile(string name)
        {
            name = name ?? string.Empty;
            name = name.Substring(name.LastIndexOf(':') + 1);
            return Path.Combine(m_TGDDirectory ?? string.Empty, Path.GetFileName(name.Replace('\\', '/')));
        }

        static byte[] ReadBlock(FileStream fs)
        {
            byte[] block = new byte[Constants.RAW_BLOCK_SIZE];
            int n = fs.Read(block, 0, block.Length);
            Array.Resize(ref block, Math.Max(n, 0));
            return block;
        }

        /// <summary>
        /// The files of the design folder, listed as HMI design programs: name, type, source
        /// size, code size, compiled, running.
        /// </summary>
        private byte[] ListPrograms(int msgID)
        {
            string[] files = Directory.Exists(m_TGDDirectory ?? string.Empty) ? Directory.GetFiles(m_TGDDirectory) : new string[0];
            TECPStream data = new TECPStream(100);
            data.EncodeByte((byte)DataFormat.DF_ARRAY);
            data.EncodeInt32(files.Length);
            data.EncodeInt32(6);
            foreach (string file in files)
            {
                int size = (int)new FileInfo(file).Length;
                EncodeValue(data, DataFormat.DF_TRIOSTRING, Path.GetFileName(file));
                EncodeValue(data, DataFormat.DF_INT32, (int)TECPClient.ProgramType.hmiDesign);
                EncodeValue(data, DataFormat.DF_INT32, size);
                EncodeValue(data, DataFormat.DF_INT32, size);
                EncodeValue(data, DataFormat.DF_BOOL, true);
                EncodeValue(data, DataFormat.DF_BOOL, false);
            }
            return Frame(msgID, "lp", 1, data);
        }

        private static byte[] ParamBlockReply(int msgID, string reply, TECPParamBlockValue[] values)
        {
            TECPStream data = new TECPStream(100);
            data.EncodeByte((byte)DataFormat.DF_ARRAY);
            data.EncodeInt32(values.Length);
            data.EncodeInt32(2);
            foreach (TECPParamBlockValue v in values)
            {
                data.EncodeByte((byte)DataFormat.DF_INT32);
                data.EncodeInt32(v.m_Idx);
                EncodeValue(data, v.m_Data.m_DataFormat, v.m_Data.m_Value);
            }
            return Frame(msgID, reply, 1, data);
        }

        private static byte[] Error(int msgID, int code, string text)
        {
            return Message(msgID, "er", DataFormat.DF_INT32, code, DataFormat.DF_STRLEN, text);
        }

        /// <summary>
        /// Builds a message from format/value pairs.
        /// </summary>
        internal static byte[] Message(int msgID, string cmd, params object[] items)
        {
            TECPStream data = new TECPStream(100);
            for (int i = 0; i + 1 < items.Length; i += 2)
            {
                EncodeValue(data, (DataFormat)items[i], items[i + 1]);
            }
            return Frame(msgID, cmd, items.Length / 2, data);
        }

        static void EncodeValue(TECPStream data, DataFormat format, object value)
        {
            data.EncodeByte((byte)format);
            switch (format)
            {
                case DataFormat.DF_INT32: data.EncodeInt32(Convert.ToInt32(value)); break;
                case DataFormat.DF_NUMBER: data.EncodeNumber(Convert.ToDouble(value)); break;
                case DataFormat.DF_STRLEN: data.EncodeStrLen(Convert.ToString(value)); break;
                case DataFormat.DF_WSTRLEN: data.EncodeWStrLen(Convert.ToString(value)); break;
                case DataFormat.DF_TRIOSTRING: data.EncodeJalvadorString(Convert.ToString(value)); break;
                case DataFormat.DF_BOOL: data.EncodeByte((byte)(Convert.ToBoolean(value) ? 1 : 0)); break;
                case DataFormat.DF_TIME:
                    data.EncodeTime(value is DateTime ? (long)((DateTime)value - new DateTime(1970, 1, 1)).TotalSeconds : Convert.ToInt64(value));
                    break;
                case DataFormat.DF_RAW:
                    {
                        byte[] bytes = (byte[])value;
                        data.EncodeRaw(bytes, 0, bytes.Length);
                        break;
                    }
                default:
                    throw new ArgumentException("Format not encodable here: " + format);
            }
        }

        static byte[] Frame(int msgID, string cmd, int count, TECPStream data)
        {
            TECPStream hdr = new TECPStream(Constants.HEADER_SIZE, false);
            hdr.EncodeInt32(8 + data.m_Index);
            hdr.EncodeInt32(msgID);
            hdr.EncodeChar2(cmd);
            hdr.EncodeByte(0);
            hdr.EncodeByte((byte)count);
            byte[] msg = new byte[hdr.m_Index + data.m_Index];
            Array.Copy(hdr.m_Buffer, 0, msg, 0, hdr.m_Index);
            Array.Copy(data.m_Buffer, 0, msg, hdr.m_Index, data.m_Index);
            return msg;
        }
    }
}
