/*
 * Reads the active axis numbers by sending AXISLIST and converting each token of the reply to an
 * integer. Any token that is not an integer fails the whole call, records an error quoting the
 * reply, and leaves activeAxes null.
 */
using System;


namespace Jalvador.CommunicationsLibrary
{
    public class AXISLIST : Command
    {
        static char[] _separators = { ',', ' ', '\n', '\r', '\t' };

        public static bool Execute(CommandQueue commandQueue, out int[] activeAxes, ICommunicationsContext context)
        {
            string response;
            if (!Execute(commandQueue, "AXISLIST", out response, context))
            {
                activeAxes = null;
                return false;
            }
            // Commas, spaces, tabs and line breaks all separate tokens, so "0, 1\r\n4" gives
            // {0,1,4}. An empty reply gives an empty array and true.
            var axes = response.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
			int[] aAxes = new int[axes.Length];
            for (int i = 0; i < axes.Length; i++)
            {
                if (!int.TryParse(axes[i], out aAxes[i]))
                {
                    activeAxes = null;
                    context.Error.Add(new ErrorContext.MinoLinError("AXISLIST", Properties.Resources.StrInvalidResponse_ + response));
                    return false;
                }
            }
            activeAxes = aAxes;
            return true;
        }
    }
}
