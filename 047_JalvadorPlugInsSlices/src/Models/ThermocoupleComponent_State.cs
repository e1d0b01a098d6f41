using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.Slices.Models
{
    /// <summary>
    /// Derives heartbeat and calibration (high-authority) state from the module's global status and
    /// control words.
    /// </summary>
    internal class ThermocoupleComponent_State : Component_State
    {
        /// <summary>
        /// Array forms of the per-channel constants below, indexed by channel 0–3.
        /// </summary>
        static public readonly ushort[] HEARTBEAT_TIMEOUT_CH_BITS = new ushort[]
        {
            /// <summary>
            /// Channel 0 heartbeat mask
            /// </summary>
            0x0010,

            /// <summary>
            /// Channel 1 heartbeat mask
            /// </summary>
            0x0020,

            /// <summary>
            /// Channel 2 heartbeat mask
            /// </summary>
            0x0040,

            /// <summary>
            /// Channel 3 heartbeat mask
            /// </summary>
            0x0080,
        };

        static public readonly ushort[] STATE_CH_BITS = new ushort[]
        {
            /// <summary>
            /// Current sharc output state, channel 0
            /// </summary>
            0x0001,

            /// <summary>
            /// Current sharc output state, channel 1
            /// </summary>
            0x0002,

            /// <summary>
            /// Current sharc output state, channel 2
            /// </summary>
            0x0004,

            /// <summary>
            /// Current sharc output state, channel 3
            /// </summary>
            0x0008,
        };

        private const uint GLOBAL_STATUS_WORD_ID = 1000;
        private const uint GLOBAL_CTRL_WORD_ID = 1001;
        /// <summary>
        /// Top three bits of the control word; all three must be set to count as calibration mode.
        /// </summary>
        private const UInt16 CALIBRATION_MODE_MASK = 0b1110000000000000;

        /// <summary>
        /// Legacy firmware heartbeat timeout mask
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_MASK_LEGACY = 0x0080;

        /// <summary>
        /// Channel 0 heartbeat mask
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_CH0    = 0x0010;

        /// <summary>
        /// Channel 1 heartbeat mask
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_CH1    = 0x0020;

        /// <summary>
        /// Channel 2 heartbeat mask
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_CH2    = 0x0040;

        /// <summary>
        /// Channel 3 heartbeat mask
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_CH3    = 0x0080;

        /// <summary>
        /// Heartbeat timeout mask covering all channels, firmware version 2.0 and later
        /// </summary>
        public const UInt16 HEARTBEAT_TIMEOUT_MASK_NEW = 0xF0;

        private UInt16 _heartbeat_timeout_mask;

        /// <summary>
        /// Current sharc output state, channel 0
        /// </summary>
        public const UInt16 STATE_CH0       = 0x0001;

        /// <summary>
        /// Current sharc output state, channel 1
        /// </summary>
        public const UInt16 STATE_CH1       = 0x0002;

        /// <summary>
        /// Current sharc output state, channel 2
        /// </summary>
        public const UInt16 STATE_CH2       = 0x0004;

        /// <summary>
        /// Current sharc output state, channel 3
        /// </summary>
        public const UInt16 STATE_CH3       = 0x0008;

        private ModuleState _state;

        public ThermocoupleComponent_State(Module module, ModuleState state, int pollMonitorTimeoutMS): 
            base(module, 
                 CreateInfoFields(module), 
                 null,
                 pollMonitorTimeoutMS, 
                 null)
        {
            _state = state;
        }

        public override bool Initialize()
        {
            // The mask is chosen only on the first initialization. Firmware 2.0 and later checks
            // all four channel bits, older firmware only bit 0x0080.
            if (!_isInitialized)
            {
                // get hearbeat timeout mask based on software version
                if (this.Module.Drive.DriveData.firmware_version >= 2.0)
                {
                    _heartbeat_timeout_mask = HEARTBEAT_TIMEOUT_MASK_NEW;
                }
                else
                {
                    _heartbeat_timeout_mask = HEARTBEAT_TIMEOUT_MASK_LEGACY;
                }
            }

            return base.Initialize();
        }

        private static IEnumerable<IInfoField> CreateInfoFields(Module module)
        {
            return new IInfoField[]
            {
                new InfoField(module, GLOBAL_STATUS_WORD_ID, module.ModuleData.MonitorDescritors),
                new InfoField(module, GLOBAL_CTRL_WORD_ID, module.ModuleData.MonitorDescritors),
            };
        }

        protected override void UpdateDriveStateCore(IEnumerable<IInfoField> driveStates)
        {
            IInfoField globalStatusWord = driveStates.FirstOrDefault(s => (s.Id == GLOBAL_STATUS_WORD_ID));
            if ((globalStatusWord != null) && (!String.IsNullOrEmpty(globalStatusWord.Value)))
            {
                UInt16 value = UInt16.Parse(globalStatusWord.Formatter.ParseValue(globalStatusWord.Value));
                // Alarm status 0 only when every bit of the mask is set. With the 2.0 mask 0xF0, a
                // status word of 0x70 gives status 1.
                if ((value & _heartbeat_timeout_mask) == _heartbeat_timeout_mask)
                {
                    _state.UpdateAlarmStatus(0);
                }
                else
                {
                    _state.UpdateAlarmStatus(1);
                }
            }

            IInfoField globalControlWord = driveStates.FirstOrDefault(s => (s.Id == GLOBAL_CTRL_WORD_ID));
            if ((globalControlWord != null) && (!String.IsNullOrEmpty(globalControlWord.Value)))
            {
                UInt16 value = UInt16.Parse(globalControlWord.Formatter.ParseValue(globalControlWord.Value));
                bool haInMode = ((value & CALIBRATION_MODE_MASK) == CALIBRATION_MODE_MASK);
                // In calibration mode, -1 is passed with the high-authority flag; otherwise 0 is
                // passed.
                _state.UpdateHighAuthority(haInMode, haInMode ? -1 : 0);
            }
        }

        /// <summary>
        /// Left empty, so a need-restart field never changes state here.
        /// </summary>
        protected override void UpdateNeedRestartState(IInfoField needRestartState)
        {

        }
    }
}
