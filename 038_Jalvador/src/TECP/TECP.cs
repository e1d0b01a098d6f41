using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Collections;
using System.Diagnostics.CodeAnalysis;

namespace Jalvador.TECP
{
	#region StartUp State
	/// <summary>
	/// Describes the state after starting TECP and just after a reconnection.
	/// </summary>
	/// 
	//----------------------------------------
	public enum STARTUP_STATE : int
	{
		/// <summary>
		/// Start condition; client is connected, HMI File is not transmitted.
		/// </summary>
		SS_CONNECTED = 1,
		/// <summary>
		/// HMI File is transmitted and loaded.
		/// </summary>
		SS_HMI_PAGE_LOADED = 2,
		/// <summary>
		/// All the described above has be done to reach that state.
		/// </summary>
		SS_RUNNING = 3,
		/// <summary>
		/// An Error occurred. When the server is busy and the operation could not be performed.
		/// </summary>
		SS_IN_ERROR = 4
	};
	#endregion

	#region Error Code
	/// <summary>
	/// Error types of the communication.
	/// </summary>
	/// 
	//----------------------------------------
	public enum TECPErrorCode : int
	{
		/// <summary>
		/// No error
		/// </summary>
		NO_ERROR = 0,
		/// <summary>
		/// Timeout error.
		/// </summary>
		TIMEOUT_ERROR = 1,
		/// <summary>
		/// Connection error; could not connect.
		/// </summary>
		CONNECT_ERROR = 2,
		/// <summary>
		/// An error occurred while processing the request on the server, the request may or may not have been started.
		/// </summary>
		SERVER_ERROR = 3,
		/// <summary>
		/// Client is trying to open a file on the server which is already opened.
		/// </summary>
		FILE_BUSY_ERROR = 4,
		/// <summary>
		/// It is impossible to do Synchonousm in Asynchonousm or vice verso Mode.
		/// </summary>
		SYNCMODE_ERROR = 5,
		/// <summary>
		/// Transmit error.
		/// </summary>
		TRANSMIT_ERROR = 6,
		/// <summary>
		/// Receive error.
		/// </summary>
		RECEIVE_ERROR = 7,
		/// <summary>
		/// Error on writing file on the server.
		/// </summary>
		WRITEFILE_ERROR = 8,
		/// <summary>
		/// Error on reading file on the server.
		/// </summary>
		READFILE_ERROR = 9,
		/// <summary>
		/// Error parsing the received response message id.
		/// </summary>
		MESSAGEID_ERROR = 10,
		/// <summary>
		/// Error in packet length parsed from response. 
		/// </summary>
		INVALID_CHUNK_SIZE = 11,        
        /// <summary>
        /// Param name does not exist on server
        /// </summary>
        PARAMETER_ERROR = 12, 
	};
	#endregion

	#region StatusType
	/// <summary>
	/// Type of event indicated in callbacks for asynchronous event notifications.
	/// </summary>
	public enum StatusType : int
	{
		/// <summary>
		/// STARTUP_STATE has changed, read CurrentStatus for new STARTUP_STATE value.
		/// </summary>
		ST_STARTUPSTATE = 0,
		/// <summary>
		/// CURRENT_STATUS has changed, it can be STARPAGE or an error state.
		/// </summary>
		ST_CURRENTPAGE = 1
	}
	#endregion

	#region Parameter Block 
	/// <summary>
	/// Parameter Block type
	/// </summary>
	public enum ParamBlockType : int
	{
		/// <summary>
		/// Axis parameter block
		/// </summary>
		PB_AXIS = 0,
		/// <summary>
		/// System parameter block
		/// </summary>
		PB_SYS = 1,
		/// <summary>
		/// VR parameter block
		/// </summary>
		PB_VR = 2,
		/// <summary>
		/// Table parameter block
		/// </summary>
		PB_TABLE = 3,
		/// <summary>
		/// Program parameter block
		/// </summary>
		PB_PROG = 4,
		/// <summary>
		/// Dummy parameter block
		/// </summary>
		PB_DUMMY = 5
	}
	#endregion

	#region Data Format
	/// <summary>
	/// Data formats used in TECP messages
	/// </summary>
	public enum DataFormat : int
	{
		/// <summary>
		/// Undefined
		/// </summary>
		DF_UNDEFINED = 0,
		/// <summary>
		/// 32-bit two's complement integer
		/// </summary>
		DF_INT32 = 1,
		/// <summary>
		/// 64-bit IEEE double precision floating point datatype
		/// </summary>
		DF_NUMBER = 2,
		/// <summary>
		/// A one byte integer string length followed by ASCII character string
		/// </summary>
		DF_STRLEN = 3,
		/// <summary>
		/// A 32-bit two's complement integer string length followed by wide character string
		/// </summary>
		DF_WSTRLEN = 4,
		/// <summary>
		/// A 32-bit two's complement integer string length followed 
		/// by a specified number of bytes of data to be passed verbatim
		/// </summary>
		DF_RAW = 5,
		/// <summary>
		/// Boolean data format of 1 Byte. false = 0, true = non-zero
		/// </summary>
		DF_BOOL = 6,
		/// <summary>
		/// An array of simple types (non collections). This data type is constructed out of multiple simple elements.
		/// Described in600 Series Configuration Guide
		/// </summary>
		DF_ARRAY = 7,
		/// <summary>
		/// A list of data elements as described in 600 Series Configuration Guide. 
		/// To represents collections like ArrayList and Hashtable.
		/// </summary>
		DF_LIST = 8,
		/// <summary>
		/// A one byte integer string length in "AM" format, followed by an ASCII character string
		/// </summary>
		DF_TIME = 9,		

		/// <summary>
		/// A 32-bit two's complement integer string length followed by single character strings
		/// </summary>
		DF_TRIOSTRING = 10,


		/// <summary>
		/// Range data format. This data type holds two 64-bit IEEE double precision floating point datatype
		/// </summary>
		DF_RANGE = 11,

		/// <summary>
		/// One past the last index
		/// </summary>
		__lastIndex = DF_RANGE + 1
	}
	#endregion

	#region FileData
	/// <summary>
	/// Structure describing file exchanges between client and server 
	/// </summary>
	public struct FileData
	{
		/// <summary>
		/// File to write on the server
		/// </summary>
		public string m_WriteFilename;
		/// <summary>
		/// File stream of the file we write on the server
		/// </summary>
		public FileStream m_WriteFileStream;
		/// <summary>
		/// File to read on the server
		/// </summary>
		public string m_ReadFilename;
		/// <summary>
		/// File stream of the file we read on the server
		/// </summary>
		public FileStream m_ReadFileStream;

		/// <summary>
		/// Flag to indicate that the computed CRC is equal to the CRC computed from the server
		/// </summary>
		public bool m_FileCRCEqual;
		/// <summary>
		/// CRC computed from the server
		/// </summary>
		public int m_FileCRC;

		/// <summary>
		/// The number of block we have to get from the server
		/// </summary>
		public int m_FileGetBlockCount;
	}
	#endregion

    #region CURRENT_STATUS
    /// <summary>
    /// Specifies what types of pages there are. StarPage is an initial HMI page, and page change callback is invoked when it is loaded.
    /// Error pages are special HMI pages for the result of an error event.
    /// </summary>
    /// <remarks>The number of page type which can be notified can be changed anytime in future revisions.</remarks>
    public enum CURRENT_STATUS : int
    {
        /// <summary>
        /// StarPage
        /// </summary>
        CS_STARTUP_STATE = 0,
        /// <summary>
        /// Hmi page was changed.
        /// </summary>
        CS_PAGE_CHANGE = 1
    };
    #endregion



    /// <summary>
    /// An interface to implement for receiving notifications about TECP Error state changes
    /// </summary>
    public interface ITECPErrorCallback
    {
        /// <summary>
        /// Called on an error event
        /// </summary>
        /// <param name="z_Code">TECP error code</param>
        /// <param name="z_ErrorStr">String describing the error occurred</param>
        void ErrorOccurred(TECPErrorCode z_Code, String z_ErrorStr);

        /// <summary>
        /// Called when TECP catches an exception inside of a background thread
        /// </summary>
        /// <param name="z_Code">TECP error code</param>        
        /// <param name="e">exception</param>
        void ExceptionOccurred(TECPErrorCode z_Code, Exception e);
    }

    /// <summary>
    /// An interface to implement for receiving notifications when a file transfer has occurred.
    /// </summary>
    public interface ITECPFileTransCallback
    {
        /// <summary>
        /// Called when a file is written to/read from the server       
        /// </summary>
        /// <param name="z_Filename">
        /// File written
        /// </param>
        /// <param name="z_Number">
        /// Number of bytes written so far
        /// </param>
        /// <param name="z_FileSize">
        /// File size in bytes
        /// </param>
        /// <param name="z_BlockSize">
        /// Number of bytes transferred at once
        /// </param>
        void OnBlockTransfer(String z_Filename, int z_Number, 
                                        int z_FileSize, int z_BlockSize);        
    }

    /// <summary>
    /// An interface for notifications about TECP reconnection events
    /// </summary>
    public interface IJalvadorReconnectionListener
    {
        /// <summary>
        /// Receive reconnection attempts
        /// </summary>
        /// <param name="z_Id">Number of connection attempts</param>
        /// <param name="z_Remaining">Time to next attempt</param>
        void OnReconnectionAttempt(
								int z_Id, 
								int z_Remaining );

        /// <summary>
        /// Called when a reconnection has succeeded
        /// </summary>
        /// <param name="z_Id">Number of connection attempts</param>
        /// <param name="z_Remaining">Time to next attempt</param>
        /// <param name="z_PollTimeout">The max polling timeout (ms) </param>
        /// <param name="z_HMIName">Name of the HMI Page</param>
        /// <param name="z_FileSize">File Size of HMI Page</param>
        void OnReconnectionSuccess(
            int z_Id,
            int z_Remaining,
            String z_HMIName,
            int z_FileSize,
            int z_PollTimeout);

        /// <summary>
        /// Called when a reconnection attempt has failed
        /// </summary>
        /// <param name="z_Id">Number of connection attempts</param>
        /// <param name="z_Remaining">Time to next attempt</param>
        void OnReconnectionFailure(
            int z_Id,
            int z_Remaining);

        /// <summary>
        /// Called when a reconnection is requested
        /// </summary>
        /// <param name="z_errorCode">errorCode of original command</param>
        /// <param name="z_ErrorStr">error string</param>
        void ReconnectionRequest(TECPErrorCode z_errorCode, String z_ErrorStr);
    }

	public enum TECPVarPollErrors
	{
		/// <summary>
		/// No error.
		/// </summary>
		OK = 0,
		/// <summary>
		/// Control name not found
		/// </summary>
		CONTROL_NOT_FOUND,
		/// <summary>
		/// Property name/id not found/not allowed
		/// </summary>
		PROPERTY_NOT_FOUND,
		/// <summary>
		/// Variable not found/not accessible
		/// </summary>
		VARIABLE_NOT_FOUND,
	};

}
