/*
 * Per-kinematic-group table of robot definitions: each entry gives axis types, which axes are
 * real, two table spans, a model reference id, supported tool orientations and factories for the
 * robot, its physical-settings view model and its calibration page. The table is an array indexed
 * by the RobotType value, built on first lookup with four filled slots. The static getters look
 * entries up through GetStaticDefData, which falls back to slot 0 for values outside the array or
 * with no entry.
 */
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    using static RoboData;
    using static Jalvador.CommunicationsLibrary.robo_data;

    internal class RobotStaticData
    {
        /// <summary>
        /// The table has Max_KINEMATIC_GROUP + 1 slots, so valid indices run from 0 to 41.
        /// </summary>
        public const int Max_KINEMATIC_GROUP = 41;
        public RobotType _type;
        public int _tableSpan;
        public int _robotDefTableSpan;
        AxisType[] _axisType;
        bool[] _axisIsReal;
        public string _modelRefId;
        public IEnumerable<ToolOrientation> _supportedToolOrientations;
        public RobotFactotyDelegate _factory;
        public RobotPhysicalVMFactotyDelegate _factoryPhysicalVM;
        public RobotCalibrationUIFactotyDelegate _factoryCalibrationUI;

        public RobotStaticData(RobotType type, AxisType[] axisType, bool[] axisIsReal, int tableSpan, int robotDefTableSpan, string modelRefId, IEnumerable<ToolOrientation> supportedToolOrientations, RobotFactotyDelegate factory, RobotPhysicalVMFactotyDelegate factoryPhysicalVM, RobotCalibrationUIFactotyDelegate factoryCalibrationUI)
        {
            this._type = type;
            this._axisType = axisType;
            this._axisIsReal = axisIsReal;
            this._tableSpan = tableSpan;
            this._robotDefTableSpan = robotDefTableSpan;
            _modelRefId = modelRefId;
            _supportedToolOrientations = supportedToolOrientations;
            _factory = factory;
            _factoryPhysicalVM = factoryPhysicalVM;
            _factoryCalibrationUI = factoryCalibrationUI;
        }

        /// <summary>
        /// Axis count comes from the axis type array; every entry in the table has six.
        /// </summary>
        public int AxisCount { get { return _axisType.Length; } }

        public AxisType GetAxisType(int axisIndex)
        {
            // Out-of-range indices are treated as rotary rather than throwing.
            if (axisIndex < 0 || axisIndex >= _axisType.Length)
            { return AxisType.Rotary; }
            return _axisType[axisIndex];
        }
        public bool GetAxisIsReal(int axisIndex)
        {
            // A null array means every axis is real; with an array, indices past its end count as
            // not real.
            if (_axisIsReal == null)
            { return true; }
            if (axisIndex < 0 || axisIndex >= _axisIsReal.Length)
            { return false; }

            return _axisIsReal[axisIndex];

        }

        static RobotStaticData[] s_robotStaticData;
        private static RobotStaticData GetStaticDefData(RobotType robotType)
        {
            // Filled on the first lookup of any type; IsKnownRobotType also triggers it.
            if (s_robotStaticData == null)
            {
                s_robotStaticData = new RobotStaticData[Max_KINEMATIC_GROUP + 1];
                // Unknown has only a robot factory; its physical view model and calibration
                // factories are null, so callers of those getters receive null for it.
                s_robotStaticData[(int)RobotTypes.Unknown] = new RobotStaticData(RobotTypes.Unknown, new AxisType[] { AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary }, null, 0x00, 0x00, "{00000000-0000-0000-0000-000000000000}", null, (data, context) => new RobotUnknown(data, context), null, null);
                s_robotStaticData[(int)RobotTypes.Default6Axis] = new RobotStaticData(RobotTypes.Default6Axis, new AxisType[] { AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary }, null, 0x34, 0x15, "{2856EA4B-CB82-48B9-A02F-4ECFC3AB5F02}", null, (data, context) => new Robot6Axis(data, context), (parentVM) => new Robot6AxisPhysicalVM((Robot6Axis)parentVM.Robot, parentVM), () => new Calibration_Robot6Axis());
                // Scara4 has a linear third axis, only the first four axes real and the Z tool
                // orientation as its only option.
                s_robotStaticData[(int)RobotTypes.Scara4] = new RobotStaticData(RobotTypes.Scara4, new AxisType[] { AxisType.Rotary, AxisType.Rotary, AxisType.Linear, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary },
                    new bool[] { true, true, true, true, false, false },
                    0x28, 0x0B, "{DCCA8775-FE64-43E7-8ABB-6D2AB65D06F4}", new ToolOrientation[] { ToolOrientation.Z }, (data, context) => new RobotScara4(data, context), (parentVM) => new RobotScara4PhysicalVM((RobotScara4)parentVM.Robot, parentVM), () => new Calibration_RobotScara4());

                // Palletizer axes are all rotary, again with the last two not real; like Unknown
                // and Default6Axis it passes null tool orientations.
                s_robotStaticData[(int)RobotTypes.Palletizer] = new RobotStaticData(RobotTypes.Palletizer, new AxisType[] { AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary, AxisType.Rotary },
                    new bool[] { true, true, true, true, false, false },
                    0x2E, 0x17, "{DA2569E3-9654-4956-B59B-9150077C7BDA}", null, (data, context) => new RobotPalletizer(data, context), (parentVM) => new RobotPalletizerPhysicalVM((RobotPalletizer)parentVM.Robot, parentVM), () => new Calibration_RobotPalletizer());


            }

            int kg = (int)robotType;
            // Negative values, values past the array and empty slots all resolve to slot 0 instead
            // of failing.
            if (kg < 0 || kg >= s_robotStaticData.Length || s_robotStaticData[kg] == null)
            {
                return s_robotStaticData[0];
            }

            return s_robotStaticData[kg];
        }

        public static bool IsKnownRobotType(RobotType kinematic_group)
        {
            if (s_robotStaticData == null)
            {
                // The lookup is called only to force the table to be built; its result is
                // discarded.
                GetStaticDefData(kinematic_group);
            }
            int kg = (int)kinematic_group;
            // Unlike GetStaticDefData this reports false for unmapped values instead of falling
            // back, and RobotType.None is never known.
            return kinematic_group != RobotType.None
                && kg >= 0
                && s_robotStaticData.Length > kg && s_robotStaticData[kg] != null;
        }

        internal static int GetAxisCount(RobotType robotType)
        {
            return GetStaticDefData(robotType).AxisCount;
        }
        internal static int GetTableSpan(RobotType robotType)
        {
            return GetStaticDefData(robotType)._tableSpan;
        }

        internal static int GetRobotDefTableSpan(RobotType robotType)
        {
            return GetStaticDefData(robotType)._robotDefTableSpan;
        }

        internal static AxisType GetAxisType(RobotType robotType, int axis)
        {
            // None is answered as rotary without consulting the table.
            if (robotType == RobotType.None)
            {
                return AxisType.Rotary;
            }

            return GetStaticDefData(robotType).GetAxisType(axis);
        }
        internal static bool IsRealAxis(RobotType robotType, int axis)
        {
            return GetStaticDefData(robotType).GetAxisIsReal(axis);
        }

        internal static IEnumerable<ToolOrientation> GetSupportedToolOrientations(RobotType robotType)
        {
            // Null for Unknown, Default6Axis and Palletizer, whose entries were built without
            // orientations.
            return GetStaticDefData(robotType)._supportedToolOrientations;
        }

        internal static RobotFactotyDelegate GetRobotDefFactory(RobotType robotType)
        {
            return GetStaticDefData(robotType)._factory;
        }

        internal static RobotPhysicalVMFactotyDelegate GetPhysicalSettingsVMFactory(RobotType robotType)
        {
            return GetStaticDefData(robotType)._factoryPhysicalVM;
        }

        internal static RobotCalibrationUIFactotyDelegate GetCalibrationUIFactory(RobotType robotType)
        {
            return GetStaticDefData(robotType)._factoryCalibrationUI;
        }
    }

}
