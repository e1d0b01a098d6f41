/*
 * Builds IOSTATUS and IOSTATUSMASK command lines from slot, address and index, sends them through
 * the inherited Execute, and for the reads parses the reply as an integer. Each read returns
 * false, with the out value left at 0, when the send fails, the reply is empty or the reply is not
 * a whole number.
 */
using System;

namespace Jalvador.CommunicationsLibrary
{
    public class IOSTATUS : Command
    {
        public static bool ExecuteGetIoStatus(CommandQueue commandQueue, int slot, int address, int index, out int status, ICommunicationsContext context)
        {
            var t = string.Format("IOSTATUS({0},{1},-1,{2})", slot, address, index);
            status = 0;
            string res;
            bool success = Execute(commandQueue, t, out res, context);
            if (!success)
                return false;
            if (string.IsNullOrEmpty(res))
                return false; //bad response
            return Int32.TryParse(res, out status);
        }

        public static bool ExecuteSetIoStatusMask(CommandQueue commandQueue, int slot, int address, int index, int statusmask, ICommunicationsContext context)
        {
            // The set form puts the mask before the index, in the position where the read form
            // sends -1.
            var t = string.Format("IOSTATUSMASK({0},{1},1,{2},{3})", slot, address, statusmask, index);

            return Execute(commandQueue, t, context);
        }

        public static bool ExecuteGetIoStatusMask(CommandQueue commandQueue, int slot, int address, int index, out int statusmask, ICommunicationsContext context)
        {
            var t = string.Format("IOSTATUSMASK({0},{1},1,-1,{2})", slot, address, index);
            statusmask = 0;
            string res;
            bool success = Execute(commandQueue, t, out res, context);
            if (!success)
                return false;
            if (string.IsNullOrEmpty(res))
                return false; //bad response
            return Int32.TryParse(res, out statusmask);
        }
    }
}
