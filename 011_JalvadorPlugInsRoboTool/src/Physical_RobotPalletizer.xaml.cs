/*
 * A WPF page for a palletizer robot definition, plus the RobotPalletizer model that keeps six link
 * lengths as ValueField_D fields. The lengths come in from a string table (LoadTableData) or from
 * the "Mechanical" node of a preset (ApplyPredefinedConfig). They go out through
 * GenerateTableData, which writes them into fixed slots of one array. Reading and writing use the
 * same slot positions, so a table made by GenerateTableData loads back into the same lengths.
 */
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class Physical_RobotPalletizer : RobotDefPage
    {
        #region Init
        static System.Type _myType = typeof(Physical_RobotPalletizer);

        /// <summary>
        /// Loads the page's XAML-defined content; the class adds no behaviour of its own.
        /// </summary>
        public Physical_RobotPalletizer()
        {
            InitializeComponent();
        }
        #endregion
    }

    public class RobotPalletizer : RobotDef
    {
        /// <summary>
        /// The reference model name the constructor falls back to when the loaded definition
        /// carries none.
        /// </summary>
        public const string GenericRefName = "{DA2569E3-9654-4956-B59B-9150077C7BDA}";

        public override System.Collections.Generic.IEnumerable<Jalvador.CommunicationsLibrary.ToolOrientation> SupportedToolOrientations
        {
            get { return null; }
        }

        /// <summary>
        /// Index of the first slot in GenerateTableData's array that is left null; it is passed to
        /// SetAxisEncoderCountsTableData along with the array.
        /// </summary>
        private const int AxesEdgesPerUnitStartIndex = 15;

        private ValueField_D _l1x = new ValueField_D('[', 0, double.MaxValue);
        private ValueField_D _l1z = new ValueField_D('(', 0, double.MaxValue);
        private ValueField_D _l2z = new ValueField_D('(', 0, double.MaxValue);
        private ValueField_D _l3x = new ValueField_D('(', 0, double.MaxValue);
        private ValueField_D _l4x = new ValueField_D('[', 0, double.MaxValue);
        private ValueField_D _l4z = new ValueField_D('(', 0, double.MaxValue);


        public RobotPalletizer(RoboDataProviderN.RobotDefExt data, ROBOT_DEFINITIONS_ContentModel context)
            : base(data, context)
        {
            // for safety reason we assign the generic reference model here. This might have never been asigned in older versions of this program
            if (string.IsNullOrEmpty(RefModelName))
            {
                RefModelName = GenericRefName;
            }
        }

        /// <summary>
        /// Reads the six lengths back from the slots GenerateTableData writes them to (0, 2, 5, 6,
        /// 9 and 11). A null table keeps the current values, and a table shorter than 12 entries
        /// throws on indexing.
        /// </summary>
        public override void LoadTableData(string[] table_data)
        {
            if (table_data != null)
            {
                _l1x.ValueAsString = table_data[0];
                _l1z.ValueAsString = table_data[2];
                _l2z.ValueAsString = table_data[5];
                _l3x.ValueAsString = table_data[6];
                _l4x.ValueAsString = table_data[9];
                _l4z.ValueAsString = table_data[11];
            }
        }

        public override string[] GenerateTableData()
        {
            // Builds a 23-entry array: indices 0, 2, 5, 6, 9 and 11 carry the lengths, 15 to 20
            // are null, and every other slot is "0". With L1x "100" and L4z "181", entry [0] is
            // "100", [11] is "181" and [1] is "0". The same array object goes to
            // SetAxisEncoderCountsTableData and is then returned, so whatever that call stores in
            // it becomes part of the result.
            string val = "0";

            var edge_per_unit = new[]
            {
                        _l1x.ValueAsString, val, _l1z.ValueAsString, val, val, _l2z.ValueAsString, _l3x.ValueAsString, val, val, _l4x.ValueAsString, val, _l4z.ValueAsString, val, val, val,
                        null, null, null, null, null, null, val, val
            };

            SetAxisEncoderCountsTableData(AxesEdgesPerUnitStartIndex, edge_per_unit);

            return edge_per_unit;
        }

        public ValueField_D L1x
        {
            get { return _l1x; }
        }

        public ValueField_D L1z
        {
            get { return _l1z; }
        }

        public ValueField_D L2z
        {
            get { return _l2z; }
        }

        public ValueField_D L3x
        {
            get { return _l3x; }
        }

        public ValueField_D L4x
        {
            get { return _l4x; }
        }

        public ValueField_D L4z
        {
            get { return _l4z; }
        }

        /// <summary>
        /// Applies the base preset first, then overwrites each length whose "&lt;name&gt;.Length"
        /// key the "Mechanical" node holds. Absent keys, or an absent node, keep the current
        /// values.
        /// </summary>
        public override void ApplyPredefinedConfig(RoboPreset config)
        {
            base.ApplyPredefinedConfig(config);

            var nodeMechanical = config.FindNode("Mechanical");

            if (nodeMechanical != null)
            {
                string valueAsString;

                if ((valueAsString = nodeMechanical.GetValue("L1x.Length")) != null)
                {
                    L1x.ValueAsString = valueAsString;
                }

                if ((valueAsString = nodeMechanical.GetValue("L1z.Length")) != null)
                {
                    L1z.ValueAsString = valueAsString;
                }

                if ((valueAsString = nodeMechanical.GetValue("L2z.Length")) != null)
                {
                    L2z.ValueAsString = valueAsString;
                }

                if ((valueAsString = nodeMechanical.GetValue("L3x.Length")) != null)
                {
                    L3x.ValueAsString = valueAsString;
                }

                if ((valueAsString = nodeMechanical.GetValue("L4x.Length")) != null)
                {
                    L4x.ValueAsString = valueAsString;
                }

                if ((valueAsString = nodeMechanical.GetValue("L4z.Length")) != null)
                {
                    L4z.ValueAsString = valueAsString;
                }
            }
        }
    }
}
