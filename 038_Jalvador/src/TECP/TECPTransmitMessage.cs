using System;
using System.Threading;

namespace Jalvador.TECP
{
    /// <summary>
    /// A command on its way to the controller, with how its caller waits for the reply: a
    /// synchronous caller waits on m_SyncEvent and reads m_result, an asynchronous one gets the
    /// reply through m_callbacks.
    /// </summary>
    public class TECPTransmitMessage
    {
        public Command m_cmd;
        public TECPClient.SyncMode m_syncMode;
        public int m_msgID;
        public bool m_noResponse;
        public bool m_useCallback;
        public bool m_useTimeout;
        /// <summary>Milliseconds allowed for the reply.</summary>
        public ulong m_timeoutInterval;
        /// <summary>Time (milliseconds) after which the reply counts as late.</summary>
        public ulong m_timeoutStamp;
        public TECPClient.ITECPResponseCallback m_callbacks;
        public TECPResponseMessage m_result;
        public FileData m_FileData;
        public ITECPFileTransCallback m_FileGetUserCallback;
        public object m_extra;
        public ManualResetEvent m_SyncEvent = new ManualResetEvent(false);

        private TECPErrorCode m_ErrorCode = TECPErrorCode.NO_ERROR;
        private string m_ErrorStr;

        public TECPTransmitMessage(Command z_cmd, TECPClient.SyncMode z_SyncMode, ulong z_Timeout)
        {
            m_cmd = z_cmd;
            m_syncMode = z_SyncMode;
            m_timeoutInterval = z_Timeout;
            m_useTimeout = (z_SyncMode == TECPClient.SyncMode.SYNC_TIMEOUT) || (z_SyncMode == TECPClient.SyncMode.ASYNC_TIMEOUT);
            m_useCallback = (z_SyncMode == TECPClient.SyncMode.ASYNC) || (z_SyncMode == TECPClient.SyncMode.ASYNC_TIMEOUT);
        }

        /// <summary>
        /// Callbacks make the reply go to them, whatever the sync mode.
        /// </summary>
        public void SetCallbacks(TECPClient.ITECPResponseCallback z_callbacks)
        {
            m_callbacks = z_callbacks;
            m_useCallback = z_callbacks != null;
        }

        public void SetExtra(object z_extra)
        {
            m_extra = z_extra;
        }

        public void SetTimeoutAfter(ulong z_Milliseconds)
        {
            m_timeoutStamp = (ulong)DateTime.Now.Ticks / 10000 + z_Milliseconds;
        }

        public void SetError(TECPErrorCode z_Code, string z_ErrorStr)
        {
            m_ErrorCode = z_Code;
            m_ErrorStr = z_ErrorStr;
        }

        public TECPErrorCode ErrorCode
        {
            get { return m_ErrorCode; }
        }

        public string ErrorStr
        {
            get { return m_ErrorStr; }
        }
    }
}
