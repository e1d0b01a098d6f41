using System.Text.RegularExpressions;

namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// The controller's robot definition data: the kinematic group (robot type, table, axes),
    /// its I/O, the jog inputs of its axes and the named points and frames it works with.
    /// </summary>
    public static class robo_data
    {
        /// <summary>
        /// Kinematic group number of a robot, as the KINEMATIC_GROUP command takes it.
        /// 0 means no robot is defined.
        /// </summary>
        public enum RobotType
        {
            None = 0,
            MP_ROBOT_TYPE_6_AXIS_SERIAL = 1,
            Standard = MP_ROBOT_TYPE_6_AXIS_SERIAL,
            MP_ROBOT_TYPE_CARTESIAN_SCARA = 2,
            MP_ROBOT_TYPE_PALLETISER = 3,
            MP_ROBOT_TYPE_AXYZBC_ARTICULATED = 4,
            MP_ROBOT_TYPE_XYZ = 5,
            MECH_5_ROBOT = 6,
            BasicSCARA = 7,
            CartesianGantry_Standard = 8,
        }

        /// <summary>
        /// The robot types the robot tool has its own data for.
        /// </summary>
        public static class RobotTypes
        {
            public const RobotType Unknown = RobotType.None;
            public const RobotType Default6Axis = RobotType.MP_ROBOT_TYPE_6_AXIS_SERIAL;
            public const RobotType Scara4 = RobotType.MP_ROBOT_TYPE_CARTESIAN_SCARA;
            public const RobotType Palletizer = RobotType.MP_ROBOT_TYPE_PALLETISER;
        }

        /// <summary>
        /// A named point with orientation (tool offset, frame, target) at an address of the controller.
        /// </summary>
        public class named_orientation_t
        {
            public int address;
            public string name;
            public double X;
            public double Y;
            public double Z;
            public double U;
            public double V;
            public double W;
        }

        /// <summary>
        /// A named point with orientation and a size (collision object).
        /// </summary>
        public class named_orientation_and_size_t : named_orientation_t
        {
            public double DX;
            public double DY;
            public double DZ;
        }

        /// <summary>
        /// A kinematic group definition: robot number, robot type, TABLE address of its
        /// parameters and the controller axes it drives; plus the active tool, frames and
        /// collision objects.
        /// </summary>
        public class robot_def
        {
            public int address;
            public RobotType kinematic_number;
            public int table_address;
            public int[] axes;
            public named_orientation_t active_tool_offset;
            public named_orientation_t active_object_frame;
            public named_orientation_t active_robot_frame;
            public int active_collision_object_mask;
        }

        /// <summary>
        /// The I/O of a kinematic group as the KINEMATIC_GROUP_IO command takes it.
        /// -1 means not used.
        /// </summary>
        public class robot_def_io
        {
            public int address;
            public int KMI = -1;
            public int KAI = -1;
            public int ESI = -1;
            public int DMI = -1;
            public int REI = -1;
            public int SAI = -1;
            public int DEI = -1;
            public int MEI = -1;
            public int MPO = -1;
            public int REO = -1;
            public int ERO = -1;

            public robot_def_io()
            {
            }

            public robot_def_io(int address, int kmi, int kai, int esi, int dmi, int rei, int sai, int dei, int mei, int mpo, int reo, int ero)
            {
                this.address = address;
                KMI = kmi;
                KAI = kai;
                ESI = esi;
                DMI = dmi;
                REI = rei;
                SAI = sai;
                DEI = dei;
                MEI = mei;
                MPO = mpo;
                REO = reo;
                ERO = ero;
            }

            /// <summary>
            /// Reads the groups i, kmi, kai, esi, dmi, rei, sai, dei, mei, mpo, reo, ero of a
            /// KINEMATIC_GROUP_IO match; an empty group gives -1.
            /// </summary>
            public static bool TryParse(GroupCollection groups, out robot_def_io result)
            {
                result = null;
                int[] values = new int[12];
                string[] names = { "i", "kmi", "kai", "esi", "dmi", "rei", "sai", "dei", "mei", "mpo", "reo", "ero" };
                for (int n = 0; n < names.Length; ++n)
                {
                    string text = groups[names[n]].Value;
                    if (string.IsNullOrEmpty(text))
                    {
                        values[n] = -1;
                    }
                    else if (!int.TryParse(text, out values[n]))
                    {
                        return false;
                    }
                }
                result = new robot_def_io(values[0], values[1], values[2], values[3], values[4], values[5], values[6], values[7], values[8], values[9], values[10], values[11]);
                return true;
            }
        }
    }
}
