/*
 * Downloads or uploads one file over SFTP or plain FTP. The protocol and port come from
 * ConnectInfo.Secure and Port, or, when Secure is null, from DecideIfSecure, which probes the
 * host. Each public transfer checks its arguments, then runs the work through
 * CancelableOperation.ExecuteInThread with a SimpleCommunicationsContext. That context's Cancelled
 * handler closes whichever connection object the worker has stored in a captured local.
 * DecideIfSecure races TCP connects on ports 21, 2121 and 22, and WaitTwo settles the two
 * remaining probes when the first one to finish was refused.
 */
using FtpLib;
using Renci.SshNet;
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    public class FtpTransferHelper
    {
        /// <summary>
        /// Connect Info
        /// </summary>
        public class ConnectInfo
        {
            /// <summary>
            /// Default timeout(seconds)
            /// </summary>
            public const int DefaultTimeout = 60;

            public string Host { get; set; }
            /// <summary>
            /// If not setted(null), decided by automaticaly
            /// </summary>
            public int? Port { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            /// <summary>
            /// Timeout is in seconds and is applied only to the SFTP connection through
            /// TimeSpan.FromSeconds; the plain FTP path here does not pass it on.
            /// </summary>
            public int Timeout { get; set; }
            /// <summary>
            /// If not setted(null), decided by automaticaly
            /// </summary>
            public bool? Secure { get; set; }

            /// <summary>
            /// Port is read only when Secure is set. With Secure left null, the port found by
            /// probing is used and any Port given here is not consulted.
            /// </summary>
            public ConnectInfo(string host, string username, string password, bool? secure = null, 
                int? port = null, int timeout = DefaultTimeout)
            {
                Host = host;
                Port = port;
                Username = username;
                Password = password;
                Secure = secure;
                Timeout = timeout;
            }
        }

        /// <summary>
        /// Download File via FTP/SFTP
        /// </summary>
        /// <param name="info">Connection Information</param>
        /// <param name="localFile">Destination File</param>
        /// <param name="remoteFile">Source File</param>
        public static void DownloadFile(ConnectInfo info, string localFile, string remoteFile)
        {
            // All arguments are checked before any thread or connection is started, so bad input
            // fails on the caller's thread.
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if(string.IsNullOrEmpty(localFile))
            {
                throw new ArgumentException("localFile");
            }
            if (string.IsNullOrEmpty(remoteFile))
            {
                throw new ArgumentException("remoteFile");
            }
            // These locals are captured by the Cancelled handler, which skips any that is still
            // null; a connection can only be closed on cancel once the worker has stored it here.
            SftpClient sftpRef = null;
            FtpConnection ftpRef = null;
            SimpleCommunicationsContext context = new SimpleCommunicationsContext();
            // Acts only when the cancel flag is true, and closes the connection under a lock on
            // the same object the worker locks for its own Close, so the two closes never run at
            // once.
            context.Cancelled += delegate (ICommunicationsContext s, bool cancel) {
                if (cancel)
                {
                    if (sftpRef != null)
                    {
                        lock (sftpRef)
                        {
                            sftpRef.Disconnect();
                        }
                    }
                    if (ftpRef != null)
                    {
                        lock (ftpRef)
                        {
                            ftpRef.Close();
                        }
                    }
                }
            };
            CancelableOperation.ExecuteInThread((oc) =>
            {
                bool secure = false;
                int port;
                // With Secure set, the port falls back by protocol: Secure true and Port null
                // gives 22, Secure false and Port null gives 21.
                if (info.Secure != null)
                {
                    secure = info.Secure.Value;
                    port = info.Port != null ? info.Port.Value : (secure ? 22 : 21);
                }
                else
                {
                    // The probe gets a fixed budget of 1000 ms and throws ApplicationException if
                    // no port answers within it.
                    secure = DecideIfSecure(info.Host, 1000, out port);
                }

                if (secure)
                {
                    try
                    {
                        // For example, the default Timeout of 60 becomes a one-minute connection
                        // timeout.
                        var connectionInfo = new Renci.SshNet.PasswordConnectionInfo(info.Host, port, info.Username, info.Password)
                        {
                            // ConnectionTimeout is called Timeout
                            Timeout = TimeSpan.FromSeconds(info.Timeout)
                        };
                        using (var sftp = new SftpClient(connectionInfo))
                        {
                            CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrConnectingTo0___, info.Host));
                            sftp.Connect();
                            // FileMode.Create truncates an existing local file before the transfer
                            // starts, so a failed download leaves only what was written so far.
                            using (var fs = new FileStream(localFile, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                            {
                                CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrTransferring0___, Path.GetFileName(remoteFile)));
                                sftp.DownloadFile(remoteFile, fs);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Any SFTP failure, including connect or local file errors, is rethrown as
                        // ApplicationException naming the remote file, with the original as inner
                        // exception; the FTP branch does no such wrapping.
                        throw new ApplicationException(string.Format(Localizable.StrDownload_0_ViaSFTPFailed, remoteFile), e);
                    }
                }
                else
                {
                    using (var con = new FtpConnection(info.Host, port, info.Username, info.Password))
                    {
                        // Storing the connection lets the Cancelled handler close it while GetFile
                        // is still running.
                        ftpRef = con;
                        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrConnectingTo0___, info.Host));
                        con.Open();
                        con.Login();
                        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrTransferring0___, Path.GetFileName(remoteFile)));
                        con.GetFile(
                            remoteFile, // remote file
                            localFile,  // destination local file
                            false       // non-binary
                        );
                        // The lock pairs with the one in the Cancelled handler so this Close and a
                        // cancel-triggered Close do not overlap.
                        lock (con)
                        {
                            con.Close();
                        }
                    }
                }
            }, context, 200);
        }

        /// <summary>
        /// Upload File via FTP/SFTP
        /// </summary>
        /// <param name="info">Connection Information</param>
        /// <param name="localFile">Source File</param>
        /// <param name="remoteFile">Destination File</param>
        public static void UploadFile(ConnectInfo info, string localFile, string remoteFile)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            if (string.IsNullOrEmpty(localFile))
            {
                throw new ArgumentException("localFile");
            }
            if (string.IsNullOrEmpty(remoteFile))
            {
                throw new ArgumentException("remoteFile");
            }
            FtpConnection ftpRef = null;
            SimpleCommunicationsContext context = new SimpleCommunicationsContext();
            context.Cancelled += delegate (ICommunicationsContext s, bool c) {
                if (ftpRef != null)
                {
                    if (c)
                    {
                        lock (ftpRef)
                        {
                            ftpRef.Close();
                        }
                    }
                }
            };
            CancelableOperation.ExecuteInThread((oc) =>
            {
                bool secure = false;
                int port;
                if (info.Secure != null)
                {
                    secure = info.Secure.Value;
                    port = info.Port != null ? info.Port.Value : (secure ? 22 : 21);
                }
                else
                {
                    secure = DecideIfSecure(info.Host, 1000, out port);
                }

                if (secure)
                {
                    try
                    {
                        var connectionInfo = new Renci.SshNet.PasswordConnectionInfo(info.Host, port, info.Username, info.Password)
                        {
                            // ConnectionTimeout is called Timeout
                            Timeout = TimeSpan.FromSeconds(info.Timeout)
                        };
                        using (var sftp = new SftpClient(connectionInfo))
                        {
                            CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrConnectingTo0___, info.Host));
                            sftp.Connect();
                            // FileMode.Open throws if the local file does not exist; that error is
                            // caught below and wrapped like any other SFTP failure.
                            using (var fs = new FileStream(localFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                            {
                                CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrTransferring0___, Path.GetFileName(remoteFile)));
                                // The final argument true lets SSH.NET overwrite an existing
                                // remote file.
                                sftp.UploadFile(fs, remoteFile, true);
                            }
                            sftp.ChangePermissions(remoteFile, 777);
                        }
                    }
                    catch (Exception e)
                    {
                        throw new ApplicationException(string.Format(Localizable.StrUpload_0_ViaSFTPFailed, remoteFile), e);
                    }
                }
                else
                {
                    using (FtpConnection con = new FtpConnection(info.Host, port, info.Username, info.Password))
                    {
                        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrConnectingTo0___, info.Host));
                        con.Open();
                        con.Login();
                        CancelableOperation.Progress.LogMessage(string.Format(Localizable.StrTransferring0___, Path.GetFileName(remoteFile)));
                        // The file is first sent under a .tmp name, so the target name only points
                        // at complete content once the rename succeeds. For example, report.csv is
                        // sent as report.csv.tmp.
                        string tempFile = remoteFile + ".tmp";
                        con.PutFile(localFile, tempFile);
                        // An existing target is removed before the rename, because the rename is
                        // not relied on to replace it.
                        if(con.FileExists(remoteFile))
                        {
                            con.RemoveFile(remoteFile);
                        }
                        con.RenameFile(tempFile, remoteFile);
                        lock (con)
                        {
                            con.Close();
                        }
                    }
                }
            }, context, 200);
        }

        #region Protocol decision
        /// <summary>
        /// check if port opens really
        /// </summary>
        /// <param name="host"></param>
        /// <param name="port"></param>
        /// <returns></returns>
        private static bool TryOpenTcpPort(string host, int port)
        {
            try
            {
                // The client is disposed on every path, so a successful probe connection is closed
                // at once.
                using (var client = new TcpClient())
                {
                    client.Connect(host, port);
                    // Any exception from Connect, such as a refused connection or an unresolvable
                    // host, ends up as false below.
                    return client.Connected;
                }
            }
            catch(Exception)
            {                 
                // through
            }
            return false;
        }

        /// <summary>
        /// Settles a race between two remaining probes within the time left. If the first to finish
        /// succeeded, its port and protocol flag win. If it failed, the other probe is waited on
        /// for the remaining milliseconds and wins only if it completes true. Every other outcome
        /// throws.
        /// </summary>
        private static bool WaitTwo(Task<bool> task1, int port1, bool sec1, Task<bool> task2, int port2, bool sec2, int timeout, out int port)
        {
            int start = Environment.TickCount;
            // WaitAny returns -1 on timeout, which matches neither case and so reaches the throw
            // below.
            int idx = Task.WaitAny(new Task[] { task1, task2 }, timeout);
            // rem is the budget left after the wait. For example, with a timeout of 900 and a
            // first result after 300 ms, the other probe gets 600 ms.
            int rem = timeout - (Environment.TickCount - start);
            switch (idx)
            {
                case 0:
                    // The result of a completed task is read without blocking.
                    if (task1.Result)
                    {
                        port = port1;
                        return sec1;
                    }
                    else if (rem > 0 && task2.Wait(rem) && task2.Result)
                    {
                        port = port2;
                        return sec2;
                    }
                    break;
                case 1:
                    if (task2.Result)
                    {
                        port = port2;
                        return sec2;
                    }
                    else if (rem > 0 && task1.Wait(rem) && task1.Result)
                    {
                        port = port1;
                        return sec1;
                    }
                    break;
            }
            // Reached when both probes failed, the time ran out, or the wait timed out. In each
            // case port stays unassigned because an exception is thrown.
            throw new ApplicationException("Failed to detect connection type");
        }

        /// <summary>
        /// Decide connection type
        /// <list type="ordered">
        ///     <item>21port => plain ftp</item>
        ///     <item>2121port => plain ftp</item>
        ///     <item>22port => secure ftp(SFTP)</item>
        /// </list>
        /// </summary>
        /// <param name="host">FTP Server URL</param>
        /// <param name="timeoutMS">check ports timeout(milliseconds)</param>
        /// <param name="port">decided port</param>
        /// <returns>True if secure ftp</returns>
        public static bool DecideIfSecure(string host, int timeoutMS, out int port)
        {
            // All three probes start at once and are never cancelled; any that are still running
            // after this method returns keep running, and their results are ignored.
            Task<bool> tcp21 = Task.Run(() => TryOpenTcpPort(host, 21));
            Task<bool> tcp2121 = Task.Run(() => TryOpenTcpPort(host, 2121));
            // The 100 ms delay gives both plain FTP ports a head start, so a host that accepts
            // both 21 and 22 within that window is reported as plain FTP on 21.
            Task<bool> task22 = Task.Run(() => { Thread.Sleep(100); return TryOpenTcpPort(host, 22); });
            int start = Environment.TickCount;
            // The first probe to finish decides the next step. For example, if 21 is refused after
            // 50 ms of a 1000 ms budget, idx is 0, rem is about 950, and WaitTwo then races 2121
            // against 22 for that time.
            int idx = Task.WaitAny(new Task[] { tcp21, tcp2121, task22 }, timeoutMS);
            int rem = timeoutMS - (Environment.TickCount - start);
            switch (idx)
            {
                case 0:
                    if(tcp21.Result)
                    {
                        port = 21;
                        return false;
                    }
                    else if(rem > 0)
                    {
                        return WaitTwo(tcp2121, 2121, false, task22, 22, true, rem, out port);
                    }
                    break;
                case 1:
                    if(tcp2121.Result)
                    {
                        port = 2121;
                        return false;
                    }
                    else if (rem > 0)
                    {
                        return WaitTwo(tcp21, 21, false, task22, 22, true, rem, out port);
                    }
                    break;
                case 2:
                    if (task22.Result)
                    {
                        port = 22;
                        return true;
                    }
                    else if (rem > 0)
                    {
                        return WaitTwo(tcp21, 21, false, tcp2121, 2121, false, rem, out port);
                    }
                    break;
            }
            // Also reached when the first finished probe failed with no time left, or when WaitAny
            // timed out with -1.
            throw new ApplicationException("Failed to detect connection type");
        }
#endregion
    }
}
