/*
 * Holds the six link lengths of a six-axis serial robot definition and moves them between fields,
 * a flat string table and preset configs. LoadTableData reads table slots 0, 2, 5, 6, 8 and 9 into
 * the six length fields, and GenerateTableData writes them back to those same slots. It fills
 * every other slot from 1 to 14 with "0" and has the base class append per-axis encoder counts
 * from slot 15 on. ApplyPredefinedConfig lets a preset's "Mechanical" node override the lengths
 * after the base preset is applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;
using static Jalvador.PlugIns.RoboTool.RoboDataProviderN;

namespace Jalvador.PlugIns.RoboTool
{
    public class Robot6Axis : RobotDef
    {
        /// <summary>
        /// Used as RefModelName whenever the definition data supplies none.
        /// </summary>
        public const string GenericRefName = "{2856EA4B-CB82-48B9-A02F-4ECFC3AB5F02}";

        /// <summary>
        /// The geometry occupies slots 0 to 14 of the table, so the per-axis encoder counts begin
        /// right after them.
        /// </summary>
        private const int AxesEdgesPerUnitStartIndex = 15;

        public override IEnumerable<ToolOrientation> SupportedToolOrientations => null;

        /// <summary>
        /// Each length accepts 0 up to double.MaxValue; L1x and L3z pass '[' as the first argument
        /// where the other four pass '('.
        /// </summary>
        private ValueField_D
            _l1x = new ValueField_D('[', 0d, double.MaxValue, '\0', null),
            _l1z = new ValueField_D('(', 0d, double.MaxValue, '\0', null),
            _l2z = new ValueField_D('(', 0d, double.MaxValue, '\0', null),
            _l3x = new ValueField_D('(', 0d, double.MaxValue, '\0', null),
            _l3z = new ValueField_D('[', 0d, double.MaxValue, '\0', null),
            _l4x = new ValueField_D('(', 0d, double.MaxValue, '\0', null);

        public Robot6Axis(RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
            : base(data, context)
        {
            // A null or empty name is replaced, so RefModelName is never empty after construction.
            if (string.IsNullOrEmpty(RefModelName)) RefModelName = GenericRefName;
        }

        /// <summary>
        /// An axis of this robot type; the axes of a definition read from data are of this class.
        /// </summary>
        public class MyAxis : AxisBase
        {
            public MyAxis(int index, RobotDefExt.axis_info data, RobotDef robot)
                : base(index, data, robot)
            {
            }
        }

        internal override AxisBase AddAxisFromData(RobotDefExt.axis_info data)
        {
            // The new axis's index is the number of axes already present, so axes are numbered 0,
            // 1, 2 and so on in the order the data adds them.
            return new MyAxis(Axes.Count(), data, this);
        }

        public override void LoadTableData(string[] table_data)
        {
            // A null table leaves the current values unchanged; otherwise the table needs at least
            // ten entries. The slot numbers must match those in GenerateTableData, or values shift
            // between fields on a save and reload.
            if (table_data != null)
            {
                _l1x.ValueAsString = table_data[0];
                _l1z.ValueAsString = table_data[2];
                _l2z.ValueAsString = table_data[5];
                _l3x.ValueAsString = table_data[6];
                _l3z.ValueAsString = table_data[8];
                _l4x.ValueAsString = table_data[9];
            }
        }
        public override string[] GenerateTableData()
        {
            // The span for RobotType must be at least 15 for the fixed slots below, and larger if
            // the axis encoder counts are to fit from slot 15 on.
            var result = new string[RobotStaticData.GetRobotDefTableSpan(RobotType)];

            const string zeroVal = "0";

            // A field with an error is written as an empty string rather than as its invalid text.
            result[0] = !_l1x.HasError ? _l1x.ValueAsString.Trim() : string.Empty;
            result[1] = zeroVal;
            result[2] = !_l1z.HasError ? _l1z.ValueAsString.Trim() : string.Empty;
            result[3] = zeroVal;
            result[4] = zeroVal;
            result[5] = !_l2z.HasError ? _l2z.ValueAsString.Trim() : string.Empty;
            result[6] = !_l3x.HasError ? _l3x.ValueAsString.Trim() : string.Empty;
            result[7] = zeroVal;
            result[8] = !_l3z.HasError ? _l3z.ValueAsString.Trim() : string.Empty;
            result[9] = !_l4x.HasError ? _l4x.ValueAsString.Trim() : string.Empty;
            result[10] = zeroVal;
            result[11] = zeroVal;
            result[12] = zeroVal;
            result[13] = zeroVal;
            result[14] = zeroVal;

            SetAxisEncoderCountsTableData(AxesEdgesPerUnitStartIndex, result);

            return result;
        }

        public ValueField_D L1x => _l1x;
        public ValueField_D L1z => _l1z;
        public ValueField_D L2z => _l2z;
        public ValueField_D L3x => _l3x;
        public ValueField_D L3z => _l3z;
        public ValueField_D L4x => _l4x;

        public override void ApplyPredefinedConfig(RoboPreset config)
        {
            // The base preset is applied first so the mechanical lengths below win. A key that is
            // absent leaves its field unchanged.
            base.ApplyPredefinedConfig(config);

            var mechNode = config.FindNode("Mechanical");
            if (mechNode != null)
            {
                string value;
                if ((value = mechNode.GetValue("L1x.Length")) != null) L1x.ValueAsString = value;
                if ((value = mechNode.GetValue("L1z.Length")) != null) L1z.ValueAsString = value;
                if ((value = mechNode.GetValue("L2z.Length")) != null) L2z.ValueAsString = value;
                if ((value = mechNode.GetValue("L3x.Length")) != null) L3x.ValueAsString = value;
                if ((value = mechNode.GetValue("L3z.Length")) != null) L3z.ValueAsString = value;
                if ((value = mechNode.GetValue("L4x.Length")) != null) L4x.ValueAsString = value;
            }
        }
    }
}
