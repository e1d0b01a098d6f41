using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Jalvador.HMI.Support;
using Jalvador.HMIClient.Inspector;
using System.Globalization;

#if !STANDALONE_SERVER
#endif //STANDALONE_SERVER

namespace Jalvador.TECP
{
    public class TECPClient
    {
        public enum ProgramType
        {
            basic = 0,
            encryptedBasic,
            GCode,
            textFile,
            iecProgram,
            fifoFile,
            tempFile,
            project,
            binary,
            mcConfig,
            iecLibrary,
            hmiDesign,
            basicLibrary,
            encryptedBasicLibrary,
            hmiLibrary,
            tempVolatileFile,
            robot,
            robotBasic,
            tempTextFile,
            robotLibrary,
            robotBasicLibrary,
            invalid,
            PMAC = 100      // this build's own value (LOAD_FILE's default type; nothing gives its number)
        }

        public enum SyncMode
        {
            SYNC = 0,
            SYNC_TIMEOUT,
            ASYNC,
            ASYNC_TIMEOUT
        }

        const int MAX_VAR_LIST_CHUNK_SIZE = 20;
        const int DEF_VAR_LIST_CHUNK_SIZE = 10;
        public const int FIONREAD = unchecked((int)0x4004667F);
        const int MAX_TIMEOUT_HISTORY = 100;
        private int[] m_TECPTimeoutHistory = new int [MAX_TIMEOUT_HISTORY];
        private Object m_TimeoutHistoryLock = new Object();

        private Object m_TransmitterThreadLock = new Object();
        private TECPServer server = new TECPServer();

        public InitCallback m_initCallback = new InitCallback();
        public FileGetCallback m_fileGetCallback = new FileGetCallback();
        public FileGetNextBlockCallback m_fileGetNextBlockCallback = new FileGetNextBlockCallback();
        public FileSendCallback m_fileSendCallback = new FileSendCallback();
        public FileListCallback m_fileListCallback = new FileListCallback();
        public FileAbortCallback m_fileAbortCallback = new FileAbortCallback();
        public VarSetCallback m_varSetCallback = new VarSetCallback();
        public VarInfoCallback m_varInfoCallback = new VarInfoCallback();
        public VarGetCallback m_varGetCallback = new VarGetCallback();
        public VarListCallback m_varListCallback = new VarListCallback();
        public FileRenameCallback m_fileRenameCallback = new FileRenameCallback();
        public FileDeleteCallback m_fileDeleteCallback = new FileDeleteCallback();
        public FileCopyCallback m_fileCopyCallback = new FileCopyCallback();
        public ListProgsCallback m_listProgsCallback = new ListProgsCallback();
        public ParamBlockDefineCallback m_paramBlockDefineCallback = new ParamBlockDefineCallback();
        public ParamBlockAppendCallback m_paramBlockAppendCallback = new ParamBlockAppendCallback();

        public enum CommandIndex
        {
            IN = 0,
            SE,
            AE,
            EX,
            FG,
            FH,
            FA,
            FS,
            FT,
            FL,
            FM,
            FD,
            FR,
            FC,
            DC,
            DM,
            VS,
            VI,
            VG,
            P0,
            P1,
            P2,
            P3,
            P4,
            P7,
            P8,
            LP,
            LR,
            LV,
            CS,
            AR,
            WC,
            PL,
            TS,
            OP,
            T1,
            T2,
            T3,
            TU,
            AR1,
            COMMANDS
        };

        DataItem[] P0P1CommandData =
        {
            new DataItem("ParamBlock", new DataFormat[] {DataFormat.DF_INT32 }),
            new DataItem("Data type", new ListFormat[] {
                new ListFormat("Datatype only", 0, -1, new DataItem[] { 
                    new DataItem("Data type", new DataFormat[] { DataFormat.DF_INT32 })}),
                new ListFormat("Datatype, Prog Name, Proc Number", 0, -1, new DataItem[] { 
                    new DataItem("Data Type", new DataFormat[] { DataFormat.DF_INT32 }),
                    new DataItem("Prog Name", new DataFormat[] { DataFormat.DF_TRIOSTRING }),
                    new DataItem("Proc Number", new DataFormat[] { DataFormat.DF_INT32 })})
            }),
            new DataItem("Items", new ListFormat[] {
                new ListFormat("Int/Range", 1, -1, new DataItem[] { 
                    new DataItem("", new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_RANGE })}),
                new ListFormat("JalvadorString", 1, -1, new DataItem[] { 
                    new DataItem("", new DataFormat[] { DataFormat.DF_TRIOSTRING })})
            })
        };

        DataItem[] ArrayTestCommandData =
        {
            new DataItem("Array Test", new ListFormat[] {
                new ListFormat("Int-String-Int", 1, 4, new DataItem[] { 
                    new DataItem("int", new DataFormat[] { DataFormat.DF_INT32 }),
                    new DataItem("array 2", new ListFormat[] {
                        new ListFormat("INT-INT_RANGE", 1, 5, new DataItem[] { 
                            new DataItem("1", new DataFormat[] { DataFormat.DF_INT32 }),
                            new DataItem("two", new DataFormat[] { DataFormat.DF_INT32 }),
                            new DataItem("Three", new DataFormat[] { DataFormat.DF_RANGE })
                        })
                    }),
                    new DataItem("Data type", new DataFormat[] { DataFormat.DF_INT32 })
                })
            })
        };

        public void setARCallBack(ITECPResponseCallback callback) { m_ARCallback = callback; }
        public void setAR1CallBack(ITECPResponseCallback callback) { m_AR1Callback = callback; }

        public TECPClient(ITECPErrorCallback z_ErrorCallback, string localIpAddress, string remoteIpAddress, int port, uint TimeoutMultiplier)
        {
            m_Port = port;
            m_LocalIPAddress = localIpAddress;
            m_RemoteIPAddress = remoteIpAddress;
            m_connected = false;
            m_TECPResponseCallbacks = null;
            m_ErrorCallback = z_ErrorCallback;
            InitCommands();
            m_TECPMessageQueue = new Queue();
            m_TECPTransmittedList = new List<TECPTransmitMessage>();
            m_TimeoutMultiplier = TimeoutMultiplier;
        }

        public void SetScreenSize(Int16 width, Int16 height)
        {
            this.m_ScreenW = width;
            this.m_ScreenH = height;
        }

        public TECPErrorCode Init(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, int z_Platform, int z_WindowsVersion, int z_ConfigCRC, string z_IPAddress, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.IN]);
            cmd.m_DataItem[4].Value = z_Platform.ToString();
            cmd.m_DataItem[5].Value = z_WindowsVersion.ToString();
            cmd.m_DataItem[6].Value = ((((ushort)m_ScreenW) << 16) | ((ushort)m_ScreenH)).ToString();
            cmd.m_DataItem[7].Value = z_ConfigCRC.ToString();
            cmd.m_DataItem[8].Value = z_IPAddress;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_initCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                TECPErrorCode ret = SendSync(transMsg, out z_ErrorStr);
                if (ret == TECPErrorCode.NO_ERROR)
                {
                    if (transMsg.m_result != null)
                    {
                        if (z_Result == null)
                            z_Result = new ArrayList();
                        z_Result.Clear();
                        z_Result.Add(transMsg.m_result.m_data[6].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[7].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[8].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[0].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[1].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[2].m_Value);
                        z_Result.Add(transMsg.m_result.m_data[3].m_Value);

                        server.HMIFileName = (string)z_Result[0];
                        server.HMIFileSize = ((int)z_Result[1]);
                        server.PollTimeout = ((int)z_Result[2]);
                    }
                }
                return ret;
            }
        }

        public TECPErrorCode SetError(double z_Number, string z_Message, string z_ProgramName, int z_ProgramNumber, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.SE]);
            cmd.m_DataItem[0].Value = z_Number.ToString(System.Globalization.CultureInfo.InvariantCulture);
            cmd.m_DataItem[1].Value = z_Message;
            cmd.m_DataItem[2].Value = z_ProgramName;
            cmd.m_DataItem[3].Value = z_ProgramNumber.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_TECPResponseCallbacks);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode ActionEvent(double z_ID, double z_Event, string z_Data, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.AE]);
            cmd.m_DataItem[0].Value = z_ID.ToString(System.Globalization.CultureInfo.InvariantCulture);
            cmd.m_DataItem[1].Value = z_Event.ToString(System.Globalization.CultureInfo.InvariantCulture);
            cmd.m_DataItem[2].Value = z_Data;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_TECPResponseCallbacks);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode Execute(string z_Command, ref object z_Return, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.EX]);
            cmd.m_DataItem[0].Value = z_Command;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_TECPResponseCallbacks);
                return SendAsync(transMsg, out z_ErrorStr);
            }

            InspectorForm.AddExecuteLogMsg(z_Command, 1);
            TECPErrorCode ret = SendSync(transMsg, out z_ErrorStr);
            if (ret == TECPErrorCode.NO_ERROR)
            {
                z_Return = transMsg.m_result.m_data[0].m_Value;
            }
            if (z_Return != null)
            {
                InspectorForm.AddExecuteLogMsg((ret == TECPErrorCode.NO_ERROR) ? z_Return.ToString() : z_ErrorStr, 0);
            }
            return ret;
        }


#region File Transfer Commands
        /// <summary>
        /// Fetch a file from the controller.
        /// </summary>
        /// <param name="z_CRCSent">
        /// Indicates is a CRC has been included as part of the request.
        /// </param>
        /// <param name="z_CRC">
        /// The crc of the file to be got.
        /// </param>
        /// <param name="z_FileName">
        /// Indicates the name of the file that is to be read on the controller. The file to
        /// be fetched.
        /// </param>
        /// <param name="z_ToFileName">
        /// The name of the file locally. The file that will receive the contents of the 
        /// opened on the controller.
        /// </param>
        /// <param name="z_ErrorStr">
        /// The error messaage if any.
        /// </param>
        public TECPErrorCode FileGet(bool z_CRCSent, ref int z_CRC, string z_FileName, string z_ToFileName, ITECPFileTransCallback z_FileTransCallback, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            bool z_fileGot = false;
            TECPErrorCode err = FileGet(z_CRCSent, ref z_CRC, z_FileName, z_ToFileName, out z_fileGot, z_FileTransCallback, z_SyncMode, z_Timeout, out z_ErrorStr);
            if (err == TECPErrorCode.NO_ERROR)
            {
                if (!z_fileGot)
                {
                    TelteRix.WriteLine("Didn't get the file due to CRC match");
                }
            }
            return err;
        }

        /// <summary>
        /// Fetch a file from the controller.
        /// </summary>
        /// <param name="z_CRCSent">
        /// Indicates is a CRC has been included as part of the request.
        /// </param>
        /// <param name="z_CRC">
        /// The crc of the file to be got.
        /// </param>
        /// <param name="z_FileName">
        /// Indicates the name of the file that is to be read on the controller.The file to
        /// be fetched.
        /// </param>
        /// <param name="z_ToFileName">
        /// The name of the file locally. The file that will receive the contents of the 
        /// opened on the controller.
        /// </param>
        /// <param name="z_fileGot">
        /// Indicates if the file was received or not.
        /// </param>
        /// <param name="z_ErrorStr">
        /// The error messaage if any.
        /// </param>
        public TECPErrorCode FileGet(bool z_CRCSent, ref int z_CRC, string z_FileName, string z_ToFileName, out bool z_fileGot, ITECPFileTransCallback z_FileTransCallback, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                z_fileGot = false;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FG]);
            cmd.m_DataItem[0].Value = z_CRCSent ? "-1" : "0";
            cmd.m_DataItem[1].Value = z_CRC.ToString();
            cmd.m_DataItem[3].Value = z_FileName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.SetExtra(z_ToFileName);
            transMsg.m_FileData.m_WriteFilename = Path.GetTempFileName();
            transMsg.m_FileData.m_WriteFileStream = new FileStream(transMsg.m_FileData.m_WriteFilename, FileMode.Open, FileAccess.Write, FileShare.Write);
            transMsg.m_FileData.m_FileCRCEqual = false;
            transMsg.m_FileData.m_FileCRC = z_CRC;
            cmd.m_DataItem[2].Value = "0";  // Initially zero.
            transMsg.SetCallbacks(m_fileGetCallback);
            transMsg.m_FileData.m_FileGetBlockCount = 0;
            transMsg.m_FileGetUserCallback = z_FileTransCallback;

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                z_fileGot = false;
                return SendAsync(transMsg, out z_ErrorStr);
            }

            /**
             * Treat the command as a sync command and process the returned responses.
             */
            TECPErrorCode ret = SendSync(transMsg, out z_ErrorStr);
            z_fileGot = ((ret == TECPErrorCode.NO_ERROR) && (!transMsg.m_FileData.m_FileCRCEqual)) ? true : false;
            z_CRC = transMsg.m_FileData.m_FileCRC;
            return ret;
        }

        private TECPErrorCode FileGetNextBlock(int z_ClientHandle, int z_ServerHandle, SyncMode z_SyncMode, ulong z_Timeout, string z_ToFileName, TECPTransmitMessage transMsg)
        {
            if (transMsg == null) return TECPErrorCode.READFILE_ERROR;
            if (!m_connected)
            {
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FH]);
            cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
            cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
            transMsg.m_cmd = cmd;
            transMsg.SetExtra(z_ToFileName);
            transMsg.SetCallbacks(m_fileGetNextBlockCallback);

            string errorStr;
            /*
             * Can treat this as an asynchronous callback. No point in carrying out the 
             * requests synchronously as each of the responses must be received to 
             * successfully transfer a file. Completion/ Failure to receive response can be
             * determined via the timeout thread.
             */
            return SendAsync(transMsg, out errorStr);
        }

        /// <summary>
        /// Allows the client end of a file transfer to notify the server that an error has
        /// occurred, or a timeout has been encountered.
        /// </summary>
        /// <param name="z_ClientHandle">
        /// The client handle of the file being abored.
        /// </param>
        /// <param name="z_ServerHandle">
        /// The handle that the server knows the file by.
        /// </param>
        /// <param name="z_ErrorStr">
        /// The error messaage if any.
        /// </param>
        public TECPErrorCode FileAbort(int z_ClientHandle, int z_ServerHandle, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FA]);
            cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
            cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
            TECPTransmitMessage transmsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transmsg.SetCallbacks(m_fileAbortCallback);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transmsg, out z_ErrorStr);
            }
            return SendSync(transmsg, out z_ErrorStr);
        }

        public TECPErrorCode FileSend(string z_SourceFileName, string z_DestFileName, ProgramType type, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }

            Command cmd = new Command(m_Commands[(int)CommandIndex.FS]);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.m_FileData.m_ReadFilename = z_SourceFileName;

            try
            {
                transMsg.m_FileData.m_ReadFileStream = new FileStream(transMsg.m_FileData.m_ReadFilename, FileMode.Open, FileAccess.Read, FileShare.Read);
            }
            catch (Exception exception)
            {
                if (transMsg.m_FileData.m_ReadFileStream != null) { transMsg.m_FileData.m_ReadFileStream.Close(); transMsg.m_FileData.m_ReadFileStream = null; }
                z_ErrorStr = string.Format("Failed to open local file stream for '{0}': {1}", transMsg.m_FileData.m_ReadFilename, exception.Message);
                return TECPErrorCode.READFILE_ERROR;
            }

            transMsg.m_cmd.m_DataItem[0].Value = z_DestFileName;
            transMsg.m_cmd.m_DataItem[1].Value = ((int)type).ToString();
            transMsg.m_cmd.m_DataItem[2].Value = "0";

            /*
             * Populate the attribute and timestamp fields. This is quite run time poverty, 
             * but not sure is there is any other way to populate these fields.
             */
            FileInfo fileInfo = new FileInfo(transMsg.m_FileData.m_ReadFilename);
            transMsg.m_cmd.m_DataItem[3].Value = ((int)fileInfo.Attributes).ToString();
            transMsg.m_cmd.m_DataItem[4].Value = fileInfo.LastWriteTime.ToString();
            transMsg.m_cmd.m_DataItem[5].Value = "1";  // Previously overwrite, now is additional flags.
            transMsg.SetCallbacks(m_fileSendCallback);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }

            /**
             * Treat the command as a sync command and process the returned responses.
             */
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode FileSend(string z_SourceFileName, string z_DestFileName, string type, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            try
            {
                ProgramType ptype = (ProgramType)Enum.Parse(typeof(ProgramType), type, true);
                return this.FileSend(z_SourceFileName, z_DestFileName, ptype, z_SyncMode, z_Timeout, out z_ErrorStr);
            }
            catch
            {
                z_ErrorStr = "Invalid program type: " + type;
                return TECPErrorCode.PARAMETER_ERROR;
            }
        }

        public TECPErrorCode FileSendNextBlock(int z_ClientHandle, int z_ServerHandle, SyncMode z_SyncMode, ulong z_Timeout, TECPTransmitMessage transMsg)
        {
            if (!m_connected)
            {
                return TECPErrorCode.CONNECT_ERROR;
            }

            Command cmd = new Command(m_Commands[(int)CommandIndex.FT]);
            cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
            cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
            cmd.m_DataItem[2].Value = "0";
            transMsg.m_cmd = cmd;
            transMsg.SetCallbacks(m_fileSendCallback);

            string errorStr;
            /*
             * Can treat this as an asynchronous callback. No point in carrying out the 
             * requests synchronously as each of the responses must be received to 
             * successfully transfer a file. Completion/ Failure to receive response can be
             * determined via the timeout thread.
             */
            return SendAsync(transMsg, out errorStr);
        }
        /// <param name="z_ShortFormat">
        /// Allows the list to be returned in short or long format.
        /// </param>
        /// <param name="z_Wildcard">
        /// Allows a filter to be specified for the type of files to be listed.
        /// </param>
        /// <param name="z_Flags">
        /// Additional information to determine the list operation.
        /// </param>
        /// <param name="z_Result">
        /// The client portion can be specified.
        /// </param>
        /// <returns>
        /// Returns an error code. TECPErrorCode.NO_ERROR on success.
        /// </returns>
        public TECPErrorCode FileList(int z_ShortFormat, string z_Wildcard, int z_Flags, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FL]);

            cmd.m_DataItem[0].Value = z_ShortFormat.ToString();
            cmd.m_DataItem[1].Value = "0";
            cmd.m_DataItem[2].Value = z_Wildcard;
            cmd.m_DataItem[3].Value = z_Flags.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.m_extra = z_Result;
            transMsg.SetCallbacks(m_fileListCallback);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                TECPErrorCode ret = SendSync(transMsg, out z_ErrorStr);
                if (ret == TECPErrorCode.NO_ERROR)
                {
                    z_Result = (System.Collections.ArrayList)transMsg.m_extra;
                }
                return ret;
            }
        }

        public TECPErrorCode FileListNext(int z_ClientHandle, int z_ServerHandle, SyncMode z_SyncMode, ulong z_Timeout, TECPTransmitMessage transMsg)
        {
            if (!m_connected)
            {
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FM]);
            cmd.m_DataItem[0].Value = z_ClientHandle.ToString();
            cmd.m_DataItem[1].Value = z_ServerHandle.ToString();
            transMsg.m_cmd = cmd;
            transMsg.SetCallbacks(m_fileListCallback);

            string errorStr;
            return SendAsync(transMsg, out errorStr);
        }

        public TECPErrorCode FileDelete(string z_FileName, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FD]);
            cmd.m_DataItem[0].Value = z_FileName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_fileDeleteCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode FileRename(string z_SrcFileName, string z_DstFileName, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FR]);
            cmd.m_DataItem[0].Value = z_SrcFileName;
            cmd.m_DataItem[1].Value = z_DstFileName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.SetCallbacks(m_fileRenameCallback);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode FileCopy(bool z_Overwrite, string z_SrcFileName, string z_DstFileName, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.FC]);
            cmd.m_DataItem[0].Value = z_Overwrite.ToString();
            cmd.m_DataItem[1].Value = z_SrcFileName;
            cmd.m_DataItem[2].Value = z_DstFileName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_fileCopyCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode DirectoryChange(string z_DirName, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.DC]);
            cmd.m_DataItem[0].Value = z_DirName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_TECPResponseCallbacks);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode DirectoryMake(string z_DirName, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.DM]);
            cmd.m_DataItem[0].Value = z_DirName;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_TECPResponseCallbacks);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }
#endregion //File transfer commands

        static string ObjectToString(object value)
        {
            if (value == null)
                return string.Empty;

            Type type = value.GetType();
            if (type == typeof(double))
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            if (type == typeof(float))
                return ((float)value).ToString(CultureInfo.InvariantCulture);

            return value.ToString();
        }

        public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber, object z_Value, DataFormat z_Format, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            TECPErrorCode ret;
            Command cmd = new Command(m_Commands[(int)CommandIndex.VS]);

            cmd.m_DataItem[0].Value = z_Name;
            cmd.m_DataItem[1].Value = z_Program ?? string.Empty;
            cmd.m_DataItem[2].Value = z_ProcessNumber.ToString();
            cmd.m_DataItem[3].SelectedDataFormat = z_Format;
            cmd.m_DataItem[3].Value = ObjectToString(z_Value);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varSetCallback);
                ret = SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                ret = SendSync(transMsg, out z_ErrorStr);
            }
            return ret;
        }

        public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber, double z_Value, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return VarSet(z_Name, z_Program, z_ProcessNumber, z_Value, DataFormat.DF_NUMBER, z_SyncMode, z_Timeout, out z_ErrorStr);
        }
        public TECPErrorCode VarSet(string z_Name, string z_Program, int z_ProcessNumber, string z_Value, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return VarSet(z_Name, z_Program, z_ProcessNumber, z_Value, DataFormat.DF_TRIOSTRING, z_SyncMode, z_Timeout, out z_ErrorStr);
        }

        public TECPErrorCode VarInfo(string z_Name, string z_Program, out object z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_Result = null;
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.VI]);

            cmd.m_DataItem[0].Value = z_Name;
            cmd.m_DataItem[1].Value = z_Program;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varInfoCallback);
                z_Result = null;
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                TECPErrorCode ret = SendSync(transMsg, out z_ErrorStr);
                if (ret == TECPErrorCode.NO_ERROR)
                {
                    if ((transMsg.m_result != null) && (transMsg.m_result.m_data.Length > 0))
                    {
                        z_Result = transMsg.m_result.m_data[0].m_Value;
                        server.SetVariableInfo(z_Name, z_Program, (int)z_Result);
                    }
                    else
                    {
                        z_Result = null;
                    }
                }
                else
                {
                    z_Result = null;
                }
                return ret;
            }
        }

        public TECPErrorCode VarGet(string z_Name, string z_Program, int z_ProcessNumber, out object z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_Result = null;
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.VG]);
            cmd.m_DataItem[0].Value = z_Name;
            cmd.m_DataItem[1].Value = z_Program ?? string.Empty;
            cmd.m_DataItem[2].Value = z_ProcessNumber.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varGetCallback);
                z_Result = null;
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                err = SendSync(transMsg, out z_ErrorStr);
                if (err == TECPErrorCode.NO_ERROR)
                {
                    if (transMsg.m_result != null)
                    {
                        z_Result = transMsg.m_result.m_data[0].m_Value;
                    }
                    else
                    {
                        z_Result = null;
                    }
                }
                else
                {
                    z_Result = null;
                }
            }
            return err;
        }

        public TECPErrorCode ListProgs(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.LP]);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.SetCallbacks(m_listProgsCallback);
            transMsg.m_extra = z_Result;

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                err = SendSync(transMsg, out z_ErrorStr);
                if (err == TECPErrorCode.NO_ERROR)
                {
                    z_Result = (System.Collections.ArrayList)transMsg.m_extra;
                }
            }
            return err;
        }

        public TECPErrorCode ListProcs(ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.LR]);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.m_extra = z_Result;

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                err = SendSync(transMsg, out z_ErrorStr);
                if (err == TECPErrorCode.NO_ERROR)
                {
                    z_Result = new ArrayList();
                    for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems.Length; i++)
                    {
                        z_Result.Add(new  TECPProcData(int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][0].m_Value.ToString()), transMsg.m_result.m_data[0].m_ListItems[i][1].m_Value.ToString(), int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][2].m_Value.ToString())));
                    }
                }
            }
            return err;
        }

        public TECPErrorCode SetVarListChunkSize(uint z_VarListChunkSize)
        {
            if (z_VarListChunkSize > MAX_VAR_LIST_CHUNK_SIZE)
            {
                return TECPErrorCode.INVALID_CHUNK_SIZE;
            }
            m_VarListChunkSize = z_VarListChunkSize;
            return TECPErrorCode.NO_ERROR;
        }

        public TECPErrorCode ListVars(string z_ProgName, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }

            Command cmd = new Command(m_Commands[(int)CommandIndex.LV]);
            cmd.m_DataItem[0].Value = z_ProgName;
            cmd.m_DataItem[1].Value = "0";
            cmd.m_DataItem[2].Value = ((int)(m_VarListChunkSize - 1)).ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            transMsg.SetCallbacks(m_varListCallback);
            transMsg.m_extra = z_Result;


            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                err = SendSync(transMsg, out z_ErrorStr);
                if (err == TECPErrorCode.NO_ERROR)
                {
                    z_Result = (System.Collections.ArrayList)transMsg.m_extra;
                }
            }
            return err;
        }

        private TECPErrorCode ListVarsNext(TECPTransmitMessage z_TransMsg)
        {
            if (!m_connected)
            {
                return TECPErrorCode.CONNECT_ERROR;
            }
            int startIdx = int.Parse(z_TransMsg.m_cmd.m_DataItem[1].Value) + ((int)m_VarListChunkSize);
            int endIdx = int.Parse(z_TransMsg.m_cmd.m_DataItem[2].Value) + ((int)m_VarListChunkSize);
            z_TransMsg.m_cmd.m_DataItem[1].Value = startIdx.ToString();
            z_TransMsg.m_cmd.m_DataItem[2].Value = endIdx.ToString();

            string errorStr;
            return SendAsync(z_TransMsg, out errorStr);
        }

        public TECPErrorCode ParamBlockP0(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber, ArrayList z_Items, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return ParamBlockDefineAppend(z_blockNumber, z_type, z_progName, z_processNumber, z_Items, z_SyncMode, z_Timeout, true, out z_ErrorStr);
        }

        public TECPErrorCode ParamBlockP1(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber, ArrayList z_Items, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return ParamBlockDefineAppend(z_blockNumber, z_type, z_progName, z_processNumber, z_Items, z_SyncMode, z_Timeout, false, out z_ErrorStr);
        }

        public TECPErrorCode CurrentStatus(int z_currStatus, int z_AssocDataInt, string z_AssocDataString, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.CS]);
            cmd.m_DataItem[0].Value = z_currStatus.ToString();
            cmd.m_DataItem[1].Value = z_AssocDataInt.ToString();
            cmd.m_DataItem[2].Value = z_AssocDataString;
            cmd.m_DataItem[2].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, SyncMode.ASYNC, 0);
            transMsg.m_noResponse = true;
            return SendAsync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode AsyncRequest(int z_ARMask, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.AR]);
            cmd.m_DataItem[0].Value = z_ARMask.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, SyncMode.ASYNC, 0);
            transMsg.SetCallbacks(m_ARCallback);
            return SendAsync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode AsyncRequest1(int z_ARMask, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }

            Command cmd = new Command(m_Commands[(int)CommandIndex.AR1]);

            //Create item choices: 1 items 
            //Create choice 1 with 1 items
            cmd.m_DataItem[0].Value = "1";
            cmd.m_DataItem[0].SelectedDataFormat = DataFormat.DF_INT32;
            cmd.m_DataItem[0].m_ListFormatOptions[0].m_ListItems[0].Value = z_ARMask.ToString();
            cmd.m_DataItem[0].m_ListFormatOptions[0].m_ListItems[0].SelectedDataFormat = DataFormat.DF_INT32;

            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, SyncMode.ASYNC, 0);
            transMsg.SetCallbacks(m_AR1Callback);
            return SendAsync(transMsg, out z_ErrorStr);
        }



        /// <summary>
        /// Sets up the parameters to either define or append ParamBlocks. Based on the value of the Boolean 'z_Define', in 
        /// essence this function does identical stuff.
        /// </summary>
        /// <param name="z_blockNumber">
        /// The number of the paramblock that is being either defined or appended to.
        /// </param>
        /// <param name="z_type">
        /// The type of additional information that is required to complete the definition of the parameter block.
        /// </param>
        /// <param name="z_progName">
        /// The name of the program. This is only applicable if the type is a user defined datatype.
        /// </param>
        /// <param name="z_processNumber">
        /// The process number. Again for the case of a user defined datatype.
        /// </param>
        /// <param name="z_Items">
        /// This is the collection of variable names that is to be used either to make up the parambolock or added to it.
        /// Each variable name must be an instance of a string class.
        /// </param>
        /// <param name="z_SyncMode">
        /// The synchronous mode that this function should be operating under.
        /// </param>
        /// <param name="z_Timeout">
        /// If it is to operate in the asynchronous call the timeout that is to be used.
        /// </param>
        /// <param name="z_Define">
        /// Indicates if it is to define a new parambolock or append to an existing paramblock.
        /// </param>
        /// <param name="z_ErrorStr">
        /// An error message if it occurs.
        /// </param>
        private TECPErrorCode ParamBlockDefineAppend(uint z_blockNumber, uint z_type, string z_progName, int z_processNumber, ArrayList z_Items, SyncMode z_SyncMode, 
            ulong z_Timeout, bool z_Define, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[z_Define ? (int)CommandIndex.P0 : (int)CommandIndex.P1]);
            cmd.m_DataItem[0].Value = z_blockNumber.ToString();
            cmd.m_DataItem[0].SelectedDataFormat = DataFormat.DF_INT32;

            switch (z_type)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    cmd.m_DataItem[1].m_SelectedListFormatIdx = 0;
                    cmd.m_DataItem[1].m_ListFormatOptions[0].m_ListItems[0].Value = z_type.ToString();
                    cmd.m_DataItem[1].m_ListFormatOptions[0].m_ListItems[0].SelectedDataFormat = DataFormat.DF_INT32;
                    cmd.m_DataItem[1].Value = "1";  // One item to be filled in. The data type.
                    break;
                case 4:
                    cmd.m_DataItem[1].m_SelectedListFormatIdx = 1;
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[0].Value = z_type.ToString();
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[0].SelectedDataFormat = DataFormat.DF_INT32;
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[1].Value = z_progName;
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[1].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[2].Value = z_processNumber.ToString();
                    cmd.m_DataItem[1].m_ListFormatOptions[1].m_ListItems[2].SelectedDataFormat = DataFormat.DF_INT32;
                    cmd.m_DataItem[1].Value = "3";  // Three items to be filled. Type, progname, and process number.
                    break;
                default:
                    break;
            }

            switch (z_type)
            {
                case 0:
                case 1:
                case 4:
                    // String list.
                    cmd.m_DataItem[2].m_SelectedListFormatIdx = 1;
                    for (int i = 0; i < z_Items.Count; i++)
                    {
                        cmd.m_DataItem[2].m_ListFormatOptions[1].m_ListItems[i].Value = (string)z_Items[i];
                        cmd.m_DataItem[2].m_ListFormatOptions[1].m_ListItems[i].SelectedDataFormat = DataFormat.DF_TRIOSTRING;
                    }
                    cmd.m_DataItem[2].Value = z_Items.Count.ToString();
                    break;
                case 2:
                case 3:
                    // Value list.
                    cmd.m_DataItem[2].m_SelectedListFormatIdx = 0;
                    for (int i = 0; i < z_Items.Count; i++)
                    {
                        if (z_Items[i] is int)
                        {
                            cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].Value = z_Items[i].ToString();
                            cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].SelectedDataFormat = DataFormat.DF_INT32;
                        }
                        else
                        {
                            cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].Value = (string)z_Items[i];
                            cmd.m_DataItem[2].m_ListFormatOptions[0].m_ListItems[i].SelectedDataFormat = DataFormat.DF_RANGE;
                        }
                    }
                    cmd.m_DataItem[2].Value = z_Items.Count.ToString();
                    break;
                default:
                    break;
            }

            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                return SendSync(transMsg, out z_ErrorStr);
            }
        }

        public TECPErrorCode ParamBlockP2(int z_blockNumber, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.P2]);
            cmd.m_DataItem[0].Value = z_blockNumber.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            else
            {
                err = SendSync(transMsg, out z_ErrorStr);
                if ((err == TECPErrorCode.NO_ERROR) && (transMsg.m_result != null))
                {
                    if (z_Result == null)
                    {
                        z_Result = new ArrayList();
                    }
                    z_Result.Clear();
                    z_Result.Add(transMsg.m_result.m_data[0].m_Value);
                }
            }
            return err;
        }

        public TECPErrorCode ParamBlockP3(int z_blockNumber, int z_axisType, ref TECPParamBlockValue[] z_Result, out int z_varCount, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return ParamBlockGetValues(z_blockNumber, z_axisType, true, ref z_Result, out z_varCount, z_SyncMode, z_Timeout, out z_ErrorStr);
        }

        public TECPErrorCode ParamBlockP4(int z_blockNumber, int z_axisType, ref TECPParamBlockValue[] z_Result, out int z_varCount, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            return ParamBlockGetValues(z_blockNumber, z_axisType, false, ref z_Result, out z_varCount, z_SyncMode, z_Timeout, out z_ErrorStr);
        }

        public TECPErrorCode ParamBlockGetValues(int z_blockNumber, int z_axisType, bool z_GetAll, ref TECPParamBlockValue[] z_Result, out int valueCount, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                valueCount = 0;
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[z_GetAll ? (int)CommandIndex.P3 : (int)CommandIndex.P4]);
            cmd.m_DataItem[0].Value = z_blockNumber.ToString();
            cmd.m_DataItem[1].Value = z_axisType.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varGetCallback);
                valueCount = 0;
                return SendAsync(transMsg, out z_ErrorStr);
            }
            int temp = 0;
            err = SendSync(transMsg, out z_ErrorStr);
            if (err == TECPErrorCode.NO_ERROR)
            {
                if ((transMsg.m_result != null) && (transMsg.m_result.m_data != null) && (transMsg.m_result.m_data.Length == 1))
                {
                    if (transMsg.m_result.m_data[0].m_ListItems.Length > z_Result.Length)
                    {
                        TECPParamBlockValue[] newResult = new TECPParamBlockValue[transMsg.m_result.m_data[0].m_ListItems.Length];
                        Array.Copy(z_Result, newResult, z_Result.Length);
                        z_Result = newResult;
                    }
                    for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems.Length; i++)
                    {
                        if (z_Result[i] == null)
                        {
                            z_Result[i] = new TECPParamBlockValue(int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][0].m_Value.ToString()), transMsg.m_result.m_data[0].m_ListItems[i][1]);
                        }
                        else
                        {
                            z_Result[i].m_Idx = int.Parse(transMsg.m_result.m_data[0].m_ListItems[i][0].m_Value.ToString());
                            z_Result[i].m_Data = transMsg.m_result.m_data[0].m_ListItems[i][1];
                        }
                    }
                    temp = transMsg.m_result.m_data[0].m_ListItems.Length;
                }
                else
                {
                    temp = 0;
                    TelteRix.WriteLine("Problem reading parameter block {0}", z_blockNumber);
                }
            }
            valueCount = temp;
            server.SetParameterBlock(z_blockNumber, z_axisType, z_Result, valueCount);
            return err;
        }

        /// <summary>
        /// Gets the list of definitions within a given Parameterblock.
        /// </summary>
        /// <param name="z_blockNumber">
        /// The parameter block in question.
        /// </param>
        /// <param name="z_Result">
        /// The returned result. Parameter block numbers and contents.
        /// </param>
        /// <param name="z_ErrorStr">
        /// Any error if any occured.
        /// </param>
        public TECPErrorCode ParamBlockP7(int z_blockNumber, ref ArrayList z_Result, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            TECPErrorCode err = TECPErrorCode.NO_ERROR;
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.P7]);
            cmd.m_DataItem[0].Value = z_blockNumber.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varGetCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            err = SendSync(transMsg, out z_ErrorStr);
            if (err == TECPErrorCode.NO_ERROR)
            {
                z_Result = new ArrayList();
                if (transMsg.m_result != null)
                {
                    // Configure the first branch of the list, which is the parameter block 'TYPES'.                    
                    ArrayList stringBranch = new ArrayList();
                    for (int i = 0; i < transMsg.m_result.m_data[0].m_ListItems[0].Length; i++)
                    {
                        stringBranch.Add(transMsg.m_result.m_data[0].m_ListItems[0][i].m_Value);
                    }
                    z_Result = new ArrayList();
                    z_Result.Add(stringBranch);

                    // Configure the second branch, which is the parameter block 'CONTENTS'.
                    stringBranch = new ArrayList();
                    int num =  int.Parse(transMsg.m_result.m_data[1].m_Value.ToString());
                    for (int i = 0; i < num; i++)
                    {
                        stringBranch.Add(transMsg.m_result.m_data[1].m_ListItems[0][i].m_Value);
                    }

                    z_Result.Add(stringBranch);
                }
            }
            return err;
        }

        public TECPErrorCode ParamBlockP8(uint z_blockNumber, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.P8]);
            cmd.m_DataItem[0].Value = z_blockNumber.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varGetCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode WriteChannel(int z_ChannelNo, string z_Message, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.WC]);
            cmd.m_DataItem[0].Value = z_ChannelNo.ToString();
            cmd.m_DataItem[1].Value = z_Message;
            TelteRix.WriteLine("WriteChannel");
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                transMsg.SetCallbacks(m_varGetCallback);
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        /// <summary>
        /// This is just to keep the connection active.
        /// </summary>
        public TECPErrorCode TimeoutPoll(SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.PL]);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode Timestamp(SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.TS]);
            cmd.m_DataItem[0].Value = DateTime.Now.ToString("s", CultureInfo.InvariantCulture);
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);
            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public TECPErrorCode SetDigitalOutput(int z_FirstOutput, int z_LastOutput, int z_State, SyncMode z_SyncMode, ulong z_Timeout, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            Command cmd = new Command(m_Commands[(int)CommandIndex.OP]);
            cmd.m_DataItem[0].Value = z_FirstOutput.ToString();
            cmd.m_DataItem[1].Value = z_LastOutput.ToString();
            cmd.m_DataItem[2].Value = z_State.ToString();
            TECPTransmitMessage transMsg = new TECPTransmitMessage(cmd, z_SyncMode, z_Timeout);

            if ((z_SyncMode == SyncMode.ASYNC) || (z_SyncMode == SyncMode.ASYNC_TIMEOUT))
            {
                return SendAsync(transMsg, out z_ErrorStr);
            }
            return SendSync(transMsg, out z_ErrorStr);
        }

        public void SetResponseCallbacks(ITECPResponseCallback z_responseCallbacks)
        {
            m_TECPResponseCallbacks = z_responseCallbacks;
        }

        private void InitCommands()
        {
            m_Commands = new Command[(int)CommandIndex.COMMANDS];

            m_Commands[(int)CommandIndex.IN] = new Command("Initialisation", "IN", 9,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_STRLEN },
                new string[] { "Engine Major", "Engine Minor", "TECP Major", "TECP Minor", "Platform", "Windows Version", "Window size", "CRC", "IP" });

            m_Commands[(int)CommandIndex.SE] = new Command("Set Error", "SE", 4,
                new DataFormat[] { DataFormat.DF_NUMBER, DataFormat.DF_STRLEN, DataFormat.DF_STRLEN, DataFormat.DF_INT32 },
                new string[] { "Number", "Message", "Program Name", "Program Number" });

            m_Commands[(int)CommandIndex.AE] = new Command("Action Event", "AE", 3,
                new DataFormat[] { DataFormat.DF_NUMBER, DataFormat.DF_NUMBER, DataFormat.DF_STRLEN },
                new string[] { "Id", "Event", "Data" });

            m_Commands[(int)CommandIndex.EX] = new Command("Execute", "EX", 1,
                new DataFormat[] { DataFormat.DF_STRLEN },
                new string[] { "Command" });

            m_Commands[(int)CommandIndex.FG] = new Command("File Get", "FG", 4,
                new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_STRLEN },
                new string[] { "CRC sent", "CRC", "Client Handle", "FileName" });

            m_Commands[(int)CommandIndex.FH] = new Command("File Get Next Block", "FH", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "Client Handle", "Server Handle" });

            m_Commands[(int)CommandIndex.FA] = new Command("File Abort", "FA", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "Client Handle", "Server Handle" });

            m_Commands[(int)CommandIndex.FS] = new Command("File Send", "FS", 7,
                new DataFormat[] { DataFormat.DF_STRLEN, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_TIME, DataFormat.DF_BOOL, DataFormat.DF_RAW },
                new string[] { "FileName", "FileType", "Client Handle", "Attribs", "TimeStamp", "EOF", "File Contents" });

            m_Commands[(int)CommandIndex.FT] = new Command("File Send Next Block", "FT", 4,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_BOOL, DataFormat.DF_RAW },
                new string[] { "Client Handle", "Server Handle", "EOF", "File Contents" });

            m_Commands[(int)CommandIndex.FL] = new Command("File List", "FL", 4,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_STRLEN, DataFormat.DF_INT32 },
                new string[] { "Short format", "Client Handle", "Wildcard", "Flags" });

            m_Commands[(int)CommandIndex.FM] = new Command("File List Next", "FM", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "Client Handle", "Server Handle" });

            m_Commands[(int)CommandIndex.FD] = new Command("File Delete", "FD", 1,
                new DataFormat[] { DataFormat.DF_STRLEN },
                new string[] { "Filename" });

            m_Commands[(int)CommandIndex.FR] = new Command("File Rename", "FR", 2,
                new DataFormat[] { DataFormat.DF_STRLEN, DataFormat.DF_STRLEN },
                new string[] { "Source filname", "Dest filename" });

            m_Commands[(int)CommandIndex.FC] = new Command("File Copy", "FC", 3,
                new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_STRLEN, DataFormat.DF_STRLEN },
                new string[] { "Overwrite", "Source filname", "Dest filename" });

            m_Commands[(int)CommandIndex.DC] = new Command("Directory Change", "DC", 1,
                new DataFormat[] { DataFormat.DF_STRLEN },
                new string[] { "Directory Name" });

            m_Commands[(int)CommandIndex.DM] = new Command("Directory Make", "DM", 1,
                new DataFormat[] { DataFormat.DF_STRLEN },
                new string[] { "Directory Name" });

            m_Commands[(int)CommandIndex.VS] = new Command("Variable Set", "VS", 4,
                new DataItem[] {
                    new DataItem("Name",new DataFormat[] { DataFormat.DF_TRIOSTRING }),
                    new DataItem("Program",new DataFormat[] { DataFormat.DF_TRIOSTRING }),
                    new DataItem("Process number",new DataFormat[] { DataFormat.DF_INT32 }),
                    new DataItem("Value",new DataFormat[] { DataFormat.DF_NUMBER, DataFormat.DF_TRIOSTRING })},
                new string[] { "Name", "Program", "Process number", "Value" });

            m_Commands[(int)CommandIndex.VI] = new Command("Variable Information", "VI", 2,
                new DataFormat[] { DataFormat.DF_TRIOSTRING, DataFormat.DF_TRIOSTRING },
                new string[] { "Name", "Program" });


            m_Commands[(int)CommandIndex.VG] = new Command("Variable Get", "VG", 3,
                new DataFormat[] { DataFormat.DF_TRIOSTRING, DataFormat.DF_TRIOSTRING, DataFormat.DF_INT32 },
                new string[] { "Name", "Program", "Process number" });

            m_Commands[(int)CommandIndex.P0] = new Command("ParamBlock Define", "P0", 3, P0P1CommandData, new string[] { "ParamBlock", "Data type", "Items" });

            m_Commands[(int)CommandIndex.P1] = new Command("ParamBlock Append", "P1", 3, P0P1CommandData, new string[] { "ParamBlock", "Data type", "Items" });

            m_Commands[(int)CommandIndex.P2] = new Command("ParamBlock Count", "P2", 1,
                new DataFormat[] { DataFormat.DF_INT32 },
                new string[] { "ParamBlock" });

            m_Commands[(int)CommandIndex.P3] = new Command("ParamBlock Get All", "P3", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "ParamBlock", "Axis number" });

            m_Commands[(int)CommandIndex.P4] = new Command("ParamBlock Get Changed", "P4", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "ParamBlock", "Axis number" });

            m_Commands[(int)CommandIndex.P7] = new Command("ParamBlock List", "P7", 1,
                new DataFormat[] { DataFormat.DF_INT32 },
                new string[] { "ParamBlock" });

            m_Commands[(int)CommandIndex.P8] = new Command("ParamBlock Delete", "P8", 1,
                new DataFormat[] { DataFormat.DF_INT32 },
                new string[] { "ParamBlock" });

            m_Commands[(int)CommandIndex.LP] = new Command("List Progs", "LP", 0, new DataFormat[] { }, new string[] { });

            m_Commands[(int)CommandIndex.LR] = new Command("List Procs", "LR", 0, new DataFormat[] { }, new string[] { });

            m_Commands[(int)CommandIndex.LV] = new Command("List Vars", "LV", 3, 
                new DataFormat[] { DataFormat.DF_TRIOSTRING, DataFormat.DF_INT32, DataFormat.DF_INT32, },
                new string[] { "Prog Name", "Start Idx", "End Idx" });

            m_Commands[(int)CommandIndex.CS] = new Command("Current Status", "CS", 3,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_TRIOSTRING },
                new string[] { "Information enumeration", "Associated Data (int)", "Associated Data (string)" });


            m_Commands[(int)CommandIndex.AR] = new Command("Asynchronous Request", "AR", 1,
                new DataFormat[] { DataFormat.DF_INT32 },
                new string[] { "BitMask" });

            m_Commands[(int)CommandIndex.WC] = new Command("Write Channel", "WC", 2,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_STRLEN },
                new string[] { "Channel number", "Message" });

            m_Commands[(int)CommandIndex.PL] = new Command("Timeout Poll", "PL", 0, new DataFormat[] { }, new string[] { });

            m_Commands[(int)CommandIndex.TS] = new Command("Timestamp", "TS", 1,
                new DataFormat[] { DataFormat.DF_STRLEN },
                new string[] { "Timestamp" });

            m_Commands[(int)CommandIndex.OP] = new Command("Output", "OP", 3,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32 },
                new string[] { "FirstOutput", "LastOutput", "State" });

            m_Commands[(int)CommandIndex.T1] = new Command("Test Message 1", "T1", 4,
                new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_STRLEN, DataFormat.DF_STRLEN, DataFormat.DF_BOOL },
                new string[] { "Int32", "String(len)", "String(Zero)", "Bool" });

            m_Commands[(int)CommandIndex.T2] = new Command("Test Message 2", "T2", 4,
                new DataFormat[] { DataFormat.DF_WSTRLEN, DataFormat.DF_WSTRLEN, DataFormat.DF_RAW, DataFormat.DF_BOOL },
                new string[] { "WString(zero)", "WString(len)", "Raw", "Bool" });

            m_Commands[(int)CommandIndex.T3] = new Command("Test Message 3", "T3", 1,
                ArrayTestCommandData,
                new string[] { "Array" });

            m_Commands[(int)CommandIndex.TU] = new Command("Test Invalid Command", "TU", 0, new DataFormat[] { }, new string[] { });


            DataItem[] EventMaskData =
            {
                new DataItem("EventMask",new ListFormat[] {
                    new ListFormat("BitmaskList",1,-1,new DataItem[]{ 
                        new DataItem("Bitmask",new DataFormat[] { DataFormat.DF_INT32 }) 
                    })
                })// End of EventMask
            };

            m_Commands[(int)CommandIndex.AR1] = new Command("Asynchronous Request1", "AS", 1,
                EventMaskData,
                new string[] { "List Of BitMasks" });


            m_Commands[(int)CommandIndex.IN].m_DataItem[0].Value = Constants.ENGINE_VERSION_MAJOR.ToString();
            m_Commands[(int)CommandIndex.IN].m_DataItem[1].Value = Constants.ENGINE_VERSION_MINOR.ToString();
            m_Commands[(int)CommandIndex.IN].m_DataItem[2].Value = Constants.ENGINE_VERSION_BUILD.ToString();
            m_Commands[(int)CommandIndex.IN].m_DataItem[3].Value = Constants.ENGINE_VERSION_REVISION.ToString();

            // fill the hash table that includes all valid command presented by the server
            m_correctResp = new Hashtable();
            Command[] list;
            list = (new Command[]{
                new Command("Error", "er", 2,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_STRLEN },
                    new string[] { "Error Code", "Message String" })
            });
            addToHash(list);
            
            list = (new Command[]{
                new Command("Initialisation", "in", 9,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_TIME, DataFormat.DF_TRIOSTRING, DataFormat.DF_INT32, DataFormat.DF_INT32 },
                    new string[] { "Server Major", "Server Minor", "TECP Major", "TECP Minor", "Max paramblock items", "Current Time", "HMI file name", "HMI file size", "Polling timeout" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Set Error", "se", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Action Event", "ae", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Execute", "ex", 1,
                    new DataFormat[] { DataFormat.DF_STRLEN },
                    new string[] { "value" })
            });
            addToHash(list);

            list = (new Command[] {
                new Command("File Get", "fg", 2, 
                    new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_INT32 },
                    new string[] { "Files are same", null }),
                new Command("File Get", "fg", 9,
                    new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_BOOL, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_TIME, DataFormat.DF_RAW },
                    new string[] { "Files are same", "Client handle", "Server handle", "EOF", "File size", "CRC", "File Attr", "File Timestamp", "File Contents" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Get Next Block", "fh", 4,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_BOOL, DataFormat.DF_RAW },
                    new string[] { "Client handle", "Server Handle", "EOF", "File contents" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Abort", "fa", 3,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_STRLEN },
                    new string[] { "Client handle", "Server handle", "Message" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Send", "fs", 2,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                    new string[] { "Client handle", "Server handle" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Send Next Block", "ft", 2,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_INT32 },
                    new string[] { "Client handle", "Server handle" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File List", "fl", 4,
                    new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_ARRAY },
                    new string[] { "EOL", "Client Handle", "Server Handle", "Listing" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File List Next", "fm", 4,
                    new DataFormat[] { DataFormat.DF_BOOL, DataFormat.DF_INT32, DataFormat.DF_INT32, DataFormat.DF_ARRAY },
                    new string[] { "EOL", "Client Handle", "Server Handle", "Listing" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Delete", "fd", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Rename", "fr", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("File Copy", "fc", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Directory Change", "dc", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Directory Make", "dm", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Variable Set", "vs", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Variable Information", "vi", 1,
                    new DataFormat[] { DataFormat.DF_INT32 },
                    new string[] { "Data type" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Variable Get", "vg", 1,
                    new DataFormat[] { DataFormat.DF_TRIOSTRING },
                    new string[] { "Value" }),
                new Command("Variable Get", "vg", 1,
                    new DataFormat[] { DataFormat.DF_NUMBER },
                    new string[] { "Value" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Define", "p0", 0, new DataFormat[] {}, new string[] {}),
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Append", "p1", 0, new DataFormat[] {}, new string[] {}),
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Count", "p2", 1,
                    new DataFormat[] { DataFormat.DF_INT32 },
                    new string[] { "Element count" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Get All", "p3", 1,
                    new DataFormat[] { DataFormat.DF_ARRAY },
                    new string[] { "data" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Get Changed", "p4", 1,
                    new DataFormat[] { DataFormat.DF_ARRAY },
                    new string[] { "data" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock List", "p7", 2,
                    new DataFormat[] { DataFormat.DF_LIST, DataFormat.DF_LIST },
                    new string[] { "Data type", "Param block contents" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("ParamBlock Delete", "p8", 0,
                    new DataFormat[] { },
                    new string[] { })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("List Progs", "lp", 1,
                    new DataFormat[] { DataFormat.DF_ARRAY },
                    new string[] { "data" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("List Procs", "lr", 1,
                    new DataFormat[] { DataFormat.DF_ARRAY },
                    new string[] { "data" })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("List Vars", "lv", 2,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_ARRAY },
                    new string[] { "Number", "data" })
            });
            addToHash(list);

            list = (new Command[] {
                new Command("Async request", "ar", 1,
                    new DataFormat[] { DataFormat.DF_INT32 },
                    new string[] { "bitmask", }),
                new Command("Async request", "ar", 1,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_TRIOSTRING },
                    new string[] { "bitmask","filename",})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Write Channel", "wc", 0,
                    new DataFormat[] { },
                    new string[] { })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Timeout Poll", "pl", 0,
                    new DataFormat[] {},
                    new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Timestamp", "ts", 0,
                    new DataFormat[] { },
                    new string[] { })
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Output", "op", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Test Command 1", "t1", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[]{
                new Command("Test Command 2", "t2", 0, new DataFormat[] {}, new string[] {})
            });
            addToHash(list);

            list = (new Command[] {
                new Command("Async request1", "as", 2,
                    new DataFormat[] { DataFormat.DF_INT32, DataFormat.DF_ARRAY },
                    new string[] { "bitmask","Array of Messages"}),
            });
            addToHash(list);
        }

        private void addToHash(params Command[] commandList)
        {
            m_correctResp.Add(commandList[0].m_CmdId, commandList);
        }

        public bool Connect(out string z_HMIName, out int z_HMISize, out int z_Timeout, int z_CRC, out string z_ErrorStr)
        {
            if (Connect(SyncMode.SYNC, 0, out z_HMIName, out z_HMISize, out z_Timeout, z_CRC, out z_ErrorStr) ==
                TECPErrorCode.NO_ERROR)
            {
                return true;
            }
            return false;
        }

        public TECPErrorCode Connect(SyncMode z_SyncMode, ulong z_Timeout, out string z_HMIName, out int z_HMISize, out int z_PollTimeout, int z_CRC, out string z_ErrorStr)
        {
            z_HMIName = "";
            z_HMISize = 0;
            z_PollTimeout = 0;
            m_connected = false;
            m_Platform = (Environment.OSVersion.Platform == PlatformID.WinCE) ? 1 : 2;
            m_WindowsVersion = (Environment.OSVersion.Version.Major << 16) | (Environment.OSVersion.Version.Minor);
            m_ConfigCRC = z_CRC;
            TECPErrorCode err = TECPErrorCode.CONNECT_ERROR;
            try
            {
                 TelteRix.WriteLine("In Connect");
                if (TelteRix.IsLogging(1))
                {
                    TelteRix.WriteLine("Connecting to : {0} Port:{1}", m_RemoteIPAddress, m_Port);
                }
                TelteRix.WriteLine("Creating new TCPClient");

                Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint localEndpoint = new IPEndPoint(IPAddress.Parse(m_RemoteIPAddress), m_Port);

                IAsyncResult asyncResult = socket.BeginConnect(new IPEndPoint(IPAddress.Parse(m_RemoteIPAddress), m_Port), new AsyncCallback(delegate(IAsyncResult op) {
                    Socket s = (Socket)op.AsyncState;
                    if (s.Connected) s.EndConnect(op);
                }), socket);

                int timeout = 2000;

                while (!asyncResult.AsyncWaitHandle.WaitOne(200, false))
                {
                    if (m_ShutDown.WaitOne(0, false))
                    {
                        TelteRix.WriteLine("Connect aborted due to shutdown");
                        z_ErrorStr = "Connect aborted due to shutdown";
                        return TECPErrorCode.CONNECT_ERROR;
                    }

                    timeout -= 200;
                    if (timeout <= 0)
                    {
                        socket.Close();
                        break;
                    }
                }


                if (!socket.Connected)
                {
                    throw new Exception(string.Format("Cannot connect to {0} within {1}ms", m_RemoteIPAddress, 2000));
                }

                m_TCPClient = new TcpClient();
                m_TCPClient.Client = socket;
                
                m_TCPClient.NoDelay = true;
                TelteRix.WriteLine("Done it");
                TelteRix.WriteLine("Opening stream");
                
                m_ConnectionStream = m_TCPClient.GetStream();
                TelteRix.WriteLine("Done it");
                m_connected = true;
                m_MessageId = 0;

                m_ReceiverThread = new Thread(new ThreadStart(Receiver));
                TelteRix.WriteLine("Created new receiver called " + m_ReceiverThread.Name);
                m_ReceiverThread.Start();

                m_TimeoutThread = new Thread(new ThreadStart(TimeoutThread));
                TelteRix.WriteLine("Created new timeout called " + m_TimeoutThread.Name);
                m_TimeoutThread.Start();

                m_TransmitterThread = new Thread(new ThreadStart(Transmitter));
                TelteRix.WriteLine("Created new transmitter called " + m_TransmitterThread.Name);
                m_TransmitterThread.Start();

                TelteRix.WriteLine("Sending IN");
                ArrayList retParams = new ArrayList();

                err = Init(ref retParams, z_SyncMode, z_Timeout, m_Platform, m_WindowsVersion, z_CRC, m_LocalIPAddress, out z_ErrorStr);

                if (err == TECPErrorCode.NO_ERROR)
                {
                    z_HMIName = (string)retParams[0];
                    z_HMISize = (int)retParams[1];
                    z_PollTimeout = (int)retParams[2];
                    m_timeoutGranularity = (uint)z_PollTimeout / (uint)8;

                    m_version_server_major = (int)retParams[3];
                    m_version_server_minor = (int)retParams[4];
                    m_version_tecp_major   = (int)retParams[5];
                    m_version_tecp_minor   = (int)retParams[6];

                    TelteRix.WriteLine("Done it. HMI filename returned was: {0}", retParams[0]);
                    if (m_version_tecp_major != 0)
                    {
                        m_connected = false;
                        err = TECPErrorCode.CONNECT_ERROR;
                        z_ErrorStr = String.Format("Wrong TECP major version. Expecting {0}. Received {1}", 0, m_version_tecp_major);
                        m_ErrorCallback.ErrorOccurred(err, z_ErrorStr);
                        TelteRix.WriteLine(z_ErrorStr);
                    }
                    else 
                    {
                        if (m_version_tecp_minor < 2)
                        {
                            TelteRix.WriteLine(String.Format("Wrong TECP minor version. Expecting at least {0}. Received {1}", 2, m_version_tecp_minor));
                        }

                        // set up the background message request on 'IN'
                        CurrentStatus(0, 1, "", SyncMode.ASYNC, 0, out z_ErrorStr);
                    }
                }
                else
                {
                    if (err == TECPErrorCode.SERVER_ERROR)
                    {
                        m_ErrorCallback.ErrorOccurred(err, z_ErrorStr);
                    }
                    TelteRix.WriteLine("Connection timed out");
                    m_connected = false;
                }
            }
            catch (SocketException e)
            {
                m_connected = false;
                m_ErrorCallback.ExceptionOccurred(TECPErrorCode.CONNECT_ERROR, e);
                z_ErrorStr = e.Message;
                err = TECPErrorCode.CONNECT_ERROR;
            }
            catch (Exception connectException)
            {
                m_connected = false;
                m_ErrorCallback.ExceptionOccurred(TECPErrorCode.CONNECT_ERROR, connectException);
                z_ErrorStr = connectException.Message;
                err = TECPErrorCode.CONNECT_ERROR;
                TelteRix.WriteLine("Exception in connect");
                TelteRix.WriteLine("Exception " + connectException + " Connection failure");
            }
            return err;
        }

        public void Reconnect(IJalvadorReconnectionListener z_Listener)
        {
            lock (this)
            {
                if ((!m_Reconnecting) &&
                    (!m_ShutDown.WaitOne(0, false)))
                {
                    m_Listener = z_Listener;
                    m_ReconnectThread = new Thread(new ThreadStart(doReconnect));
                    m_ReconnectThread.IsBackground = true;
                    m_ReconnectThread.Start();

                    m_Reconnecting = true;
                }
            }
        }

        public void SetNumReconnectionTries(int z_NumReconnectionTries)
        {
            m_NumReconnectionTries = z_NumReconnectionTries;
        }

        public void ShutDown()
        {
            m_ShutDown.Set();
        }

        public void SetReconnectTimeout(SyncMode z_SyncMode, ulong z_Timeout, int z_ReconnectionInterval)
        {
            m_ReconnectSyncMode = z_SyncMode;
            m_ReconnectTimeout = z_Timeout;
            m_ReconnectionInterval = z_ReconnectionInterval;
        }

        private void doReconnect()
        {
            using (InspectorForm.IndicatorState state = new InspectorForm.IndicatorState(InspectorForm.Indicator.ReconnectThread))
            {
                int attempt = 1;
                do
                {
                    try
                    {
                        if (m_ShutDown.WaitOne(0, false))
                        {
                            break;
                        }
                        int retries = (m_NumReconnectionTries < 0) ?
                            -1 :
                            m_NumReconnectionTries - attempt;
                        TelteRix.WriteLine("Connection attempt number:{0}", attempt);
                        m_Listener.OnReconnectionAttempt(attempt, retries);
                        Disconnect();
                        string hmiName;
                        int hmiSize;
                        int timeout;
                        string errorStr;
                        if (Connect(m_ReconnectSyncMode, m_ReconnectTimeout, out hmiName, out hmiSize, out timeout, m_ConfigCRC, out errorStr) == TECPErrorCode.NO_ERROR)
                        {
                            TelteRix.WriteLine("Success!");
                            m_Reconnecting = false;
                            m_Listener.OnReconnectionSuccess(attempt, retries, hmiName, hmiSize, timeout);
                            return;
                        }

                        m_Listener.OnReconnectionFailure(attempt, retries);
                        attempt++;
                        TelteRix.WriteLine("Failure!");
                    }
                    catch (Exception exception)
                    {
                        TelteRix.WriteLine(exception);
                    }

                    if (m_NumReconnectionTries != -1 && attempt > m_NumReconnectionTries)
                    {
                        break;
                    }
                }
                while (!m_ShutDown.WaitOne(m_ReconnectionInterval * 1000, false));

                m_Reconnecting = false;
            }
        }

        public TECPErrorCode Disconnect()
        {
            TECPErrorCode error = TECPErrorCode.NO_ERROR;
            try
            {
                if (m_TCPClient != null)
                {
                    TelteRix.WriteLine("In Disconnect");
                    m_connected = false;

                    Monitor.Enter(m_TransmitterThreadLock);
                    TelteRix.WriteLine("In Transmitter Lock");
                    m_TransmitEvent.Set(); // Wakeup so that transmitter will get new value of m_connected == FALSE and drop out.
                    TelteRix.WriteLine("Wake up (Set) called to allow transmitter to drop out");
                    Monitor.Exit(m_TransmitterThreadLock);

                    lock (m_TECPTransmittedList)
                    {
                        foreach (TECPTransmitMessage msg in m_TECPTransmittedList)
                        {
                            msg.m_SyncEvent.Set();
                        }
                        m_TECPTransmittedList.Clear();
                    }

                    TelteRix.WriteLine("Wait for threads to die");
                    while ((m_ReceiverThread != null) || (m_TimeoutThread != null) || (m_TransmitterThread != null))
                    {
                        System.Threading.Thread.Sleep(100);
                    }
                    if (m_ConnectionStream != null)
                    {
                        m_ConnectionStream.Close();
                        m_ConnectionStream = null;
                        TelteRix.WriteLine("Close connection stream complete");
                    }
                    m_TCPClient.Close();
                    TelteRix.WriteLine("Close socket complete");
                    m_TCPClient = null;
                    error = ClearTramsmitterList();
                }
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("Disconnect Exception: " + e);
                error = TECPErrorCode.CONNECT_ERROR;
            }
            return error;
        }

        public void SetCallbacks(ITECPResponseCallback z_callbacks)
        {
            m_callbacks = z_callbacks;
        }

        private void FillListWithDefaults(DataItem[] m_List, ref int m_Count)
        {
            for (int i = 0; i < m_List.Length; i++)
            {
                switch (m_List[i].m_DataFormatOptions[0])
                {
                    case DataFormat.DF_INT32:
                        break;
                    case DataFormat.DF_NUMBER:
                        break;
                    case DataFormat.DF_STRLEN:
                        break;
                    case DataFormat.DF_WSTRLEN:
                        break;
                    case DataFormat.DF_RAW:
                        break;
                    case DataFormat.DF_BOOL:
                        break;
                    case DataFormat.DF_ARRAY:
                        break;
                    case DataFormat.DF_LIST:
                        break;
                    default:
                        break;
                }
            }
        }

        private TECPErrorCode SendSync(TECPTransmitMessage z_TransmitMessage, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            lock (m_TECPMessageQueue.SyncRoot)
            {
                m_TECPMessageQueue.Enqueue(z_TransmitMessage);
            }
            m_TransmitEvent.Set(); // Wakeup the message queue
            // Wait for synchronous response from Server - or timeout
            while (m_connected && !z_TransmitMessage.m_SyncEvent.WaitOne(100, false)) { }
            if (m_connected)
            {
                z_ErrorStr = z_TransmitMessage.ErrorStr;
                return z_TransmitMessage.ErrorCode;
            }
            z_ErrorStr = ErrDisconnected;
            return TECPErrorCode.CONNECT_ERROR;
        }

        private TECPErrorCode SendAsync(TECPTransmitMessage z_TransmitMessage, out string z_ErrorStr)
        {
            if (!m_connected)
            {
                z_ErrorStr = ErrNotConnected;
                return TECPErrorCode.CONNECT_ERROR;
            }
            lock (m_TECPMessageQueue.SyncRoot)
            {
                if (z_TransmitMessage.m_callbacks == null)
                {
                    z_TransmitMessage.SetCallbacks(m_callbacks);
                }
                m_TECPMessageQueue.Enqueue(z_TransmitMessage);
            }
            m_TransmitEvent.Set();
            z_ErrorStr = "";
            return TECPErrorCode.NO_ERROR;
        }

        static ulong TimeNowMilliseconds()
        {
            return (ulong)DateTime.Now.Ticks / 10000;
        }

        private void TimeoutThread()
        {
            ulong timeNow, connectionTimeNow;
            ulong threadTimeStamp = 0;
            TECPTransmitMessage transMsg;
            bool removing;
            using (InspectorForm.IndicatorState state = new InspectorForm.IndicatorState(InspectorForm.Indicator.TimeoutThread))
            {
                while (m_connected)
                {
                    ulong timeoutCheck = ((ulong)server.PollTimeout) / 2;
                    ulong threadSleepTime = 0;
                    transMsg = null;
                    removing = false;
                    timeNow = TimeNowMilliseconds();
                    lock (m_TECPTransmittedList)
                    {
                        timeNow = TimeNowMilliseconds();
                        transMsg = (m_TECPTransmittedList.Count > 0) ? m_TECPTransmittedList[0] : null;
                        if ((transMsg != null) && (transMsg.m_useTimeout))
                        {
                            if (timeNow > transMsg.m_timeoutStamp)
                            {
                                removing = true;
                                m_TECPTransmittedList.RemoveAt(0);

                                // Fill timeout history with quietly dead messages
                                if (++m_TimeoutHistoryIndex >= MAX_TIMEOUT_HISTORY) m_TimeoutHistoryIndex = 0;
                                m_TECPTimeoutHistory[m_TimeoutHistoryIndex] = transMsg.m_msgID;
                            }
                            else
                            {
                                threadSleepTime = transMsg.m_timeoutStamp - timeNow;
                            }
                        }
                        else
                        {
                            transMsg = null;
                        }
                    }
                    if (removing)
                    {
                        if (transMsg.m_useCallback && (transMsg.m_callbacks != null))
                        {
                            transMsg.SetError(TECPErrorCode.TIMEOUT_ERROR, transMsg.m_cmd.m_Description);
                            transMsg.m_callbacks.ErrorCallback(this, null, transMsg.m_cmd, transMsg, TECPErrorCode.TIMEOUT_ERROR);
                        }
                        else
                        {
                            if ((transMsg.m_syncMode == SyncMode.SYNC_TIMEOUT) || (transMsg.m_syncMode == SyncMode.ASYNC_TIMEOUT))
                            {
                                TelteRix.WriteLine("Timeout waiting for controller response");

                                TelteRix.WriteLine("-->MsgId:  {0}", transMsg.m_msgID);
                                TelteRix.WriteLine("-->Command:{0}", transMsg.m_cmd.m_Description);

                                for (int i = 0; i < transMsg.m_cmd.m_NumDataItems; i++)
                                {
                                    TelteRix.WriteLine("-->Command Parameter({0}):{1}={2}", i, transMsg.m_cmd.m_DataItem[i].m_Name, transMsg.m_cmd.m_DataItem[i].Value);
                                }
                                if (m_ErrorCallback != null && m_connected)
                                {
                                    if (m_ignore_timeouts == false)
                                    {
                                        m_ErrorCallback.ErrorOccurred(TECPErrorCode.TIMEOUT_ERROR, "Timeout waiting for controller response");
                                    }
                                }
                                transMsg.SetError(TECPErrorCode.TIMEOUT_ERROR, transMsg.m_cmd.m_Description);
                                transMsg.m_SyncEvent.Set();
                            }
                        }
                    }

                    ulong lastRefresh = m_lastTimePollSent;
                    if (threadSleepTime > 0)
                    {
                        // Limit the time we sleep so that we can do our timeout poll
                        ulong timeSinceLastRefresh = timeNow - lastRefresh;
                        if (timeSinceLastRefresh > m_timeoutGranularity)
                        {
                            timeSinceLastRefresh = m_timeoutGranularity;
                        }
                        if (threadSleepTime > timeSinceLastRefresh)
                        {
                            threadSleepTime = timeSinceLastRefresh;
                        }
                        System.Threading.Thread.Sleep((int)threadSleepTime);
                    }
                    else
                    {
                        // Limit the time we sleep so that we can do our timeout poll)
                        System.Threading.Thread.Sleep((int)m_timeoutGranularity);
                    }

                    timeNow = TimeNowMilliseconds();
                    if ((timeNow > lastRefresh) && ((timeNow - lastRefresh) >= timeoutCheck))
                    {
                        string errorStr;
                        TimeoutPoll(SyncMode.ASYNC_TIMEOUT, m_timeoutGranularity * m_TimeoutMultiplier, out errorStr);
                        TelteRix.WriteLine(16, "TimeoutPoll");
                        if (m_lastTimePollSent < timeNow)
                        {
                            m_lastTimePollSent = timeNow;
                        }
                    }
                    connectionTimeNow = timeNow - threadTimeStamp;
                    if (((m_version_server_major > 0) || (m_version_server_minor > 3)) && (connectionTimeNow > (60 * 1000)))
                    {
                        string z_ErrorStr;
                        threadTimeStamp = timeNow;
                        Timestamp(SyncMode.ASYNC_TIMEOUT, m_timeoutGranularity * m_TimeoutMultiplier, out z_ErrorStr);
                        TelteRix.WriteLine(16, "Timestamp");
                    }
                }
                TelteRix.WriteLine("Exiting Timeout thread");
                m_TimeoutThread = null;
                m_connected = false;
                if (m_Listener != null)
                {
                    m_Listener.ReconnectionRequest(TECPErrorCode.TIMEOUT_ERROR, "Timeout waiting for controller response");
                }
            }
        }

        private void Transmitter()
        {
            TECPTransmitMessage transMsg;
            using (InspectorForm.IndicatorState state = new InspectorForm.IndicatorState(InspectorForm.Indicator.TransmitterThread))
            {
                try
                {
                    bool transmitFailed = false;
                    while (true)
                    {
                        transMsg = null;
                        lock (m_TECPMessageQueue.SyncRoot)
                        {
                            if (m_TECPMessageQueue.Count != 0)
                            {
                                m_TransmitBusy = true;
                                transMsg = (TECPTransmitMessage)m_TECPMessageQueue.Dequeue();
                            }
                            else
                            {
                                m_TransmitBusy = false;
                            }
                        }

                        if (m_TransmitBusy == false)
                        {
                            while (m_connected && !m_TransmitEvent.WaitOne(100, false))
                            {
                            }
                        }
                        if (!m_connected)
                        {
                            break;
                        }

                        Monitor.Enter(m_TransmitterThreadLock);

                        if (transMsg != null)
                        {
                            if (transMsg.m_useTimeout)
                            {
                                transMsg.SetTimeoutAfter(transMsg.m_timeoutInterval);
                            }
                            m_MessageId++;
                            transMsg.m_msgID = m_MessageId;
                            if (!transMsg.m_noResponse)
                            {
                                lock (m_TECPTransmittedList)
                                {
                                    if (transMsg.m_useTimeout)
                                    {
                                        int index = m_TECPTransmittedList.Count - 1;
                                        while ((index >= 0) && (m_TECPTransmittedList[index].m_useTimeout == false))
                                        {
                                            index--;
                                        }
                                        m_TECPTransmittedList.Insert(index + 1, transMsg);
                                    }
                                    else
                                    {
                                        m_TECPTransmittedList.Add(transMsg);
                                    }
                                }
                            }
                            try
                            {
                                SendToServer(transMsg);
                                m_lastTimePollSent = TimeNowMilliseconds();
                            }
                            catch (Exception e)
                            {
                                if (m_ErrorCallback != null)
                                {
                                    if (m_connected)
                                    {
                                        m_ErrorCallback.ExceptionOccurred(TECPErrorCode.TRANSMIT_ERROR, e);
                                    }
                                }
                                Monitor.Exit(m_TransmitterThreadLock);
                                m_TransmitterThread = null;
                                transMsg.m_SyncEvent.Set();
                                transmitFailed = true;
                                break;
                            }
                        }
                        Monitor.Exit(m_TransmitterThreadLock);
                    }

                    if (!transmitFailed)
                    {
                        if (transMsg != null)
                        {
                            transMsg.m_SyncEvent.Set();
                        }
                        TelteRix.WriteLine("Exiting Transmitter thread");
                        m_TransmitterThread = null;
                    }
                }
                catch (Exception r_e)
                {
                    TelteRix.WriteLine("Exception occurred in transmitter thread");
                    r_e.ToString();
                }
                TelteRix.WriteLine("Exiting Transmitter thread");
                m_TransmitterThread = null;
                m_connected = false;
                if (m_Listener != null)
                {
                    m_Listener.ReconnectionRequest(TECPErrorCode.TRANSMIT_ERROR, null);
                }
            }
        }

        private TECPErrorCode ClearTramsmitterList()
        {
            TECPErrorCode ret = TECPErrorCode.NO_ERROR;
            TECPTransmitMessage transMsg;
            lock (m_TECPMessageQueue.SyncRoot)
            {
                while (m_TECPMessageQueue.Count != 0)
                {
                    transMsg = (TECPTransmitMessage)m_TECPMessageQueue.Dequeue();
                    ret = TECPErrorCode.TRANSMIT_ERROR;
                    if (transMsg.m_useCallback)
                    {
                        if (transMsg.m_callbacks != null)
                        {
                            transMsg.m_callbacks.ErrorCallback(this, null, null, transMsg, ret);
                        }
                    }
                    else
                    {
                        transMsg.m_SyncEvent.Set();
                    }
                }
                m_TransmitBusy = false;
            }
            return ret;
        }

        public bool IsTransmitBussy()
        {
            return m_TransmitBusy;
        }

        private void SendToServer(TECPTransmitMessage transMsg)
        {
            int lenStr = 0;
            // Board write stream and command header streams and pre-allocate data buffers
            Command cmd = transMsg.m_cmd;
            data.m_Index = 0;   // Reset data buffer
            hdr.m_Index = 0;    // reset command header buffer
            Stack<DataEncodingContext> encodingStack = new Stack<DataEncodingContext>();
            encodingStack.Push(new DataEncodingContext(cmd.m_DataItem));
            while (encodingStack.Count > 0)
            {
                DataEncodingContext context = encodingStack.Peek();
                DataItem[] m_DataItem = context.m_DataItem;
                bool pushedContext = false;
                for (int i = context.m_Count; i < context.m_UpperBounds; i++)
                {
                    // Encode DataFormat type first
                    data.EncodeByte((byte)m_DataItem[i].SelectedDataFormat);
                    // Now encode the data
                    switch (m_DataItem[i].SelectedDataFormat)
                    {
                        case DataFormat.DF_INT32:
                            if (m_DataItem[i].Value == "True")
                            {
                                data.EncodeInt32(-1);
                            }
                            else if (m_DataItem[i].Value == "False")
                            {
                                data.EncodeInt32(0);
                            }
                            else
                            {
                                data.EncodeInt32(int.Parse(m_DataItem[i].Value));
                            }
                            break;
                        case DataFormat.DF_NUMBER:
                            if (m_DataItem[i].Value == "True")
                            {
                                data.EncodeNumber(-1);
                            }
                            else if (m_DataItem[i].Value == "False")
                            {
                                data.EncodeNumber(0);
                            }
                            else
                            {
                                data.EncodeNumber(double.Parse(m_DataItem[i].Value, CultureInfo.InvariantCulture));
                            }
                            break;
                        case DataFormat.DF_STRLEN:
                            data.EncodeStrLen(m_DataItem[i].Value);
                            break;
                        case DataFormat.DF_TRIOSTRING:
                            data.EncodeJalvadorString(m_DataItem[i].Value);
                            break;
                        case DataFormat.DF_WSTRLEN:
                            data.EncodeWStrLen(m_DataItem[i].Value);
                            break;
                        case DataFormat.DF_RAW:
                            int datastart = data.m_Index - 2;    // 1 byte type + 1 byte end of transmission counter. skip back to just after count
                            bool sof = data.EncodeRaw(transMsg.m_FileData.m_ReadFileStream);
                            int dataend = data.m_Index;
                            data.m_Index = datastart;
                            if (sof)
                            {
                                transMsg.m_FileData.m_ReadFileStream.Close();
                                transMsg.m_FileData.m_ReadFileStream = null;
                                transMsg.m_FileData.m_ReadFilename = null;
                                // Set End of File flag to say we've finished writing file
                                data.EncodeByte((byte)1);
                            }
                            else
                            {
                                // Leave this blank as we're going to overwrite it when we read the file again later
                                data.EncodeByte((byte)0);
                            }
                            data.m_Index = dataend;
                            break;
                        case DataFormat.DF_BOOL:
                            if (m_DataItem[i].Value == "True")
                            {
                                data.EncodeByte(1);
                            }
                            else if (m_DataItem[i].Value == "False")
                            {
                                data.EncodeByte(0);
                            }
                            else
                            {
                                data.EncodeByte((byte)(m_DataItem[i].Value.Length > 0 ? int.Parse(m_DataItem[i].Value) : 0));
                            }
                            break;
                        case DataFormat.DF_ARRAY:
                            data.EncodeInt32(m_DataItem[i].SelectedListItems.m_ArrayDim2);
                            data.EncodeInt32(m_DataItem[i].SelectedListItems.m_ArrayDim1);
                            context.m_Count = i + 1;
                            encodingStack.Push(new DataEncodingContext(m_DataItem[i].SelectedListItems.m_ListItems, m_DataItem[i].SelectedListItems.m_ListItems.Length));
                            pushedContext = true;
                            break;
                        case DataFormat.DF_LIST:
                            lenStr = int.Parse(m_DataItem[i].Value);
                            data.EncodeInt32(lenStr);
                            context.m_Count = i + 1;
                            encodingStack.Push(new DataEncodingContext(m_DataItem[i].SelectedListItems.m_ListItems, lenStr));
                            pushedContext = true;
                            break;
                        case DataFormat.DF_TIME:
                            try
                            {
                                DateTime timestamp = DateTime.Parse(m_DataItem[i].Value, CultureInfo.InvariantCulture, DateTimeStyles.None);
                                data.EncodeTime((Int64)(timestamp - m_StartDate).TotalSeconds);
                            }
                            catch
                            {
                                data.EncodeTime(0);
                            }
                            break;
                        case DataFormat.DF_RANGE:
                            string str = m_DataItem[i].Value.ToString();
                            string[] range_str = str.Split('.');
                            if ((range_str.Length != 3) || (range_str[1].Length != 0))
                            {
                                throw new Exception("Range incorrectly formatted");
                            }
                            data.EncodeInt32(int.Parse(range_str[0]));
                            data.EncodeInt32(int.Parse(range_str[2]));
                            break;
                        default:
                            break;
                    }
                    if (pushedContext)
                    {
                        break;
                    }
                }
                // 'Pop' current datum
                if (!pushedContext)
                {
                    encodingStack.Pop();
                }
            }
            hdr.EncodeInt32(8 + data.m_Index);
            hdr.EncodeInt32(transMsg.m_msgID);
            hdr.EncodeChar2(cmd.m_CmdId);
            hdr.EncodeByte(cmd.m_Version);
            hdr.EncodeByte((byte)cmd.m_NumDataItems);
            byte[] tmp = new byte[hdr.m_Index + data.m_Index];
            Array.Copy(hdr.m_Buffer, 0, tmp, 0, hdr.m_Index);
            Array.Copy(data.m_Buffer, 0, tmp, hdr.m_Index, data.m_Index);

            // Do the TCP write
            m_ConnectionStream.Write(tmp, 0, tmp.Length);
            if (TelteRix.IsLogging(1))
            {
                TelteRix.WriteLine(1, "Send Hdr:{0} Dat:{1} Tickcount:{2}", DumpBytes(hdr.m_Buffer, 65535), DumpBytes(data.m_Buffer, 35), Environment.TickCount);
            }
        }

        private void Receiver()
        {
            TECPResponseMessage RespMsg = null;
            TECPTransmitMessage TransMsg = null;
            using (InspectorForm.IndicatorState state = new InspectorForm.IndicatorState(InspectorForm.Indicator.RecieverThread))
            {
                byte[] cmdHdr = new byte[12];
                byte[] data = new byte[5000];
                // Do normal receiving
                BinaryReader reader = null;
                int rcvlen, pktlen, n;
                try
                {
                    reader = new BinaryReader(m_ConnectionStream);
                    while (m_connected)
                    {
                        rcvlen = 0;
                        do
                        {
                            if (m_TCPClient.Client.Poll(100000, SelectMode.SelectRead))
                            {
                                n = reader.Read(cmdHdr, rcvlen, 12 - rcvlen);
                                if (n <= 0)
                                {
                                    throw new ObjectDisposedException(string.Format("Socket read returned {0}", n));
                                }
                                rcvlen += n;
                            }
                        }
                        while ((rcvlen < 12) && m_connected);

                        if (m_connected)
                        {
                            pktlen = (cmdHdr[0] + (cmdHdr[1] << 8) + (cmdHdr[2] << 16) + (cmdHdr[3] << 24)) - 12 + 4;

                            if ((pktlen < 0) || (pktlen > 5000))
                            {
                                // This is pretty unrecoverable so trip an exception
                                throw new Exception("Packet length out of range");
                            }
                            rcvlen = 0;
                            if (pktlen > 0)
                            {
                                do
                                {
                                    if (m_TCPClient.Client.Poll(100000, SelectMode.SelectRead))
                                    {
                                        n = reader.Read(data, rcvlen, pktlen - rcvlen);
                                        if (n <= 0)
                                        {
                                            throw new ObjectDisposedException(string.Format("Socket read returned {0}", n));
                                        }
                                        rcvlen += n;
                                    }
                                }
                                while ((rcvlen < pktlen) && m_connected);

                                if (!m_connected)
                                {
                                    continue;
                                }
                            }

                            if (TelteRix.IsLogging(1))
                            {
                                TelteRix.WriteLine("Recv Hdr: {0} Dat:{1}", DumpBytes(cmdHdr, 65535), DumpBytes(data, 20));
                            }

                            RespMsg = new TECPResponseMessage();
                            RespMsg.setFields(cmdHdr, data);
                            // check message ID and find which message it is in reply to

                            Command[] commandArray = (Command[])m_correctResp[RespMsg.m_cmd];
                            if (commandArray == null)
                            {
                                if (m_ErrorCallback != null)
                                {
                                    m_ErrorCallback.ErrorOccurred(TECPErrorCode.RECEIVE_ERROR, "Unknown responce received");
                                }
                                continue;
                            }
                            Command returnCommand = null;
                            foreach (Command cmd in commandArray)
                            {
                                if (returnCommand != null)
                                {
                                    break;
                                }
                                if (cmd.m_DataItem.Length == RespMsg.m_data.Length)
                                {
                                    returnCommand = cmd;
                                    for (int i = 0; i < cmd.m_DataItem.Length; i++)
                                    {
                                        if (cmd.m_DataItem[i].SelectedDataFormat != RespMsg.m_data[i].m_DataFormat)
                                        {
                                            returnCommand = null;
                                            break;
                                        }
                                    }
                                }
                            }

                            lock (m_TECPTransmittedList)
                            {
                                TransMsg = null;
                                for (int i = 0; i < m_TECPTransmittedList.Count; i++)
                                {
                                    if (m_TECPTransmittedList[i].m_msgID == RespMsg.m_msgID)
                                    {
                                        TransMsg = m_TECPTransmittedList[i];
                                        m_TECPTransmittedList.RemoveAt(i);
                                        if ((m_TECPTransmittedList.Count > 0) && (i == m_TECPTransmittedList.Count))
                                        {
                                            TECPTransmitMessage lastTransMsg = m_TECPTransmittedList[m_TECPTransmittedList.Count - 1];
                                            lastTransMsg.SetTimeoutAfter(lastTransMsg.m_timeoutInterval);
                                        }
                                        break;
                                    }
                                }
                            }
                            if (TransMsg != null)
                            {
                                // Transmitted message was in the list
                                if (TransMsg.m_useCallback && (TransMsg.m_callbacks != null))
                                {
                                    // Issue callback to the caller
                                    if (string.Compare(RespMsg.m_cmd, "er", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        TransMsg.SetError(TECPErrorCode.SERVER_ERROR, string.Format("[SERVER_ERROR {0}] : {1}", RespMsg.m_data[0].m_Value, RespMsg.m_data[1].m_Value));
                                        TransMsg.m_callbacks.ErrorCallback(this, RespMsg, returnCommand, TransMsg, TECPErrorCode.SERVER_ERROR);
                                    }
                                    else
                                    {
                                        TransMsg.SetError(TECPErrorCode.NO_ERROR, null);
                                        TransMsg.m_callbacks.SuccessCallback(this, RespMsg, returnCommand, TransMsg);
                                    }
                                }
                                else
                                {
                                    // For synchronous commands, set the return result in the source
                                    // message itself
                                    if (string.Compare(RespMsg.m_cmd, "er", StringComparison.OrdinalIgnoreCase) == 0)
                                    {
                                        TransMsg.SetError(TECPErrorCode.SERVER_ERROR, String.Format("[SERVER_ERROR {0}] : {1}", RespMsg.m_data[0].m_Value, RespMsg.m_data[1].m_Value));
                                    }
                                    else
                                    {
                                        TransMsg.SetError(TECPErrorCode.NO_ERROR, null);
                                        TransMsg.m_result = RespMsg;
                                    }
                                    TransMsg.m_SyncEvent.Set();
                                }
                            }
                            else
                            {
                                // Check timeout history for expected message
                                bool alreadyTimedOut = false;
                                lock (m_TimeoutHistoryLock)
                                {
                                    for (int i = 0; i < MAX_TIMEOUT_HISTORY; i++)
                                    {
                                        if (m_TECPTimeoutHistory[i] == RespMsg.m_msgID)
                                        {
                                            m_TECPTimeoutHistory[i] = -1;
                                            alreadyTimedOut = true;
                                            break;
                                        }
                                    }
                                }

                                // The Transmitted message was not expected
                                if (!alreadyTimedOut)
                                {
                                    TelteRix.WriteLine("Error, received an unknown message ID {0}", RespMsg.m_msgID);
                                    TelteRix.WriteLine(RespMsg.m_cmd);
                                    if (m_ErrorCallback != null)
                                    {
                                        m_ErrorCallback.ErrorOccurred(TECPErrorCode.MESSAGEID_ERROR, String.Format("Received an unknown message ID {0}", RespMsg.m_msgID));
                                    }
                                }
                            }
                        }
                    }
                }
                catch (System.IO.EndOfStreamException ex)
                {
                    TelteRix.WriteLine("Incomplete read" + ex.ToString());
                    if ((m_ErrorCallback != null) && m_connected)
                    {
                        m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, ex);
                    }
                }
                catch (System.IO.IOException ex)
                {
                    TelteRix.WriteLine("Read aborted with IO exception" + ex.StackTrace);
                    if ((m_ErrorCallback != null) && m_connected)
                    {
                        m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, ex);
                    }
                }
                catch (System.ObjectDisposedException ex)
                {
                    TelteRix.WriteLine("Socket closed" + ex.StackTrace);
                    if ((m_ErrorCallback != null) && m_connected)
                    {
                        m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, ex);
                    }
                }

                catch (System.Exception ex)
                {
                    TelteRix.WriteLine("Read aborted with exception" + ex.StackTrace);
                    if ((m_ErrorCallback != null) && m_connected)
                    {
                        m_ErrorCallback.ExceptionOccurred(TECPErrorCode.RECEIVE_ERROR, ex);
                    }
                }
                if (RespMsg != null)
                {
                    RespMsg.printData();
                }
                TelteRix.WriteLine("Exiting Reciever thread");
                TelteRix.WriteLine("Connection closed");
                if (reader != null)
                {
                    reader.Close();
                }
                m_ReceiverThread = null;
                m_connected = false;
                if (m_Listener != null)
                {
                    m_Listener.ReconnectionRequest(TECPErrorCode.RECEIVE_ERROR, null);
                }
            }
        }

        public static string DumpBytes(byte[] z_Data, int z_limit)
        {
            int len = z_Data.Length;
            if (len > z_limit) len = z_limit;
            StringBuilder dataString = new StringBuilder(len * 3);
            for (int i = 0; i < len; ++i)
            {
                dataString.AppendFormat(System.Globalization.CultureInfo.InvariantCulture, "{0:X2} ", z_Data[i]);
            }
            return dataString.ToString();
        }

        public void ServerStop()
        {
            try
            {
                server.Stop();
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("Server Shutdown Exception: " + e);
            }
        }

        public void ServerStart(string address, int port, string TGDDirectory)
        {
            ServerStop();
            try
            {
                if (port != 0)
                {
                    server.Start(address, port, TGDDirectory);
                }
            }
            catch (Exception e)
            {
                TelteRix.WriteLine("Server Shutdown Exception: " + e);
            }
        }

        public void ServerHMIFileChanged(string HMIFileName, int HMIFileSize)
        {
            server.HMIFileName = HMIFileName;
            server.HMIFileSize = HMIFileSize;
        }

        public void ServerHMIPageChanged(string HMIPage)
        {
            server.SetHMIPage(HMIPage);
        }
        #region General callback handling side
        public interface ITECPResponseCallback
        {
            void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans);
            void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err);
        }

        public class InitCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'in' callback called");                
                owner.m_version_server_major = (int)z_mesg.m_data[0].m_Value;
                owner.m_version_server_minor = (int)z_mesg.m_data[1].m_Value;
                owner.m_version_tecp_major = (int)z_mesg.m_data[2].m_Value;
                owner.m_version_tecp_minor = (int)z_mesg.m_data[3].m_Value;
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'IN'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'IN'");
                }
            }
        }
        #endregion

        public class FileGetCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fg' callback called");
                if (z_mesg.m_cmd.Equals("fa"))
                {
                    // We've received an abort on a file get
                    TelteRix.WriteLine("'fa' occured during an 'FG'");
                    z_trans.m_FileData.m_WriteFileStream.Close();
                    File.Delete(z_trans.m_FileData.m_WriteFilename);
                    if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                    {
                        z_trans.m_SyncEvent.Set();
                    }
                }
                else
                {
                    if ((bool)z_mesg.m_data[0].m_Value == false)
                    {
                        // Data.m_Value == (RAW) File contents.
                        z_trans.m_FileData.m_WriteFileStream.Write((byte[])z_mesg.m_data[8].m_Value, 0, ((byte[])z_mesg.m_data[8].m_Value).Length);
                        z_trans.m_FileData.m_FileCRCEqual = false;
                        z_trans.m_FileData.m_FileCRC = (int)z_mesg.m_data[5].m_Value;
                        if (z_trans.m_FileGetUserCallback != null)
                        {
                            z_trans.m_FileGetUserCallback.OnBlockTransfer(z_trans.m_FileData.m_WriteFilename, z_trans.m_FileData.m_FileGetBlockCount++, (int)z_mesg.m_data[4].m_Value, ((byte[])z_mesg.m_data[8].m_Value).Length);
                        }
                        if ((bool)z_mesg.m_data[3].m_Value == false)
                        {
                            // Not at end of file, read next block
                            int clientHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());
                            int serverHandle = int.Parse(z_mesg.m_data[2].m_Value.ToString());

                            owner.FileGetNextBlock(clientHandle, serverHandle, z_trans.m_syncMode, z_trans.m_timeoutInterval, (string)z_trans.m_extra, z_trans);
                        }
                        else
                        {
                            z_trans.m_FileData.m_WriteFileStream.Close();
                            try
                            {
                                if (File.Exists((string)z_trans.m_extra))
                                {
                                    File.Delete((string)z_trans.m_extra);
                                }
                                File.Move(z_trans.m_FileData.m_WriteFilename, (string)z_trans.m_extra);
                                File.Delete(z_trans.m_FileData.m_WriteFilename);
                            }
                            catch (Exception e)
                            {
                                TelteRix.WriteLine("File move failed in 'fg' callback: " + e);
                                z_trans.SetError(TECPErrorCode.WRITEFILE_ERROR, "File copy failed in 'fg' callback: " + e.Message);
                                this.ErrorCallback(owner, z_mesg, z_command, z_trans, TECPErrorCode.WRITEFILE_ERROR);
                            }

                            if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                            {
                                z_trans.m_SyncEvent.Set();
                            }
                        }
                    }
                    else
                    {
                        // File contents are equal.
                        z_trans.m_FileData.m_FileCRCEqual = true;
                        if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                        {
                            z_trans.m_SyncEvent.Set();
                        }
                    }
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
                {
                    TelteRix.WriteLine("Error writting to file in 'fg'");
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FG'");
                }
                else if (z_err == TECPErrorCode.FILE_BUSY_ERROR)
                {
                    TelteRix.WriteLine("File busy error response from 'FG'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FG'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileGetNextBlockCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fh' callback called");
                if (z_mesg.m_cmd.Equals("fa"))
                {
                    // We've received an abort on a file get next block
                    TelteRix.WriteLine("'fa' occured during an 'FH'");
                    z_trans.m_FileData.m_WriteFileStream.Close();
                    File.Delete(z_trans.m_FileData.m_WriteFilename);

                    if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                    {
                        z_trans.m_SyncEvent.Set();
                    }
                }
                else
                {
                    z_trans.m_FileData.m_WriteFileStream.Write((byte[])z_mesg.m_data[3].m_Value, 0, ((byte[])z_mesg.m_data[3].m_Value).Length);
                    if ((bool)z_mesg.m_data[2].m_Value == false)
                    {
                        // Not at end of file, read next block
                        int clientHandle = int.Parse(z_mesg.m_data[0].m_Value.ToString());
                        int serverHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());

                        owner.FileGetNextBlock(clientHandle, serverHandle, z_trans.m_syncMode, z_trans.m_timeoutInterval, (string)z_trans.m_extra, z_trans);

                        if (z_trans.m_FileGetUserCallback != null)
                        {
                            z_trans.m_FileGetUserCallback.OnBlockTransfer(z_trans.m_FileData.m_WriteFilename, z_trans.m_FileData.m_FileGetBlockCount++, 0, ((byte[])z_mesg.m_data[3].m_Value).Length);
                        }
                    }
                    else
                    {
                        // at the end of the file, write contents to destination filename
                        z_trans.m_FileData.m_WriteFileStream.Close();
                        try
                        {
                            if (File.Exists((string)z_trans.m_extra))
                            {
                                File.Delete((string)z_trans.m_extra);
                            }
                            File.Move(z_trans.m_FileData.m_WriteFilename, (string)z_trans.m_extra);
                            File.Delete(z_trans.m_FileData.m_WriteFilename);
                        }
                        catch (Exception e)
                        {
                            TelteRix.WriteLine("File copy failed in 'fh' callback: " + e.Message);
                            z_trans.SetError(TECPErrorCode.WRITEFILE_ERROR, "File copy failed in 'fh' callback: " + e.Message);
                            this.ErrorCallback(owner, z_mesg, z_command, z_trans, TECPErrorCode.WRITEFILE_ERROR);
                        }
                        if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                        {
                            z_trans.m_SyncEvent.Set();
                        }
                    }
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
                {
                    TelteRix.WriteLine("Error writting to file in 'fh'");
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FH'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FH'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileSendCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fs' callback called");
                if (z_mesg.m_cmd.Equals("fa"))
                {
                    // We've received an abort on a file send
                    TelteRix.WriteLine("'fa' occured during an 'FS'");

                    if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                    {
                        z_trans.m_SyncEvent.Set();
                    }
                }
                else
                {
                    // if the File Read Stream filename is not null, then this was a mulit block file send transaction
                    if (z_trans.m_FileData.m_ReadFileStream != null)
                    {
                        // There are some contents left to send, post next block to that command
                        int clientHandle = int.Parse(z_mesg.m_data[0].m_Value.ToString());
                        int serverHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());

                        owner.FileSendNextBlock(clientHandle, serverHandle, z_trans.m_syncMode, z_trans.m_timeoutInterval, z_trans);
                    }
                    else
                    {
                        // Otherwise the file send is finshed so issue the callback completed
                        if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                        {
                            z_trans.m_SyncEvent.Set();
                        }
                    }
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.WRITEFILE_ERROR)
                {
                    TelteRix.WriteLine("Error writting to file in 'fs'");
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FS'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FS'");
                }

                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileListCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fl' callback called");
                if (z_mesg.m_cmd.Equals("fa"))
                {
                    // We've received an abort on a file list
                    TelteRix.WriteLine("'fa' occured during an 'FL'");

                    if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                    {
                        z_trans.m_SyncEvent.Set();
                    }
                }
                else
                {
                    ArrayList list;
                    if (z_trans.m_extra == null)
                    {
                        list = new ArrayList();
                    }
                    else
                    {
                        list = (ArrayList)z_trans.m_extra;
                        if (z_mesg.m_cmd.Equals("fl"))
                        {
                            list.Clear();
                        }
                    }
                    string[] dirInfoStr = z_mesg.m_data[3].m_Value.ToString().Split(new char[] { ',' });
                    int num = int.Parse(dirInfoStr[0]);
                    long num2 = int.Parse(dirInfoStr[1]);
                    for (int i = 0; i < num; i++)
                    {
                        list.Add(new TECPFileData(z_mesg.m_data[3].m_ListItems[i][0].m_Value.ToString(), int.Parse(z_mesg.m_data[3].m_ListItems[i][1].m_Value.ToString()),
                            int.Parse(z_mesg.m_data[3].m_ListItems[i][2].m_Value.ToString()), int.Parse(z_mesg.m_data[3].m_ListItems[i][3].m_Value.ToString()), int.Parse(z_mesg.m_data[3].m_ListItems[i][4].m_Value.ToString())));
                    }
                    z_trans.m_extra = list;
                    if ((bool)z_mesg.m_data[0].m_Value == false)
                    {
                        // Not at end of list, read next list batch.
                        int clientHandle = int.Parse(z_mesg.m_data[1].m_Value.ToString());
                        int serverHandle = int.Parse(z_mesg.m_data[2].m_Value.ToString());

                        owner.FileListNext(clientHandle, serverHandle, z_trans.m_syncMode, z_trans.m_timeoutInterval, z_trans);
                    }
                    else
                    {
                        if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                        {
                            z_trans.m_SyncEvent.Set();
                        }
                    }
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FL'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FL'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

        }

        public class FileAbortCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fa' callback called");
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FA'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FA'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class VarSetCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'vs' callback called");
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'VS'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'VS'");
                }
            }
        }

        public class VarInfoCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'vi' callback called");
                int varType = int.Parse(z_mesg.m_data[0].m_Value.ToString());
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'VI'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'VI'");
                }
            }
        }

        public class VarGetCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'vg' callback called");
                TelteRix.WriteLine(z_mesg.m_data[0].m_Value.ToString());
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'VG'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'VG'");
                }
            }
        }

        public class VarListCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'lv' callback called");
                ArrayList list;
                if (z_trans.m_extra == null)
                {
                    list = new ArrayList();
                }
                else
                {
                    list = (ArrayList)z_trans.m_extra;
                }
                int numVarsRet = int.Parse(z_mesg.m_data[0].m_Value.ToString());

                int startIdx = int.Parse(z_trans.m_cmd.m_DataItem[1].Value.ToString());
                int endIdx = int.Parse(z_trans.m_cmd.m_DataItem[2].Value.ToString());

                for (int i = 0; i < numVarsRet; i ++)
                {
                    list.Add(new TECPVarData(z_mesg.m_data[1].m_ListItems[i][0].m_Value.ToString(), int.Parse(z_mesg.m_data[1].m_ListItems[i][1].m_Value.ToString())));
                }
                z_trans.m_extra = list;
                int varCount = endIdx - startIdx + 1;
                if (numVarsRet == varCount)
                {
                    owner.ListVarsNext(z_trans);
                }
                else
                {
                    if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                    {
                        z_trans.m_SyncEvent.Set();
                    }
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'VG'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'VG'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileRenameCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fr' callback called");
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FR'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FR'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileDeleteCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fd' callback called");
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FD'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class FileCopyCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'fc' callback called");
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'FC'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'FC'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class ListProgsCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'lp' callback called");
                if (z_mesg != null)
                {
                    ArrayList list;
                    if (z_trans.m_extra == null)
                    {
                        list = new ArrayList();
                    }
                    else
                    {
                        list = (System.Collections.ArrayList)z_trans.m_extra;
                    }
                    string[] dataString = ((string)z_mesg.m_data[0].m_Value).Split(new char[] { ',' });
                    int num = int.Parse(dataString[0]);
                    for (int i = 0; i < num; i++)
                    {
                        list.Add(new TECPProgData(
                            z_mesg.m_data[0].m_ListItems[i][0].m_Value.ToString(),
                            (TECPClient.ProgramType)int.Parse(z_mesg.m_data[0].m_ListItems[i][1].m_Value.ToString()),
                            int.Parse(z_mesg.m_data[0].m_ListItems[i][2].m_Value.ToString()),
                            int.Parse(z_mesg.m_data[0].m_ListItems[i][3].m_Value.ToString()),
                            (bool)z_mesg.m_data[0].m_ListItems[i][4].m_Value,
                            (bool)z_mesg.m_data[0].m_ListItems[i][5].m_Value));
                    }
                    z_trans.m_extra = list;
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'LP'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'LP'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class ParamBlockDefineCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'p0' callback called");                
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'P0'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'P0'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public class ParamBlockAppendCallback : ITECPResponseCallback
        {
            public void SuccessCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans)
            {
                TelteRix.WriteLine("'p1' callback called");
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }

            public void ErrorCallback(TECPClient owner, TECPResponseMessage z_mesg, Command z_command, TECPTransmitMessage z_trans, TECPErrorCode z_err)
            {
                if (z_err == TECPErrorCode.SERVER_ERROR)
                {
                    TelteRix.WriteLine("An error occured on the server: " + z_mesg.m_cmd);
                }
                else if (z_err == TECPErrorCode.TIMEOUT_ERROR)
                {
                    TelteRix.WriteLine("Timeout error response from 'P1'");
                }
                else
                {
                    TelteRix.WriteLine("Unknown error reponse from 'P1'");
                }
                if ((z_trans.m_syncMode == SyncMode.SYNC) || (z_trans.m_syncMode == SyncMode.SYNC_TIMEOUT))
                {
                    z_trans.m_SyncEvent.Set();
                }
            }
        }

        public const int AR_NEW_HMI_FILE = 1;
        public const int AR_SEND_TGI_FILE = 2;
        public const int AR_NEW_TGI_FILE = 4;
        public const int AR_NEW_FIRMWARE = 8;
        public const int AR_TIMEOUT_CHANGED = 16;
        public const int AR_SET_PAGE = 32;

        public const int AR1_CHANNEL9_PROCESS = 1;
        public const int AR1_CHANNEL9_ROBOT = 2;
        public const int AR1_CHANNEL9_USER = 4;
        public const int AR1_CHANNEL9_COMPILE = 8;
        public const int AR1_CHANNEL9_GLOBAL = 16;
        

        public const int AR_DATA_IDX_NEW_HMI_FILENAME = 0;
        public const int AR_DATA_IDX_NEW_HMI_FILESIZE = 1;
        public const int AR_DATA_IDX_NEW_POLL_TIMEOUT = 2;
        public const int AR_DATA_IDX_NEW_FIRMWARE_FILENAME = 3;
        public const int AR_DATA_IDX_NEW_FIRMWARE_FILESIZE = 4;
        public const int AR_DATA_IDX_SET_PAGE = 5;

        private ITECPResponseCallback m_TECPResponseCallbacks;
        private ITECPErrorCallback m_ErrorCallback;
        private Queue m_TECPMessageQueue;
        private List<TECPTransmitMessage> m_TECPTransmittedList;
        private int m_TimeoutHistoryIndex;
        private bool m_TransmitBusy;

        private ITECPResponseCallback m_callbacks;

        public TcpClient m_TCPClient;
        private NetworkStream m_ConnectionStream;

        private Thread m_ReceiverThread;
        private Thread m_TransmitterThread;
        private Thread m_TimeoutThread;
        private ulong m_timeoutGranularity = 200;
        public ulong m_lastTimePollSent = 0;

        private AutoResetEvent m_TransmitEvent = new AutoResetEvent(false);

        private int m_MessageId;
        private Command[] m_Commands;

        private List<DataItem> m_CurrentSelectedCommandLists = new List<DataItem>();

        private bool _m_connected;
        public bool m_connected { get { return _m_connected && !m_ShutDown.WaitOne(0, false); } set { _m_connected = value; } }
        public bool m_ignore_timeouts = false;
        private Hashtable m_correctResp;
        private System.DateTime m_StartDate = new System.DateTime(1970, 1, 1);


        /*
         * The stuff related to reconnection.
         */
        private int m_NumReconnectionTries = -1;
        private int m_ReconnectionInterval = 10;
        private SyncMode m_ReconnectSyncMode = SyncMode.SYNC_TIMEOUT;
        private ulong m_ReconnectTimeout = 5000;
        private bool m_Reconnecting;
        private Thread m_ReconnectThread;
        private IJalvadorReconnectionListener m_Listener;
        public bool IsReconnecting { get { return m_Reconnecting; } }

        public int m_Port;
        public string m_LocalIPAddress;
        public string m_RemoteIPAddress;

        private int m_Platform;
        public int Platform { get { return m_Platform; } }
        private int m_WindowsVersion;

        private ITECPResponseCallback m_ARCallback;
        private ITECPResponseCallback m_AR1Callback;

	    private uint m_TimeoutMultiplier;	
        private int m_ConfigCRC;

        /*
         * Enable / disable timeout
         */
        public bool m_dbgNoTimeouts = false;

        private uint m_VarListChunkSize = DEF_VAR_LIST_CHUNK_SIZE;
        private int m_version_server_major;
        private int m_version_server_minor;
        private int m_version_tecp_major;
        private int m_version_tecp_minor;
        public int ServerVersionMajor { get { return m_version_server_major; } }
        public int ServerVersionMinor { get { return m_version_server_minor; } }
        public int ServerTECPVersionMajor { get { return m_version_tecp_major; } }
        public int ServerTECPVersionMinor { get { return m_version_tecp_minor; } }

        private Int16 m_ScreenW;
        private Int16 m_ScreenH;

        private TECPStream data = new TECPStream(100);
        private TECPStream hdr = new TECPStream(12, false);   // No checksum, CRC done by socket

        private ManualResetEvent m_ShutDown = new ManualResetEvent(false);

        const string ErrNotConnected = "Not connected";
        const string ErrDisconnected = "Disconnected";
    }
}
