using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// Tool centre point calibration on the controller: TCP_CALIBRATE(src,dst,count[,orientation])
    /// takes count flange poses (X,Y,Z,U,V,W each, from TABLE(src) on) at which the tool tip touched
    /// one fixed point, and writes the tool offset X, Y, Z and the deviation of the poses from the
    /// result to TABLE(dst)..TABLE(dst+3). With an orientation, only the offset across that tool
    /// axis is found and the part along it is 0.
    /// </summary>
    public class TCP_CALIBRATE : Command
    {
        public static bool Execute(CommandQueue commandQueue, int sourceTableAddress, int resultTableAddress, int count, ToolOrientation? orientation, ICommunicationsContext context)
        {
            string cmd = string.Format(CultureInfo.InvariantCulture, "TCP_CALIBRATE({0},{1},{2}", sourceTableAddress, resultTableAddress, count);
            if (orientation.HasValue)
            {
                cmd += "," + ((int)orientation.Value).ToString(CultureInfo.InvariantCulture);
            }
            return Execute(commandQueue, cmd + ")", context);
        }
    }
}
