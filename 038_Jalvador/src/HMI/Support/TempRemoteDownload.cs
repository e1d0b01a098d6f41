/*
 * Fetches a remote file over a TECPClient into the temp folder and deletes the local copy on
 * Dispose. The constructor builds the local name, calls RemoteDownload and keeps the name only on
 * success, so Succeeded and LocalFileName both reflect whether the transfer worked.
 */
using System;
using System.IO;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
	/// <summary> This class downloads remote file to temporary folder
	/// and after use it deletes the file </summary>
	public class TempRemoteDownload : IDisposable
	{
		public string LocalFileName
		{
			get { return _localFileName; }
		}
		public Boolean Succeeded
		{
			get { return _localFileName != null; }
		}
		public Int32 FileCRC
		{
			get
			{
				return _fileCRC;
			}
		}

		private String _localFileName;
		private Int32 _fileCRC;

		internal TempRemoteDownload(String remoteFileName)
            : this(remoteFileName,0,false,SharedEnvironment.Instance.Dynamic.TECPClient,SharedEnvironment.Instance.TransmitTimeout)
		{
		}

		public TempRemoteDownload(String remoteFileName, Int32 fileCRC, Boolean useCRC, TECPClient tecp, UInt64 timeout)
		{
			// Drops everything up to and including the first colon: "X:data.txt" gives "data.txt";
			// with no colon IndexOf returns -1 and the whole name is kept.
			String remoteName = remoteFileName.Substring(remoteFileName.IndexOf(':') + 1);

			_fileCRC = fileCRC;
			// Prefixing Environment.TickCount makes repeated downloads of one name unlikely to
			// share a local path.
			string localFileName = Path.Combine(Path.GetTempPath(), Environment.TickCount + remoteName);
			if (RemoteDownload(remoteFileName, localFileName, ref _fileCRC, useCRC, tecp, timeout))
				_localFileName = localFileName;
		}

		public static Boolean RemoteDownload(String remoteFileName, String localFileName, ref Int32 fileCRC, Boolean useCRC, TECPClient tecp, ulong timeout)
		{
			bool cmpCrc;
			string error;
			TECPErrorCode rc = tecp.FileGet(useCRC, ref fileCRC, remoteFileName, localFileName, out cmpCrc, null,
				TECPClient.SyncMode.SYNC_TIMEOUT, timeout, out error);
			if (rc != TECPErrorCode.NO_ERROR)
			{
				TelteRix.WriteLine("Getting remote file {0} failed: ({1}) {2}", remoteFileName, rc, error);
				return false;
			}

			// Only when FileGet asks for a CRC comparison are the low 16 bits of fileCRC checked
			// against the local file's CRC; if that CRC cannot be computed, the download still
			// counts as successful.
			if (cmpCrc)
			{
				UInt16 localCRC;
				if (Utilities.CalculateFileCrc(localFileName, out localCRC))
					return ((UInt16)fileCRC == localCRC);
			}
		    return true;
		}

		#region IDisposable implementation
		public void Dispose()
		{
			// Only a successful download has a file to delete; a failed delete is ignored, and the
			// name is cleared either way, so a second Dispose does nothing.
			if (Succeeded)
			{
				if (File.Exists(_localFileName))
				{
					try
					{
						File.Delete(_localFileName);
					}
					catch
					{}
				}
			}
			_localFileName = null;
		}
		#endregion
	}
}
