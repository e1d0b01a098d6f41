using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    /// <summary>
    /// File access over EtherCAT (FoE) through the controller: the controller moves a file between
    /// its own file system and the mailbox of the slave at a slot and address. The steps are the
    /// drives' (ElbeNor's FileAccess_EtherCAT): the send runs on the controller and is followed
    /// through its progress; a failed step reports the controller's last FoE error.
    /// </summary>
    internal static class FoEService
    {
        /// <summary>
        /// Sends the controller file <paramref name="controllerFileName"/> to the slave, where it is
        /// stored as <paramref name="slaveFileName"/>; returns once the slave holds all of it.
        /// </summary>
        public static void SendToSlave(IController controller, int slot, uint deviceAddress, string controllerFileName, string slaveFileName, string password, string deviceName, ICommunicationsContext context)
        {
            string message = string.IsNullOrEmpty(deviceName) ? Properties.Localizable.StrSendingFileToDevice_ : deviceName + ": " + Properties.Localizable.StrSendingFileToDevice_;
            FileAccess_EtherCAT.SendToSlave(controller, slot, deviceAddress, controllerFileName, slaveFileName, password, message, context);
        }

        /// <summary>
        /// Reads the slave's file <paramref name="slaveFileName"/> into the controller file
        /// <paramref name="controllerFileName"/>.
        /// </summary>
        public static void FetchFromSlave(IController controller, int slot, uint deviceAddress, string controllerFileName, string slaveFileName, string password, ICommunicationsContext context)
        {
            FileAccess_EtherCAT.FetchFromSlave(controller, slot, deviceAddress, controllerFileName, slaveFileName, password, context);
        }
    }
}
