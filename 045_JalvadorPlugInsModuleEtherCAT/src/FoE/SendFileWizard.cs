/*
 * Builds the file transfer wizard: one shared SendFileContext as its DataContext, the two file
 * pages in an order set by the direction, and the transmit page last.
 */
using System.Windows;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.FoE
{
    public static class SendFileWizard
    {
        public static WizardDialog Create( IController controller, int slot, uint deviceAddress , string deviceName, bool isSend )
        {
            var wizard = new WizardDialog( null );
            // Must be set before the pages are built, because each page constructor copies the
            // wizard's DataContext and Page_RemoteFile subscribes to its events.
            wizard.DataContext = new SendFileContext( controller, slot, deviceAddress, deviceName, isSend  );
            if ( isSend )
            {
                // Sending picks the PC file first and then names the device file. Receiving
                // reverses that order.
                wizard.AddPage(new Page_LocalFile(wizard, true));
                wizard.AddPage(new Page_RemoteFile(wizard, true));
            }
            else
            {

                wizard.AddPage(new Page_RemoteFile(wizard, false));
                wizard.AddPage(new Page_LocalFile(wizard, false));
            }

            wizard.AddPage( new Page_Transmit( wizard, isSend ) );
            return wizard;
        }
    }
}
