/*
 * Shared base for EtherCAT jog controllers, turning servo-enable requests into ordered controller
 * commands for one axis. It converts between revolutions or rpm and axis units using encoder
 * counts per revolution and the axis UNITS. Every failed command goes through one helper that
 * raises a cancellation or an ApplicationException.
 */
using System;
using System.Linq;
using System.Globalization;
using Jalvador.SharedLibrary;
using Jalvador.BaseLib;
using d = Jalvador.CommunicationsLibrary;
using m = Jalvador.MathLib;
using static Jalvador.DrivesLib.Models.Component_Encoder;
using System.Windows;
using static Jalvador.CommunicationsLibrary.TOKENTABLE;
using static Jalvador.CommunicationsLibrary.TOKENTABLE.TokenNormal_t;

namespace Jalvador.DrivesLib.Models.EtherCAT
{
    public class ControllerTestMoveBase : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Source of encoder counts per revolution; it is read on each conversion and not cached.
        /// </summary>
        protected readonly IInfoField _encoderCountsPerRev;
        protected readonly IController _controller;
        protected readonly IAxisProvider _axisIndex;
        protected readonly Module _module;
        private string _feLimit = string.Empty;

        protected ControllerTestMoveBase(IInfoField encoderCountsPerRev, IController controller, IAxisProvider axisIndex, Module module)
        {
            _encoderCountsPerRev = encoderCountsPerRev;
            _controller = controller;
            _axisIndex = axisIndex;
            _module = module;
        }

        /// <summary>
        /// Reads the axis ERRORMASK on each call; a non-integer reply throws a FormatException.
        /// </summary>
        public int ERRORMASK(d.ICommunicationsContext oc)
        {
            int axisNum = _axisIndex.GetAxisFor(_module).Axis.Index;
            string errorMask = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "ERRORMASK", axisNum, out errorMask, oc))
            {
                CheckErrorAndThrow(oc);
            }
            return int.Parse(errorMask);
        }

        /// <summary>
        /// Checks three conditions in order and stops at the first false, so later commands are
        /// only sent when the earlier ones pass.
        /// </summary>
        public bool readAXIS_ENABLE_OVERRIDE(d.ICommunicationsContext oc)
        {
            int axisNum = _axisIndex.GetAxisFor(_module).Axis.Index;
            string present = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "AXIS_ENABLE", axisNum, out present, oc))
            {
                CheckErrorAndThrow(oc);
            }

            // An axis whose AXIS_ENABLE equals the Off state counts as not overridden, whatever
            // its servo or override values are.
            if (int.Parse(present) == (int)AxisEnableStates.Off)
            {
                return false;
            }

            present = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "SERVO", axisNum, out present, oc))
            {
                CheckErrorAndThrow(oc);
            }

            // Servo value 0 means not enabled, and any nonzero value passes on to the override
            // check.
            if (int.Parse(present) == 0)
            {
                return false;
            }

            present = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "AXIS_ENABLE_OVERRIDE", axisNum, out present, oc))
            {
                CheckErrorAndThrow(oc);
            }
            // Only an override value of exactly 1 counts as enabled.
            return int.Parse(present) == 1;
        }

        /// <summary>
        /// Enabling sets the following-error limit and AXIS_ENABLE before turning on SERVO and then
        /// the override. Disabling clears the start inputs, SERVO and the override, and leaves
        /// AXIS_ENABLE unchanged.
        /// </summary>
        public void writeAXIS_ENABLE_OVERRIDE(bool value, d.ICommunicationsContext oc)
        {
            int axisNum = _axisIndex.GetAxisFor(_module).Axis.Index;

            if (value)
            {
                decimal countsPerRev;
                decimal units;
                GetConversionFactors(out countsPerRev, out units, oc);

                // FE_LIMIT is taken as revolutions; with countsPerRev 10000 and units 100, a limit
                // of 0.5 is written as 50.
                double limitRevSec = double.Parse(RevsToUnits(FE_LIMIT.ToString(CultureInfo.InvariantCulture), countsPerRev, units), CultureInfo.InvariantCulture);
                if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "FE_LIMIT", axisNum, limitRevSec.ToString(CultureInfo.InvariantCulture), oc) ||
                    !d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "DRIVE_FE_LIMIT", axisNum, limitRevSec.ToString(CultureInfo.InvariantCulture), oc))
                {
                    CheckErrorAndThrow(oc);
                }
            }

            // Both start inputs are cleared on enable and on disable, so a stale start does not
            // carry over.
            if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "FWD_START", axisNum, "0", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "REV_START", axisNum, "0", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (value && !d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "AXIS_ENABLE", axisNum, "1", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "SERVO", axisNum, value ? "1" : "0", oc))
            {
                CheckErrorAndThrow(oc);
            }

            if (!d.AxisManipulate.ExecuteSet(_controller.CommandQueue, "AXIS_ENABLE_OVERRIDE", axisNum, value ? "1" : "0", oc))
            {
                CheckErrorAndThrow(oc);
            }

        }

        public string FE_LIMIT
        {
            get { return _feLimit; }
            set
            {
                if (_feLimit != value)
                {
                    _feLimit = value;
                    NotifyPropertyChanged("FE_LIMIT");
                }
            }
        }

        /// <summary>
        /// A cancelled context raises through its own cancel check, and any other failure becomes
        /// an ApplicationException carrying the context's error text.
        /// </summary>
        protected static void CheckErrorAndThrow(d.ICommunicationsContext oc)
        {
            if (oc.Cancel)
            {
                oc.CheckForCancelAndThrow();
            }
            else
            {
                throw new ApplicationException(oc.ErrorStringOrCancelReason());
            }
        }

        /// <summary>
        /// Needs one encoder read and one UNITS command; either failure or non-numeric text throws.
        /// </summary>
        protected void GetConversionFactors(out decimal countsPerRev, out decimal units, d.ICommunicationsContext oc)
        {
            countsPerRev = decimal.Parse(_encoderCountsPerRev.ReadValue(oc));

            string unitsStr = string.Empty;
            if (!d.AxisManipulate.ExecuteGet(_controller.CommandQueue, "UNITS", _axisIndex.GetAxisFor(_module).Axis.Index, out unitsStr, oc))
            {
                CheckErrorAndThrow(oc);
            }
            units = decimal.Parse(unitsStr);
        }

        /// <summary>
        /// value × units / countsPerRev; 200 units with units 100 and 10000 counts gives 2 revs.
        /// </summary>
        protected string UnitsToRevs(string value_in_units, decimal countsPerRev, decimal units)
        {
            decimal retVal = decimal.Parse(value_in_units);
            retVal *= units;
            retVal /= countsPerRev;
            return retVal.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inverse of UnitsToRevs; 2 revs with 10000 counts and units 100 gives 200.
        /// </summary>
        protected string RevsToUnits(string value_in_revs, decimal countsPerRev, decimal units)
        {
            decimal retVal = decimal.Parse(value_in_revs);
            retVal *= countsPerRev;
            retVal /= units;
            return retVal.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// value × units × 60 / countsPerRev; 1000 units/s with units 100 and 10000 counts gives
        /// 600 rpm.
        /// </summary>
        protected string UnitsPerSecToRPM(string value_in_units, decimal countsPerRev, decimal units)
        {
            decimal retVal = decimal.Parse(value_in_units);
            retVal *= units;
            retVal *= 60;
            retVal /= countsPerRev;
            return retVal.ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Inverse of UnitsPerSecToRPM; 600 rpm gives 1000 with the same factors.
        /// </summary>
        protected string RpmToUnitsPerSec(string value_in_rpm, decimal countsPerRev, decimal units)
        {
            decimal retVal = decimal.Parse(value_in_rpm);
            retVal *= countsPerRev;
            retVal /= 60;
            retVal /= units;
            return retVal.ToString(CultureInfo.InvariantCulture);
        }
    }
}
