/*
 * Runs a two-segment profile jog on an EtherCAT axis through controller commands. Reads and writes
 * of a single command value are turned into servo enable, start and stop requests. The segment
 * distances and speeds are held as text in revolutions and rpm and converted to axis units when a
 * move starts, while accelerations and dwells are used as given. Whether the controller supports
 * the move-test command, fixed at construction, decides between a single MOVETEST start with both
 * segments or setting ACCEL, DECEL and SPEED before a MOVE of the first segment.
 */
using System;
using System.Globalization;
using d = Jalvador.CommunicationsLibrary;

using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Jalvador.BaseLib;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class ControllerPJogTestMove_EtherCAT : ControllerTestMoveBase
    {
        /// <summary>
        /// Fixed at construction; it chooses the move-test commands or the plain move and halt
        /// commands.
        /// </summary>
        private bool _testMoveSupported = false;
        /// <summary>
        /// Value that readMOVETEST compares against the axis MTYPE; it is 50 with move-test support
        /// and 1 without.
        /// </summary>
        private readonly int MTYPE_MOVETEST;
        /// <summary>
        /// Segment settings are kept as entered text and are only parsed when a move starts, so an
        /// empty value makes that start throw a FormatException.
        /// </summary>
        private string _dist0 = string.Empty;
        private string _accel0 = string.Empty;
        private string _speed0 = string.Empty;
        private string _dwell0 = string.Empty;
        private string _dist1 = string.Empty;
        private string _accel1 = string.Empty;
        private string _speed1 = string.Empty;
        private string _dwell1 = string.Empty;


        public ControllerPJogTestMove_EtherCAT(IInfoField encoderCountsPerRev, IController controller, IAxisProvider axisIndex, Module module, bool testMoveSupported)
            : base(encoderCountsPerRev, controller, axisIndex, module)
        {
            _testMoveSupported = testMoveSupported;
            if (_testMoveSupported)
            {
                MTYPE_MOVETEST = 50;
            }
            else
            {
                MTYPE_MOVETEST = 1;
            }
        }

        /// <summary>
        /// Reports ServoOff when the enable-override read is false, ImplicitServoStayOn when the
        /// axis is also running the expected move type, and ServoOn otherwise. The state is
        /// returned as the enum's integer text.
        /// </summary>
        public string readPJOG_COMMAND(d.ICommunicationsContext oc)
        {
            if (!readAXIS_ENABLE_OVERRIDE(oc)) // servo off
            {
                return ((int)Component_PJog.PJogCommandStates.ServoOff).ToString();
            }
            else
            {
                // Only consulted when the servo is on, so a running move is never reported while
                // the servo is off.
                if (readMOVETEST(oc))
                {
                    return ((int)Component_PJog.PJogCommandStates.ImplicitServoStayOn).ToString();
                }
                else
                {
                    return ((int)Component_PJog.PJogCommandStates.ServoOn).ToString();
                }
            }
        }

        /// <summary>
        /// Text that does not parse as an integer, and states other than ServoOn, StartToMove and
        /// ServoOff, are ignored without error.
        /// </summary>
        public void writePJOG_COMMAND(string value, d.ICommunicationsContext oc)
        {
            int state;
            if (int.TryParse(value, out state))
            {
                switch ((Component_PJog.PJogCommandStates)state)
                {
                    case Component_PJog.PJogCommandStates.ServoOn:
                        writeAXIS_ENABLE_OVERRIDE(true, oc);
                        break;
                    case Component_PJog.PJogCommandStates.StartToMove:
                        writeMOVETEST(true, oc);
                        break;
                    case Component_PJog.PJogCommandStates.ServoOff:
                        // The move is stopped before the override is cleared, so the axis is not
                        // disabled while the move command is still active.
                        writeMOVETEST(false, oc);
                        // need to take the motor out of servo mode and disable the axis
                        writeAXIS_ENABLE_OVERRIDE(false, oc);
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// The setters raise change notification only when the text differs. CreateObjectLinks
        /// finds these properties by name, so renaming them breaks that binding.
        /// </summary>
        public string Dist0
        {
            get { return _dist0; }
            set
            {
                if (_dist0 != value)
                {
                    _dist0 = value;
                    NotifyPropertyChanged("Dist0");
                }
            }
        }

        public string Accel0
        {
            get { return _accel0; }
            set
            {
                if (_accel0 != value)
                {
                    _accel0 = value;
                    NotifyPropertyChanged("Accel0");
                }
            }
        }

        public string Speed0
        {
            get { return _speed0; }
            set
            {
                if (_speed0 != value)
                {
                    _speed0 = value;
                    NotifyPropertyChanged("Speed0");
                }
            }
        }

        public string Dwell0
        {
            get { return _dwell0; }
            set
            {
                if (_dwell0 != value)
                {
                    _dwell0 = value;
                    NotifyPropertyChanged("Dwell0");
                }
            }
        }

        public string Dist1
        {
            get { return _dist1; }
            set
            {
                if (_dist1 != value)
                {
                    _dist1 = value;
                    NotifyPropertyChanged("Dist1");
                }
            }
        }

        public string Accel1
        {
            get { return _accel1; }
            set
            {
                if (_accel1 != value)
                {
                    _accel1 = value;
                    NotifyPropertyChanged("Accel1");
                }
            }
        }

        public string Speed1
        {
            get { return _speed1; }
            set
            {
                if (_speed1 != value)
                {
                    _speed1 = value;
                    NotifyPropertyChanged("Speed1");
                }
            }
        }

        public string Dwell1
        {
            get { return _dwell1; }
            set
            {
                if (_dwell1 != value)
                {
                    _dwell1 = value;
                    NotifyPropertyChanged("Dwell1");
                }
            }
        }

        /// <summary>
        /// Passed to the profile-jog component so it knows which move mode is in use.
        /// </summary>
        public bool TestMoveSupported { get { return _testMoveSupported; } }

        public bool readMOVETEST(d.ICommunicationsContext oc)
        {
            // Each call looks the axis up again, so a module with no resolvable axis throws here.
            int axisNum = _axisIndex.GetAxisFor(_module).Axis.Index;
            string present = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "MTYPE", axisNum, out present, oc))
            {
                CheckErrorAndThrow(oc);
            }
            // For example, with move-test support an MTYPE of 50 gives true, and any other value
            // gives false.
            return int.Parse(present) == MTYPE_MOVETEST;
        }

        /// <summary>
        /// Starting sets the following-error limit before issuing the move, and stopping sends only
        /// the stop or halt command.
        /// </summary>
        public void writeMOVETEST(bool value, d.ICommunicationsContext oc)
        {
            int axisNum = _axisIndex.GetAxisFor(_module).Axis.Index;
            if (value)
            {
                decimal countsPerRev;
                decimal units;
                GetConversionFactors(out countsPerRev, out units, oc);

                // Distances are revs × countsPerRev / units; with countsPerRev 10000 and units
                // 100, a Dist0 of 2 becomes 200.
                string dist0 = RevsToUnits(Dist0, countsPerRev, units);
                string accel0 = Accel0;
                // Speeds are rpm × countsPerRev / 60 / units; 600 rpm with the same factors
                // becomes 1000.
                string speed0 = RpmToUnitsPerSec(Speed0, countsPerRev, units);
                string wait0 = Dwell0;
                string dist1 = RevsToUnits(Dist1, countsPerRev, units);
                string accel1 = Accel1;
                string speed1 = RpmToUnitsPerSec(Speed1, countsPerRev, units);
                string wait1 = Dwell1;

                // set external drive fe limit
                double limitRevSec;
                // FE_LIMIT is treated as revolutions, converted to axis units, and written as
                // invariant text.
                limitRevSec = double.Parse(RevsToUnits(FE_LIMIT.ToString(CultureInfo.InvariantCulture), countsPerRev, units), CultureInfo.InvariantCulture);

                // The same limit goes to FE_LIMIT and DRIVE_FE_LIMIT. The || short-circuits, so if
                // the first write fails the second is skipped and the method throws.
                if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "FE_LIMIT", axisNum, limitRevSec.ToString(CultureInfo.InvariantCulture), oc) ||
                    !d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "DRIVE_FE_LIMIT", axisNum, limitRevSec.ToString(CultureInfo.InvariantCulture), oc))
                {
                    CheckErrorAndThrow(oc);
                }
                if (_testMoveSupported)
                {
                    // use move test mode
                    decimal a0 = decimal.Parse(accel0) / 1000; //rate
                    // Each acceleration is divided by 1000 and then divided into its speed; with
                    // speed 1000 and Accel0 500 this gives 0.5 and then 2000, which is sent as a0.
                    decimal a1 = decimal.Parse(accel1) / 1000;
                    a0 = decimal.Parse(speed0, CultureInfo.InvariantCulture) / a0; //time
                    a1 = decimal.Parse(speed1, CultureInfo.InvariantCulture) / a1;

                    // Distances and speeds go in converted units, while the dwell values are
                    // passed as parsed from their text.
                    if (!d.MOVETEST.ExecuteStart(_controller.CommandQueue, axisNum, double.Parse(dist0, CultureInfo.InvariantCulture), (double)a0, double.Parse(speed0, CultureInfo.InvariantCulture), double.Parse(wait0), double.Parse(dist1, CultureInfo.InvariantCulture), (double)a1, double.Parse(speed1, CultureInfo.InvariantCulture), double.Parse(wait1), oc))
                    {
                        CheckErrorAndThrow(oc);
                    }

                }
                else
                {
                    // not supported use regular stepping function
                    decimal tTime = decimal.Parse(accel0) / 1000; //rate
                    // Same calculation as in the move-test branch, but only the first segment's
                    // acceleration and speed are used.
                    tTime = decimal.Parse(speed0, CultureInfo.InvariantCulture) / tTime; //time

                    // The one computed value is written to both ACCEL and DECEL, so the plain move
                    // ramps up and down alike.
                    if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "ACCEL", axisNum, tTime.ToString(CultureInfo.InvariantCulture), oc))
                    {
                        CheckErrorAndThrow(oc);
                    }
                    if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "DECEL", axisNum, tTime.ToString(CultureInfo.InvariantCulture), oc))
                    {
                        CheckErrorAndThrow(oc);
                    }
                    if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "SPEED", axisNum, speed0.ToString(CultureInfo.InvariantCulture), oc))
                    {
                        CheckErrorAndThrow(oc);
                    }

                    // A single MOVE of Dist0 is issued; Dist1, Speed1, Accel1 and both dwells have
                    // no effect in this mode.
                    if (!d.MOVE.Execute(_controller.CommandQueue, axisNum, double.Parse(dist0, CultureInfo.InvariantCulture), oc))
                    {
                        CheckErrorAndThrow(oc);
                    }
                }
            }
            else
            {
                if (_testMoveSupported)
                {
                    if (!d.MOVETEST.ExecuteStop(_controller.CommandQueue, axisNum, oc))
                    {
                        CheckErrorAndThrow(oc);
                    }
                }
                else
                {
                    // HALT receives only the command queue, with no axis number.
                    if (!d.HALT.Execute(_controller.CommandQueue, oc))
                    {
                        CheckErrorAndThrow(oc);
                    }
                }
            }
        }
    }
}
