/*
 * Sends a system software file from the PC to the controller, either through the held connection's
 * own transfer or through its FTP transfer, using the FTP user, password and directory given at
 * construction.
 */
using System;
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Wraps a connection so that a firmware upgrade can transfer the system software
    /// either over the controller connection itself or over FTP.
    /// </summary>
    public class FirmwareLoaderProtocolWrapper : IDisposable
    {
        private Connection _connectionMpe;
        private string _ftpUser;
        private string _ftpPassword;
        private string _ftpDirectory;

        public FirmwareLoaderProtocolWrapper(Connection connection, string ftpUser, string ftpPassword, string ftpDirectory)
        { _connectionMpe = connection; _ftpUser = ftpUser; _ftpPassword = ftpPassword; _ftpDirectory = ftpDirectory; }
        /// <summary>
        /// Only drops the stored references; the connection itself is not disposed here.
        /// </summary>
        public void Dispose() 
        { _connectionMpe = null; _ftpUser = null; _ftpPassword = null; _ftpDirectory = null; }
        public bool TransferSystemSoftwareFromPcToController(bool useFtp, ConnectionSettings settings, string localFileName, ICommunicationsContext oc)
        {
            if (!useFtp)
                return _connectionMpe.TransferSystemSoftwareFromPcToController(localFileName, oc);
            // The host comes from the settings' Ethernet IP entry, and the remote name is the
            // local path without its directory, so C:\fw\sys.bin is sent as sys.bin; a null user,
            // password or directory becomes an empty string.
            return _connectionMpe.FtpTransferFromPcToController(settings.ToDictionary()[ConnectionSettingsEthernet.Keys.IP.ToString()], localFileName,
                _ftpDirectory ?? string.Empty, System.IO.Path.GetFileName(localFileName), _ftpUser ?? string.Empty, _ftpPassword ?? string.Empty, oc);
        }
    }
}
