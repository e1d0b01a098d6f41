// Stand-in for FtpLib's FtpConnection (not served): an FTP session on a host, with the file
// operations 029's FtpTransferHelper and 049's Connection call, done by FtpWebRequest.
using System;
using System.IO;
using System.Net;

namespace FtpLib
{
    public class FtpConnection : IDisposable
    {
        private readonly string _host;
        private readonly int _port;
        private readonly NetworkCredential _credential;
        private string _currentDirectory = "/";
        private bool _open;

        public FtpConnection(string host, string username, string password)
            : this(host, 21, username, password)
        {
        }

        public FtpConnection(string host, int port, string username, string password)
        {
            if (string.IsNullOrEmpty(host))
                throw new ArgumentNullException("host");
            _host = host;
            _port = port;
            _credential = new NetworkCredential(username ?? "anonymous", password ?? string.Empty);
        }

        public void Open()
        {
            _open = true;
        }

        /// <summary>Logs in by listing the current directory with the credentials.</summary>
        public void Login()
        {
            using (Request(string.Empty, WebRequestMethods.Ftp.PrintWorkingDirectory).GetResponse())
            {
            }
        }

        public void SetCurrentDirectory(string directory)
        {
            if (string.IsNullOrEmpty(directory))
                return;
            _currentDirectory = directory.StartsWith("/") ? directory : Combine(_currentDirectory, directory);
            if (!_currentDirectory.EndsWith("/"))
                _currentDirectory += "/";
        }

        public void PutFile(string localFile, string remoteFile)
        {
            FtpWebRequest request = Request(remoteFile, WebRequestMethods.Ftp.UploadFile);
            using (Stream source = File.OpenRead(localFile))
            using (Stream target = request.GetRequestStream())
            {
                source.CopyTo(target);
            }
            using (request.GetResponse())
            {
            }
        }

        public void GetFile(string remoteFile, string localFile, bool failIfExists)
        {
            if (failIfExists && File.Exists(localFile))
                throw new IOException(localFile);
            using (WebResponse response = Request(remoteFile, WebRequestMethods.Ftp.DownloadFile).GetResponse())
            using (Stream source = response.GetResponseStream())
            using (Stream target = File.Create(localFile))
            {
                source.CopyTo(target);
            }
        }

        public bool FileExists(string remoteFile)
        {
            try
            {
                using (Request(remoteFile, WebRequestMethods.Ftp.GetFileSize).GetResponse())
                {
                    return true;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        public void RemoveFile(string remoteFile)
        {
            using (Request(remoteFile, WebRequestMethods.Ftp.DeleteFile).GetResponse())
            {
            }
        }

        public void RenameFile(string from, string to)
        {
            FtpWebRequest request = Request(from, WebRequestMethods.Ftp.Rename);
            request.RenameTo = to;
            using (request.GetResponse())
            {
            }
        }

        public void Close()
        {
            _open = false;
        }

        public void Dispose()
        {
            Close();
        }

        private FtpWebRequest Request(string path, string method)
        {
            if (!_open)
                throw new InvalidOperationException("The FTP connection is not open.");
            string remote = path.StartsWith("/") ? path : Combine(_currentDirectory, path);
            var request = (FtpWebRequest)WebRequest.Create(new UriBuilder("ftp", _host, _port, remote).Uri);
            request.Method = method;
            request.Credentials = _credential;
            request.UseBinary = true;
            request.KeepAlive = false;
            return request;
        }

        private static string Combine(string directory, string name)
        {
            return directory.EndsWith("/") ? directory + name : directory + "/" + name;
        }
    }
}
