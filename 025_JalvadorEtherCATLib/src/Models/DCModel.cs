/*
 * Holds distributed-clock timing modes and turns their stored values into SYNC0 and SYNC1 times
 * for a given sync unit. Each DCMode is read-only after construction, and its Calculate methods
 * combine fixed times with factors applied to the sync unit's CycleTime scaled by 1000. DCSettings
 * owns its own copies of the modes, tracks which one is selected and whether this device acts as
 * reference clock, and raises change notifications for both. Cloning either type produces copies
 * that share no DCMode instances with the source.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
 
namespace Jalvador.EtherCATLib.Models
{
    /// <summary>
    /// Represents a DCMode with its timing parameters.
    /// </summary>
    public class DCMode : NotifyPropertyChangedBase
    {
        private string _name = string.Empty;
        private string _description = string.Empty;
        private ushort _assignActivate;
        private uint _SYNC0CycleTime = 0;
        /// <summary>
        /// A factor of 1 is used only when the SYNC0 cycle time is 0, because a nonzero fixed time
        /// makes CalculateSync0CycleTime ignore the factor.
        /// </summary>
        private int _SYNC0CycleTimeFactor = 1;
        private uint _SYNC0ShiftTime = 0;
        private int _SYNC0ShiftTimeFactor = 1;
        private uint _SYNC1CycleTime = 0;
        private int _SYNC1CycleTimeFactor = 1;
        private uint _SYNC1ShiftTime = 0;

        public DCMode(string name, string description, ushort assignActivate, uint SYNC0CycleTime, int SYNC0CycleTimeFactor, uint SYNC0ShiftTime, int SYNC0ShiftTimeFactor, uint SYNC1CycleTime, int SYNC1CycleTimeFactor, uint SYNC1ShiftTime)
        {
            _name = name;
            _description = description;
            _assignActivate = assignActivate;
            _SYNC0CycleTime = SYNC0CycleTime;
            _SYNC0CycleTimeFactor = SYNC0CycleTimeFactor;
            _SYNC0ShiftTime = SYNC0ShiftTime;
            _SYNC0ShiftTimeFactor = SYNC0ShiftTimeFactor;
            _SYNC1CycleTime = SYNC1CycleTime;
            _SYNC1CycleTimeFactor = SYNC1CycleTimeFactor;
            _SYNC1ShiftTime = SYNC1ShiftTime;
        }

        public string Name
        {
            get { return _name; }
        }

        public string Description
        {
            get { return _description; }
        }

        public ushort AssignActivate
        {
            get { return _assignActivate; }
        }

        public bool IsDCUsed
        {
            // Any nonzero activation word counts as distributed clocks being in use.
            get { return _assignActivate != 0; }
        }

        public uint CalculateSync0CycleTime(ISyncUnit su)
        {
            // A nonzero fixed time takes priority. Otherwise a positive factor multiplies and a
            // negative factor divides, so with CycleTime 1 a factor of 2 gives 2000 and a factor
            // of -4 gives 250.
            if (_SYNC0CycleTime > 0)
            {
                return _SYNC0CycleTime;
            }
            else
            {
                if (_SYNC0CycleTimeFactor == 0)
                    return 0;
                else if (_SYNC0CycleTimeFactor > 0)
                    return su.CycleTime * 1000 * (uint)_SYNC0CycleTimeFactor;
                else
                    return su.CycleTime * 1000 / (uint)(-_SYNC0CycleTimeFactor);
            }
        }

        public uint CalculateSync0ShiftTime(ISyncUnit su)
        {
            // Unlike the cycle time, the fixed shift is a base value that the factor-derived
            // amount is added to, so shift 100 with CycleTime 1 and factor -2 gives 100 + 500 =
            // 600.
            uint result = _SYNC0ShiftTime;
            if (_SYNC0ShiftTimeFactor != 0)
            {
                if (_SYNC0ShiftTimeFactor > 0)
                {
                    result += su.CycleTime * 1000 * (uint)_SYNC0ShiftTimeFactor;
                }
                else
                {
                    result += su.CycleTime * 1000 / (uint)(-_SYNC0ShiftTimeFactor);
                }
            }
            return result;
        }

        public uint CalculateSync1CycleTime(ISyncUnit su)
        {
            if (_SYNC1CycleTime > 0)
            {
                return _SYNC1CycleTime;
            }
            else 
            {
                if (_SYNC1CycleTimeFactor == 0)
                    return 0;

                // A positive factor scales the computed SYNC0 cycle, while a negative factor
                // divides the sync unit's cycle directly, as SYNC0 does.
                var result = _SYNC1CycleTimeFactor > 0 ? CalculateSync0CycleTime(su) * (uint)_SYNC1CycleTimeFactor : su.CycleTime * 1000/ (uint)(-_SYNC1CycleTimeFactor);
                // The SYNC0 cycle is subtracted and the SYNC1 shift is added. With a SYNC0 cycle
                // of 1000, a factor of 3 and a shift of 0, the result is 3000 - 1000 + 0 = 2000.
                result = result - CalculateSync0CycleTime(su) + CalculateSync1ShiftTime(su);
                return result;
            }
        }

        public uint CalculateSync1ShiftTime(ISyncUnit su)
        {
            uint result = _SYNC1ShiftTime;
            return result;
        }

        public DCMode Clone()
        {
            return new DCMode(Name, Description, AssignActivate, _SYNC0CycleTime, _SYNC0CycleTimeFactor, _SYNC0ShiftTime, _SYNC0ShiftTimeFactor, _SYNC1CycleTime, _SYNC1CycleTimeFactor, _SYNC1ShiftTime);
        }
    }

    /// <summary>
    /// Represents the DCModeSettings containing the list of available DCMode.
    /// </summary>
    public class DCSettings : NotifyPropertyChangedBase
    {
        public const int SYNC_CONTROL_REGISTER_ADDRESS = 0x980;
        private bool _potentialReferenceClock;
        private bool _isReferenceClock;
        private List<DCMode> _modes = new List<DCMode>();
        private DCMode _selectedMode;

        public DCSettings(bool potentialReferenceClock, IEnumerable<DCMode> dcModes)
        {
            _potentialReferenceClock = potentialReferenceClock;
            // Each mode is cloned, so changes made to the caller's DCMode objects or list later do
            // not reach these settings.
            _modes.AddRange(dcModes.Select(mode => mode.Clone()));
        }
        public bool PotentialReferenceClock
        {
            get { return _potentialReferenceClock; }
        }

        public bool IsReferenceClock
        {
            get { return _isReferenceClock; }
            set { if (_isReferenceClock != value) { _isReferenceClock = value; NotifyPropertyChanged(nameof(IsReferenceClock)); } }
        }

        public IEnumerable<DCMode> Modes
        {
            get
            {
                return _modes;
            }
        }

        public DCMode SelectedMode
        {
            get
            {
                return _selectedMode;
            }
            set
            {
                // The check compares references, so assigning the same instance raises no
                // notification.
                if (_selectedMode != value)
                {
                    _selectedMode = value;
                    NotifyPropertyChanged(nameof(SelectedMode));
                }
            }
        }

        /// <summary>
        /// Creates a clone of the parameter class.
        /// </summary>
        public DCSettings Clone()
        {
            // The constructor clones the modes again, so the clone's list is fully separate from
            // this instance's list.
            DCSettings clone = new DCSettings(PotentialReferenceClock, Modes.Select(m => m.Clone()))
            {
                IsReferenceClock = IsReferenceClock
            };
            if (SelectedMode != null)
            {
                // The selection is matched by name to the first mode with that name, because the
                // clone holds new instances. If no mode matches, the clone has no selection.
                clone.SelectedMode = clone.Modes.FirstOrDefault(m => m.Name == SelectedMode.Name);
            }

            return clone;
        }
    }
}
