using System;
using System.Globalization;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The I/O of a kinematic group: KINEMATIC_GROUP_IO(i,kmi,kai,esi,dmi,rei,sai,dei,mei,mpo,reo,ero)
    /// sets the lines (-1: not used); KINEMATIC_GROUP_IO(i) reads them back as one line
    /// i,kmi,...,ero (this build's own text).
    /// </summary>
    public class KINEMATIC_GROUP_IO : Command
    {
        public static string GenerateSetCommand(robo_data.robot_def_io data)
        {
            return string.Format(CultureInfo.InvariantCulture, "KINEMATIC_GROUP_IO({0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10},{11})",
                data.address, data.KMI, data.KAI, data.ESI, data.DMI, data.REI, data.SAI, data.DEI, data.MEI, data.MPO, data.REO, data.ERO);
        }

        public static bool ExecuteSet(CommandQueue commandQueue, robo_data.robot_def_io data, ICommunicationsContext context)
        {
            return Execute(commandQueue, GenerateSetCommand(data), context);
        }

        public static bool ExecuteGet(CommandQueue commandQueue, int index, ref robo_data.robot_def_io data, ICommunicationsContext context)
        {
            string reply;
            string cmd = string.Format(CultureInfo.InvariantCulture, "KINEMATIC_GROUP_IO({0})", index);
            if (!Execute(commandQueue, cmd, out reply, context))
            {
                return false;
            }
            int[] v;
            if (!KINEMATIC_GROUP.TryParseInts((reply ?? string.Empty).Trim(), out v) || v.Length != 12)
            {
                ReportError(context, cmd, Properties.Resources.StrInvalidResponse_ + reply);
                return false;
            }
            data = new robo_data.robot_def_io(v[0], v[1], v[2], v[3], v[4], v[5], v[6], v[7], v[8], v[9], v[10], v[11]);
            return true;
        }
    }
}
