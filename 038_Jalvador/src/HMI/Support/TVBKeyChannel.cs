/*
 * Forwards key commands to a TECP channel. The sender must expose a non-negative write channel.
 * The command is converted by KeyDisdpatcher.ToChannelCommand and written synchronously with the
 * constructor's timeout, and failures are logged through TelteRix. SetTECPClient must come before
 * SendKey, or the write dereferences a null client.
 */
using System.Windows.Forms;
using Jalvador.TECP;
using Jalvador.HMI.Support;
using Jalvador.HMI.Controls;

namespace Jalvador.HMI.Support
{
    public class TVBKeyChannel
    {
        private TECPClient m_Client;
        private ulong m_TimeOut;
        public TVBKeyChannel(ulong z_TimeOut)
        {
            m_TimeOut = z_TimeOut;
        }
        public void SetTECPClient(TECPClient z_Client)
        {
            m_Client = z_Client;
        }

        public void SendKey(object sender, string cmd)
        {
            IChannelWriteNumber writeBind = sender as IChannelWriteNumber;
            // Senders without a channel binding, or bound to a negative channel, are ignored
            // without logging.
            if (writeBind != null && writeBind.WriteChannel >= 0)
            {
                string error;
                var r = m_Client.WriteChannel(writeBind.WriteChannel, KeyDisdpatcher.ToChannelCommand(cmd), TECPClient.SyncMode.SYNC_TIMEOUT, m_TimeOut, out error);
                if (r != TECPErrorCode.NO_ERROR)
                    TelteRix.WriteLine("Sending key {0} to channel {1} failed: ({2}) {3}", cmd, writeBind.WriteChannel, r, error);
            }
        }
    }
}
