/*
 * Writes a string to a temporary local file, sends it to the remote name with TECPClient.FileSend,
 * and then deletes the local file. All the work happens in the constructor; Succeeded is true only
 * if the send returned NO_ERROR, and any exception while writing or sending leaves it false.
 */
using System;
using System.IO;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	/// <summary> This class uploads a local text to a remote 
    /// temporary registered file (success only if upload succeeded) 
    /// and after use it deletes the file </summary>
	public class TempRemoteUpload : IDisposable
	{
		private Boolean _succeeded;
		public Boolean Succeeded { get { return _succeeded; } }

		internal TempRemoteUpload(String remoteFileName, TECPClient.ProgramType type, String content)
            : this(remoteFileName, type, content, 
            SharedEnvironment.Instance.Dynamic.TECPClient, SharedEnvironment.Instance.TransmitTimeout)
		{
		}

		public TempRemoteUpload(String remoteFileName, TECPClient.ProgramType type, String content, TECPClient tecp, UInt64 timeout)
		{
			String remoteName = remoteFileName.Substring(remoteFileName.IndexOf(':') + 1);
            // Any type other than tempFile or textFile is sent as tempFile.
            if (type != TECPClient.ProgramType.tempFile && type != TECPClient.ProgramType.textFile)
                type = TECPClient.ProgramType.tempFile;
            // The local name is the temp folder plus the tick count plus the remote name after its
            // first colon, so "X:log.txt" becomes something like "<temp>/123456log.txt".
            string localFileName = Path.Combine(Path.GetTempPath(), Environment.TickCount + remoteName);
            try
            {
                using (StreamWriter sw = new StreamWriter(localFileName))
                    sw.Write(content ?? string.Empty);
                _succeeded = RemoteUpload(remoteFileName, type, localFileName, tecp, timeout);
            }
            catch (Exception) { }
            finally
            {
                // The finally block runs after success, failure or exception, so the local copy is
                // removed before the constructor returns unless the delete itself fails.
                if (File.Exists(localFileName))
                {
                    try
                    {
                        File.Delete(localFileName);
                    }
                    catch
                    { }
                }
            }
		}

        public static Boolean RemoteUpload(String remoteFileName, TECPClient.ProgramType type, String localFile, TECPClient tecp, UInt64 timeout)
        {
            string error;
            TECPErrorCode rc = tecp.FileSend(localFile, remoteFileName, type, TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out error);
            if (rc != TECPErrorCode.NO_ERROR)
            {
                TelteRix.WriteLine(string.Format("Puttin remote file '{0}' failed: ({1}) {2}",remoteFileName, rc, error)); 
                return false;
            }
            return true;
        }

		#region IDisposable implementation
		/// <summary>
		/// There is nothing to release here, because the constructor has already tried to delete
		/// the local file.
		/// </summary>
		public void Dispose()
		{
		}
		#endregion
	}	
}
