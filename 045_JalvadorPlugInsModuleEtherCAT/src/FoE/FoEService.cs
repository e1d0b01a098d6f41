using System;
using System.Globalization;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.CommunicationsLibrary.ETHERCAT;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// File access over EtherCAT (FoE) through the controller: the controller moves a file between
    /// its own file system and the mailbox of the slave at a slot and address. The send runs on the
    /// controller and is followed through its progress; a failed step reports the controller's last
    /// FoE error.
    /// </summary>
    internal static class FoEService
    {
        /// <summary>
        /// How long the progress of a send is waited for between two reads.
        /// </summary>
        private const int _progressPollMS = 200;

        /// <summary>
        /// Sends the controller file <paramref name="controllerFileName"/> to the slave, where it is
        /// stored as <paramref name="slaveFileName"/>; returns once the slave holds all of it.
        /// </summary>
        public static void SendToSlave(IController controller, int slot, uint deviceAddress, string controllerFileName, string slaveFileName, string password, string deviceName, ICommunicationsContext context)
        {
            var commandQueue = controller.CommandQueue;
            if (!ExecuteLowLevel(commandQueue, context, true, Functions.EC_FOE_SEND_FILE, slot, deviceAddress, Quoted(controllerFileName), Quoted(slaveFileName), password))
                ThrowLastError(commandQueue, slot, deviceAddress, context);

            var progress = CancelableOperation.Progress;
            string message = string.IsNullOrEmpty(deviceName) ? Properties.Localizable.StrSendingFileToDevice_ : deviceName + ": " + Properties.Localizable.StrSendingFileToDevice_;
            while (true)
            {
                context.CheckForCancelAndThrow();

                // The controller answers the percentage sent so far; a negative one ends the send
                // with an error.
                string[] response;
                int percentage;
                if (!ExecuteLowLevel(commandQueue, context, out response, true, Functions.EC_FOE_SEND_PROGRESS, slot, deviceAddress) ||
                    response.Length == 0 || !int.TryParse(response[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out percentage) || percentage < 0)
                    ThrowLastError(commandQueue, slot, deviceAddress, context);
                else
                {
                    progress.LogMessage(message);
                    progress.Percentage = Math.Min(percentage, 100);
                    if (percentage >= 100)
                        return;
                    Thread.Sleep(_progressPollMS);
                }
            }
        }

        /// <summary>
        /// Reads the slave's file <paramref name="slaveFileName"/> into the controller file
        /// <paramref name="controllerFileName"/>.
        /// </summary>
        public static void FetchFromSlave(IController controller, int slot, uint deviceAddress, string controllerFileName, string slaveFileName, string password, ICommunicationsContext context)
        {
            var commandQueue = controller.CommandQueue;
            if (!ExecuteLowLevel(commandQueue, context, true, Functions.EC_FOE_RECV_FILE, slot, deviceAddress, Quoted(controllerFileName), Quoted(slaveFileName), password))
                ThrowLastError(commandQueue, slot, deviceAddress, context);
        }

        /// <summary>
        /// File names go to the controller as string literals.
        /// </summary>
        private static string Quoted(string fileName)
        {
            return "\"" + fileName + "\"";
        }

        /// <summary>
        /// Throws the controller's last FoE error of the slave; when that cannot be read either, the
        /// communication error or cancel reason.
        /// </summary>
        private static void ThrowLastError(CommandQueue commandQueue, int slot, uint deviceAddress, ICommunicationsContext context)
        {
            context.CheckForCancelAndThrow();
            string error = context.ErrorStringOrCancelReason();
            string[] response;
            if (ExecuteLowLevel(commandQueue, new SimpleCommunicationsContext(), out response, true, Functions.EC_FOE_SEND_LAST_ERROR, slot, deviceAddress) &&
                response.Length > 0 && !string.IsNullOrEmpty(response[0]))
                error = string.Join(Environment.NewLine, response);
            throw new ApplicationException(error);
        }
    }
}
