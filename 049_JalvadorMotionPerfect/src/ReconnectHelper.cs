using System;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Reconnects a wizard's own connection to the controller after the controller was reset
    /// (system software stored, FPGA programmed, power cycled), with the connection settings of
    /// the main window's controller.
    /// </summary>
    public class ReconnectHelper
    {
        /// <summary> How long a reset may take before the reconnection is given up. </summary>
        private const int ResetTimeoutMS = 60000;

        /// <summary> Pause before each connection attempt, while the controller restarts. </summary>
        private const int AttemptIntervalMS = 1000;

        private readonly MainWindow _mw;
        private readonly Connection _connection;

        public ReconnectHelper(MainWindow mw, Connection connection, bool inBootMode)
        {
            _mw = mw;
            _connection = connection;
            IsInBootMode = inBootMode;
        }

        /// <summary>
        /// Set while the controller may print start-up text (store, reset); a reconnection made
        /// while set reads that text away before the connection is used.
        /// </summary>
        public bool IsDumping { get; set; }

        /// <summary> Whether the controller answered in boot mode after the last reconnection. </summary>
        public bool IsInBootMode { get; private set; }

        /// <summary> Sends a carriage return to the controller's command line. </summary>
        public void SendCR()
        {
            string error;
            if (!_connection.WriteDirect(Channel_t.channelDefault, new[] { '\r' }, 1, out error, new TimeoutCommunicationsContext(500)))
            {
                Logger.LogMessage(LogMessageType.Warning, error);
            }
        }

        /// <summary>
        /// Drops the connection and connects again until the controller answers or the reset
        /// timeout passes. A cancelled wait throws CancelableOperationException.
        /// </summary>
        /// <returns>True when connected again.</returns>
        public bool WaitForResetToComplete(ProgressIndicator progress)
        {
            ConnectionSettings settings = _mw.Controller.ConnectionSettings;
            if (progress != null)
            {
                progress.IsIndeterminate = true;
            }

            return CancelableOperation.ExecuteWithResultInThread(oc =>
            {
                _connection.Disconnect();
                int start = Environment.TickCount;
                while (!oc.Cancel && Environment.TickCount - start < ResetTimeoutMS)
                {
                    Thread.Sleep(AttemptIntervalMS);
                    try
                    {
                        _connection.Connect(settings, oc);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogMessage(LogMessageType.Message, ex.Message);
                        continue;
                    }

                    if (IsDumping)
                    {
                        _connection.CheckIfControllerIsFlooding();
                    }
                    IsInBootMode = _connection.CommandQueue != null && _connection.CommandQueue.IsInBootMode;
                    return true;
                }
                return false;
            }, new SimpleCommunicationsContext(), 500);
        }
    }
}
