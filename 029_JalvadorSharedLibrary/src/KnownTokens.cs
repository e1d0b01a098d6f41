/*
 * Gathers fixed string tokens as named constants, so callers can refer to them without retyping
 * the literals. Each constant's value is spelled exactly like its identifier.
 */
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// These are const fields, so their values are copied into referencing assemblies at compile
    /// time. Changing a value therefore takes effect only after those assemblies are rebuilt.
    /// </summary>
    public class KnownTokens
    {
        public const string AXIS_ENABLE_OVERRIDE = "AXIS_ENABLE_OVERRIDE";
        public const string AXISSTATUS = "AXISSTATUS";
        public const string ROBOTSTATUS = "ROBOTSTATUS";
        public const string MTYPE = "MTYPE";
        public const string NTYPE = "NTYPE";
        /// <summary>
        /// The DPOS token and the FS_LIMIT and RS_LIMIT tokens below come in parallel families
        /// prefixed AXIS, WORLD, ROBOT and TCP. Keep these families in step when adding a new
        /// prefix.
        /// </summary>
        public const string DPOS = "DPOS";
        public const string AXIS_DPOS = "AXIS_DPOS";
        public const string AXIS_FS_LIMIT = "AXIS_FS_LIMIT";
        public const string AXIS_RS_LIMIT = "AXIS_RS_LIMIT";
        public const string WORLD_DPOS = "WORLD_DPOS";
        public const string WORLD_FS_LIMIT = "WORLD_FS_LIMIT";
        public const string WORLD_RS_LIMIT = "WORLD_RS_LIMIT";
        public const string ROBOT_DPOS = "ROBOT_DPOS";
        public const string ROBOT_FS_LIMIT = "ROBOT_FS_LIMIT";
        public const string ROBOT_RS_LIMIT = "ROBOT_RS_LIMIT";
        public const string TCP_DPOS = "TCP_DPOS";
        public const string TCP_FS_LIMIT = "TCP_FS_LIMIT";
        public const string TCP_RS_LIMIT = "TCP_RS_LIMIT";
        /// <summary>
        /// These are the jog speed and factor tokens, again split by AXIS and WORLD prefixes.
        /// </summary>
        public const string AXIS_JOGSPEED = "AXIS_JOGSPEED";
        public const string WORLD_JOGSPEED = "WORLD_JOGSPEED";
        public const string AXIS_MAX_JOG_SPEED = "AXIS_MAX_JOG_SPEED";
        public const string LOOKAHEAD_FACTOR = "LOOKAHEAD_FACTOR";
        public const string JOG_SPEED_FACTOR = "JOG_SPEED_FACTOR";
        public const string JOG_ACC_FACTOR = "JOG_ACC_FACTOR";
        public const string WORLD_POS_JOG_SPEED = "WORLD_POS_JOG_SPEED";
        public const string WORLD_ORI_JOG_SPEED = "WORLD_ORI_JOG_SPEED";
        public const string WDOG = "WDOG";
        public const string MOTION_ERROR = "MOTION_ERROR";
        public const string MOTION_ERROR_COUNT = "MOTION_ERROR_COUNT";
        public const string SYSTEM_ERROR = "SYSTEM_ERROR";
        public const string UNIT_ERROR = "UNIT_ERROR";
        public const string SERVO_PERIOD = "SERVO_PERIOD";
        public const string FLASH_STATUS = "FLASH_STATUS";
        public const string MOVEJ = "MOVEJ";
        public const string MOVEL = "MOVEL";
        public const string ROBOT = "ROBOT";
    }
}
