using System;
using System.Globalization;
using System.IO;
using System.Threading;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    /// <summary>
    /// File access over EtherCAT (FoE) to a drive behind the controller: a PC file goes to the controller's memory
    /// card as a temporary file and from there to the drive's mailbox (the controller's ETHERCAT $140-$143), and
    /// the way back for a drive's file. The controller-side steps are also those of 045's FoE wizard (FoEService).
    /// </summary>
    public static class FileAccess_EtherCAT
    {
        /// <summary>
        /// How long the progress of a send is waited for between two reads.
        /// </summary>
        private const int ProgressPollMS = 200;

        /// <summary>
        /// Sends the PC file to the drive at the slot and address, stored there as <paramref name="fileOnDevice"/>;
        /// returns once the drive holds all of it.
        /// </summary>
        public static void SendFile(IController controller, int slot, uint address, string localFileName, string fileOnDevice, string password, ICommunicationsContext context)
        {
            string tempFileName = Path.GetRandomFileName();
            using (controller.BeginTransfer(tempFileName, false, StorageMask.Ram | StorageMask.Disc))
            {
                controller.TransferTmpFileToController(localFileName, tempFileName, ProgramStorage_t.PS_DISK);
                try
                {
                    SendToSlave(controller, slot, address, tempFileName, fileOnDevice, Password(password), null, context);
                }
                finally
                {
                    RemoveTemporaryFile(controller, tempFileName);
                }
            }
        }

        /// <summary>
        /// Reads the drive's file <paramref name="fileOnDevice"/> into the PC file.
        /// </summary>
        public static void ReceiveFile(IController controller, int slot, uint address, string fileOnDevice, string localFileName, string password, ICommunicationsContext context)
        {
            string tempFileName = Path.GetRandomFileName() + ".bin";
            using (controller.BeginTransfer(tempFileName, true, StorageMask.Ram | StorageMask.Disc))
            {
                try
                {
                    FetchFromSlave(controller, slot, address, tempFileName, fileOnDevice, Password(password), context);

                    controller.TransferFromController(localFileName, tempFileName, ProgramType_t.PTYPE_BINARY, ProgramStorage_t.PS_DISK);
                }
                finally
                {
                    RemoveTemporaryFile(controller, tempFileName);
                }
            }
        }

        /// <summary>
        /// Sends the controller file <paramref name="controllerFileName"/> to the drive, stored there as
        /// <paramref name="fileOnDevice"/>; returns once the drive holds all of it. A progress message, where given, is
        /// shown with the percentage sent.
        /// </summary>
        public static void SendToSlave(IController controller, int slot, uint address, string controllerFileName, string fileOnDevice, string password, string progressMessage, ICommunicationsContext context)
        {
            var queue = controller.CommandQueue;
            if (!ETHERCAT.ExecuteLowLevel(queue, context, true, ETHERCAT.Functions.EC_FOE_SEND_FILE, slot, address, Quoted(controllerFileName), Quoted(fileOnDevice), password))
                ThrowLastError(queue, slot, address, context);

            var progress = CancelableOperation.Progress;
            // The controller answers the percentage sent so far; a negative one ends the send with an error.
            int percentage = 0;
            while (percentage < 100)
            {
                context.CheckForCancelAndThrow();
                string[] response;
                if (!ETHERCAT.ExecuteLowLevel(queue, context, out response, true, ETHERCAT.Functions.EC_FOE_SEND_PROGRESS, slot, address) ||
                    response.Length == 0 || !int.TryParse(response[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out percentage) || percentage < 0)
                    ThrowLastError(queue, slot, address, context);

                if (!string.IsNullOrEmpty(progressMessage))
                    progress.LogMessage(progressMessage);
                progress.Percentage = Math.Min(percentage, 100);
                if (percentage < 100)
                    Thread.Sleep(ProgressPollMS);
            }
        }

        /// <summary>
        /// Reads the drive's file <paramref name="fileOnDevice"/> into the controller file
        /// <paramref name="controllerFileName"/>.
        /// </summary>
        public static void FetchFromSlave(IController controller, int slot, uint address, string controllerFileName, string fileOnDevice, string password, ICommunicationsContext context)
        {
            var queue = controller.CommandQueue;
            if (!ETHERCAT.ExecuteLowLevel(queue, context, true, ETHERCAT.Functions.EC_FOE_RECV_FILE, slot, address, Quoted(controllerFileName), Quoted(fileOnDevice), password))
                ThrowLastError(queue, slot, address, context);
        }

        /// <summary>
        /// A temporary file that cannot be removed is logged, so it does not hide how the transfer ended.
        /// </summary>
        private static void RemoveTemporaryFile(IController controller, string tempFileName)
        {
            try
            {
                controller.RemoveTmpFile(tempFileName, ProgramStorage_t.PS_DISK);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }

        private static string Quoted(string fileName)
        {
            return "\"" + fileName + "\"";
        }

        /// <summary>
        /// FoE passwords are numbers; none is sent as 0.
        /// </summary>
        private static string Password(string password)
        {
            return string.IsNullOrWhiteSpace(password) ? "0" : password;
        }

        /// <summary>
        /// Throws the controller's last FoE error of the drive; when that cannot be read either, the communication
        /// error or cancel reason.
        /// </summary>
        private static void ThrowLastError(CommandQueue queue, int slot, uint address, ICommunicationsContext context)
        {
            context.CheckForCancelAndThrow();
            string error = context.ErrorStringOrCancelReason();
            string[] response;
            if (ETHERCAT.ExecuteLowLevel(queue, new SimpleCommunicationsContext(), out response, true, ETHERCAT.Functions.EC_FOE_SEND_LAST_ERROR, slot, address) &&
                response.Length > 0 && !string.IsNullOrEmpty(response[0]))
                error = string.Join(Environment.NewLine, response);
            throw new ApplicationException(error);
        }
    }
}
