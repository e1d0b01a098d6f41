/*
 * Drives a jog test move on an EtherCAT axis by turning numeric jog commands into writes of axis
 * variables through the controller's command queue. Every access first resolves the axis index
 * from the module, and each failed get or set is passed to CheckErrorAndThrow. Starting a jog in
 * either direction first pushes acceleration, deceleration, jog speed and following-error limits
 * derived from the string properties ACCEL, DECCEL and JOG_SPEED. Those properties must therefore
 * hold parseable numbers before a start is written. The reported command is rebuilt from live axis
 * state, falling back to the last command written.
 */
using System.Globalization;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class ControllerJogTestMove_EtherCAT : ControllerTestMoveBase
    {
        /// <summary>
        /// Holds the last integer parsed by writeJOG_COMMAND, whatever state it names, not only
        /// stop commands; until one is written it is the enum's zero value. readJOG_COMMAND returns
        /// it when no direction flag is active.
        /// </summary>
        private Component_Jog.JogState _lastStopCmd;

        /// <summary>
        /// Raw user text, parsed only when a jog starts; the empty defaults cannot be parsed, so
        /// these must be set before a start is written.
        /// </summary>
        private string _jogSpeed = string.Empty;
        private string _accelTime = string.Empty;
        private string _deccelTime = string.Empty;

        public ControllerJogTestMove_EtherCAT(IInfoField encoderCountsPerRev, SharedLibrary.IController controller, IAxisProvider axisIndex, Module module)
            : base(encoderCountsPerRev, controller, axisIndex, module)
        {            
        }

        /// <summary>
        /// Reports the command as the integer text of a JogState, checked in priority order:
        /// override off gives HardStop, then an active forward start gives Forward, then an active
        /// reverse start gives Backward, otherwise the last written command. Example: with the
        /// override on and only REV_START nonzero, the result is Backward's number even if Stop was
        /// the last command written.
        /// </summary>
        public string readJOG_COMMAND(ICommunicationsContext context)
        {            
            if (!readAXIS_ENABLE_OVERRIDE(context))
            { return ((int)Component_Jog.JogState.HardStop).ToString(); }
            if (readFWD_START(context)) return ((int)Component_Jog.JogState.Forward).ToString();
            if (readREV_START(context)) return ((int)Component_Jog.JogState.Backward).ToString();
            return ((int)_lastStopCmd).ToString();
        }

        /// <summary>
        /// Text that is not an integer is ignored and nothing is stored. Any integer is stored as
        /// the last command, but only the six listed states reach the axis; any other value changes
        /// only what readJOG_COMMAND may report.
        /// </summary>
        public void writeJOG_COMMAND(string value, ICommunicationsContext context)
        {
            int val;
            if (int.TryParse(value, out val))
            {
                _lastStopCmd = (Component_Jog.JogState)val;
                switch ((Component_Jog.JogState)val)
                {
                    // Stop and Run toggle the axis enable override rather than motion; while the
                    // override is off, readJOG_COMMAND reports HardStop whatever the start flags
                    // say.
                    case Component_Jog.JogState.Stop:
                        writeAXIS_ENABLE_OVERRIDE(false, context);
                        break;

                    case Component_Jog.JogState.Run:
                        writeAXIS_ENABLE_OVERRIDE(true, context);
                        break;

                    case Component_Jog.JogState.Forward:
                        writeFWD_START(true, context);
                        break;
                    case Component_Jog.JogState.StopForward:
                        writeFWD_START(false, context);
                        break;
                    case Component_Jog.JogState.Backward:
                        writeREV_START(true, context);
                        break;
                    case Component_Jog.JogState.StopBackward:
                        writeREV_START(false, context);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Reads FWD_START for this axis and treats any nonzero integer as active; the returned
        /// text must be integer text for int.Parse.
        /// </summary>
        public bool readFWD_START(ICommunicationsContext oc)
        {
            int index = _axisIndex.GetAxisFor(_module).Axis.Index;
            string val = string.Empty;

            if (!AxisManipulate.ExecuteGet(_controller.CommandQueue, "FWD_START", index, out val, oc))
            {
                CheckErrorAndThrow(oc);
            }
            return (int.Parse(val) != 0);
        }
        /// <summary>
        /// Turning on pushes the jog parameters first, so the new speed and ramps are in place
        /// before the start flag is set. FWD_JOG is written with -1 on both start and stop, and
        /// then FWD_START is set to 1 or 0.
        /// </summary>
        public void writeFWD_START(bool value, ICommunicationsContext oc)
        {
            int index = _axisIndex.GetAxisFor(_module).Axis.Index;
            if (value)
                ApplyJogParameters(oc);

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "FWD_JOG", index, "-1", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "FWD_START", index, value ? "1" : "0", oc))
            {
                CheckErrorAndThrow(oc);
            }
        }

        /// <summary>
        /// Same as readFWD_START, for the reverse start flag.
        /// </summary>
        public bool readREV_START(ICommunicationsContext oc)
        {
            int index = _axisIndex.GetAxisFor(_module).Axis.Index;
            string val = string.Empty;

            if (!AxisManipulate.ExecuteGet(_controller.CommandQueue, "REV_START", index, out val, oc))
            {
                CheckErrorAndThrow(oc);
            }
            return (int.Parse(val) != 0);
        }
        /// <summary>
        /// Same sequence as writeFWD_START, using REV_JOG and REV_START.
        /// </summary>
        public void writeREV_START(bool value, ICommunicationsContext oc)
        {
            int index = _axisIndex.GetAxisFor(_module).Axis.Index;
            if (value)
                ApplyJogParameters(oc);

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "REV_JOG", index, "-1", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "REV_START", index, value ? "1" : "0", oc))
            {
                CheckErrorAndThrow(oc);
            }
        }

        /// <summary>
        /// Converts the stored strings into axis values: the jog speed goes from RPM to axis units
        /// per second using the controller's conversion factors, and each ramp time is read as
        /// milliseconds and turned into a rate, speed divided by seconds.
        /// </summary>
        private void ApplyJogParameters(ICommunicationsContext oc)
        {
            int index = _axisIndex.GetAxisFor(_module).Axis.Index;
            decimal cNumerator;
            decimal cDenominator;
            GetConversionFactors(out cNumerator, out cDenominator, oc);

            double accelTimeVal = double.Parse(_accelTime);
            double deccelTimeVal = double.Parse(_deccelTime);
            double speedVal = double.Parse(RpmToUnitsPerSec(_jogSpeed, cNumerator, cDenominator), CultureInfo.InvariantCulture);

            //convert to Sec
            accelTimeVal /= 1000.0;
            deccelTimeVal /= 1000.0;
            //calculate accel/sec
            accelTimeVal = speedVal / accelTimeVal;
            deccelTimeVal = speedVal / deccelTimeVal;

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "ACCEL", index, accelTimeVal.ToString(CultureInfo.InvariantCulture), oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "DECEL", index, deccelTimeVal.ToString(CultureInfo.InvariantCulture), oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "JOGSPEED", index, speedVal.ToString(CultureInfo.InvariantCulture), oc))
            {
                CheckErrorAndThrow(oc);
            }

            // FE_LIMIT from the base class is taken as revolutions and converted to axis units;
            // the same number is then written to both FE_LIMIT and DRIVE_FE_LIMIT.
            double maxSpeed = double.Parse(RevsToUnits(FE_LIMIT.ToString(CultureInfo.InvariantCulture), cNumerator, cDenominator), CultureInfo.InvariantCulture);

            // Because || short-circuits, a failed FE_LIMIT write skips the DRIVE_FE_LIMIT write
            // and goes straight to the error check.
            if (!AxisManipulate.ExecuteSet(_controller.CommandQueue, "FE_LIMIT", index, maxSpeed.ToString(CultureInfo.InvariantCulture), oc)
                ||
                !AxisManipulate.ExecuteSet(_controller.CommandQueue, "DRIVE_FE_LIMIT", index, maxSpeed.ToString(CultureInfo.InvariantCulture), oc)
               )
            {
                CheckErrorAndThrow(oc);
            }
        }

        /// <summary>
        /// ACCEL, DECCEL and JOG_SPEED store raw text and notify only when the text actually
        /// changes; nothing is validated until a jog starts.
        /// </summary>
        public string ACCEL
        {
            get
            {
                return _accelTime;
            }
            set
            {
                if (_accelTime != value)
                {
                    _accelTime = value;
                    NotifyPropertyChanged("ACCEL");
                }
            }
        }
        public string DECCEL
        {
            get
            {
                return _deccelTime;
            }
            set
            {
                if (_deccelTime != value)
                {
                    _deccelTime = value;
                    NotifyPropertyChanged("DECCEL");
                }
            }
        }
        public string JOG_SPEED
        {
            get
            {
                return _jogSpeed;
            }
            set
            {
                if (_jogSpeed != value)
                {
                    _jogSpeed = value;
                    NotifyPropertyChanged("JOG_SPEED");
                }
            }
        }
    }
}
