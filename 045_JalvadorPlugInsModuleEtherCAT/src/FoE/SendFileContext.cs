/*
 * Holds the state of one file transfer wizard and performs the transfer. The pages fill in
 * LocalFileName, RemoteFileName and Password through change-notifying properties, and TransmitFile
 * then runs Send or Receive under CancelableOperation. Both directions stage the data in a
 * randomly named temporary file on the controller. Sending uploads the PC file there and then has
 * FoEService push it to the slave device. Receiving fetches from the slave into that file and then
 * downloads it to the PC. Afterwards the temporary file is removed and the progress window's
 * visibility is restored.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Modules;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// Provides wizard context for the send file feature.
    /// </summary>
    public class SendFileContext : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Direction, controller, slot, device address and display name are fixed here. Only the
        /// file names and the password change later.
        /// </summary>
        public SendFileContext( IController controller, int slotAddress, uint deviceAddress, string deviceName, bool isSend )
        {
            _isSend = isSend;
            _controller = controller;
            _slotAddress = slotAddress;
            _deviceAddress = deviceAddress;
            _deviceName = deviceName;
        }

        private bool _isSend;
        private IController _controller;
        private int _slotAddress;
        private uint _deviceAddress;
        private string _localFileName;
        private string _remoteFileName;
        private string _password;
        private bool _isTransmitting;
        private string _deviceName;

        /// <summary>
        /// Indicates if the file is sent to the device rather than received from it.
        /// </summary>
        public bool IsSend
        {
            get { return _isSend; }
        }

        /// <summary>
        /// The local file name specifying the location of the file on the PC.
        /// </summary>
        public string LocalFileName
        {
            get
            {
                return _localFileName;
            }
            set
            {
                if ( _localFileName != value )
                {
                    _localFileName = value;
                    NotifyPropertyChanged( "LocalFileName" );
                }
            }
        }

        /// <summary>
        /// The remote file name specifying the remote file.
        /// </summary>
        public string RemoteFileName
        {
            get
            {
                return _remoteFileName;
            }
            set
            {
                // Page_RemoteFile listens for this notification to refresh its Next button, and it
                // is raised only when the value really changes.
                if ( _remoteFileName != value )
                {
                    _remoteFileName = value;
                    NotifyPropertyChanged( "RemoteFileName" );
                }
            }
        }

        /// <summary>
        /// The password for the device secured with a password.
        /// </summary>
        public string Password
        {
            get
            {
                return _password;
            }
            set
            {
                if ( _password != value )
                {
                    _password = value;
                    NotifyPropertyChanged( "Password" );
                }
            }
        }


        /// <summary>
        /// Indicates if transmittion is in progress.
        /// </summary>
        public bool IsTransmitting
        {
            get
            {
                return _isTransmitting;
            }
            private set
            {
                if ( _isTransmitting != value )
                {
                    _isTransmitting = value;
                    NotifyPropertyChanged( "IsTransmitting" );
                }
            }
        }

        /// <summary>
        /// The displayed name of the device
        /// </summary>
        public string DeviceName
        {
            get
            {
                return _deviceName;
            }
        }

        /// <summary>
        /// Transmits the file based on the value of IsSend.
        /// </summary>
        public void TransmitFile()
        {
            try
            {
                // True for the whole call, and reset in the finally block even when the operation
                // throws.
                IsTransmitting = true;
                // The lambda gets a communications context, which Send or Receive use to check for
                // cancellation. A fresh SimpleCommunicationsContext and the value 500 are also
                // passed to the runner.
                CancelableOperation.ExecuteInThread(
                    ( oc ) =>
                {
                    if ( _isSend )
                        Send( oc );
                    else
                        Receive( oc );
                },
                    new SimpleCommunicationsContext(),
                    500 );
            }
            finally
            {
                IsTransmitting = false;
            }
        }

        private void Send( ICommunicationsContext context )
        {
            CancelableOperation.Progress.LogMessage( Properties.Localizable.StrLoadingFile_ );
            // A fresh random name keeps each transfer's temporary file apart.
            string tempFileName = Path.GetRandomFileName();
            // Remembered so the finally block hides the progress window again only if it was
            // hidden before.
            bool isProgVisible = CancelableOperation.Progress.IsVisible;
            CancelableOperation.Progress.IsVisible = true;
            bool logErrors = false;

            // The transfer scope stays open across the upload, the send and the cleanup, and the
            // using block closes it.
            using ( _controller.BeginTransfer( tempFileName, false, StorageMask.Ram | StorageMask.Disc ) )
            {
                bool fileLoaded = false;
                try
                {
                    _controller.TransferTmpFileToController( LocalFileName, tempFileName, ProgramStorage_t.PS_DISK );
                    // Set only after the upload succeeds, so the cleanup does not try to remove a
                    // file that was never created.
                    fileLoaded = true;
                    // Waits one second after the upload before the file is sent to the device.
                    Thread.Sleep( 1000 );
                    // A blank or whitespace-only password is sent as "0" (for example "  " becomes
                    // "0"). Any other text is passed unchanged.
                    FoEService.SendToSlave( _controller, _slotAddress, _deviceAddress, tempFileName, RemoteFileName, string.IsNullOrWhiteSpace( Password ) ? "0" : Password, DeviceName, context );
                    // Checked after the send, so a cancel requested during it comes out as an
                    // exception.
                    context.CheckForCancelAndThrow();
                }
                finally
                {
                    if ( !isProgVisible )
                        CancelableOperation.Progress.IsVisible = false;
                    try
                    {
                        if ( fileLoaded )
                            _controller.RemoveTmpFile( tempFileName, ProgramStorage_t.PS_DISK );
                    }
                    catch( Exception ex )
                    {
                        Logger.LogMessage( LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None );
                        // Cleanup failures are logged, not thrown, so they do not hide the outcome
                        // of the send.
                        logErrors = true;
                    }
                }
            }

            if ( logErrors )
            {
                // Runs only after a failed cleanup: a further transfer scope with no file name and
                // disc storage only is opened and closed at once.
                using ( _controller.BeginTransfer( null, true, StorageMask.Disc ) )
                { }
            }
        }

        private void Receive( ICommunicationsContext context )
        {
            CancelableOperation.Progress.LogMessage( Properties.Localizable.StrReceivingFile_ );
            string tempFileName = Path.GetRandomFileName();
            // Create a temporay binary file on the controller for the data.
            tempFileName += ".bin";
            bool isProgVisible = CancelableOperation.Progress.IsVisible;
            CancelableOperation.Progress.IsVisible = true;

            using ( _controller.BeginTransfer( tempFileName, true, StorageMask.Ram | StorageMask.Disc ) )
            {
                try
                {
                    // Uses the same password rule as Send, where a blank password becomes "0". The
                    // device file is first written into the controller's temporary file.
                    FoEService.FetchFromSlave( _controller, _slotAddress, _deviceAddress, tempFileName, RemoteFileName, string.IsNullOrWhiteSpace( Password ) ? "0" : Password, context );
                    // Pauses one second between the fetch and the download to the PC.
                    Thread.Sleep( 1000 );
                    // Copies the staged file to LocalFileName as binary data.
                    _controller.TransferFromController( LocalFileName, tempFileName, ProgramType_t.PTYPE_BINARY, ProgramStorage_t.PS_DISK );
                    context.CheckForCancelAndThrow();
                }
                finally
                {
                    if ( !isProgVisible )
                        CancelableOperation.Progress.IsVisible = false;
                    try
                    {
                        // Removal is tried even when the fetch failed, since nothing records
                        // whether the temporary file exists. Any error is only logged.
                        _controller.RemoveTmpFile( tempFileName, ProgramStorage_t.PS_DISK );
                    }
                    catch( Exception ex )
                    {
                        Logger.LogMessage( LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None );
                    }
                }
            }
        }
    }
}
