using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using XSD = Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramSelectParamsControl.xaml: the wizard step
    /// that picks which parameters of one drive series (or of one drive) the STARTUP program stores.
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramSelectParamsControl
    {
        /// <summary>
        /// One writable parameter of the series with the values the drives on the page hold.
        /// </summary>
        internal class ParamRow : NotifyPropertyChangedBase
        {
            public uint Address { get; }
            public XSD.deviceParameter_t Info { get; }
            /// <summary>
            /// The drives' values, each once, e.g. "10" or "10, 20".
            /// </summary>
            public string Values { get; }
            public string DefaultValue { get; }
            /// <summary>
            /// True when a drive on the page holds a value other than the default.
            /// </summary>
            public bool IsNonDefault { get; }

            private bool _isSelected;
            public bool IsSelected
            {
                get { return _isSelected; }
                set { if (_isSelected != value) { _isSelected = value; NotifyPropertyChanged("IsSelected"); } }
            }

            public ParamRow(uint address, XSD.deviceParameter_t info, string values, string defaultValue, bool isNonDefault, bool isSelected)
            {
                Address = address;
                Info = info;
                Values = values;
                DefaultValue = defaultValue;
                IsNonDefault = isNonDefault;
                _isSelected = isSelected;
            }
        }

        internal class MyContext : NotifyPropertyChangedBase
        {
            private STARTUPProgramEditor _startupProgramParser;
            private STARTUPProgramEditor.DriveMetadata[] _driveMetadatas = new STARTUPProgramEditor.DriveMetadata[0];

            private PanasonicRTEXModifyStartupProgramSelectParamsControl _view;
            public PanasonicRTEXModifyStartupProgramSelectParamsControl View
            {
                get { if (_view == null) _view = new PanasonicRTEXModifyStartupProgramSelectParamsControl(this); return _view; }
            }

            private IList<ParamRow> _params = new ParamRow[0];
            public IList<ParamRow> Params
            {
                get { return _params; }
                private set { if (_params != value) { _params = value; NotifyPropertyChanged("Params"); } }
            }

            public MyContext(STARTUPProgramEditor startupProgramParser)
            {
                _startupProgramParser = startupProgramParser;
            }

            /// <summary>
            /// Lists the writable parameters of the drives' series; a parameter is selected when it
            /// is selected on any of the drives (stored by the program or chosen before).
            /// </summary>
            internal void Initialize(params STARTUPProgramEditor.DriveMetadata[] driveMetadatas)
            {
                _driveMetadatas = driveMetadatas;

                var rows = new List<ParamRow>();
                foreach (var pv in STARTUPProgramEditor.GetParamValues(driveMetadatas[0].DriveSeries))
                {
                    var address = pv._valueAddress;
                    var values = (from dm in driveMetadatas where dm.HasValueForAddress(address) select dm[address]).ToArray();
                    rows.Add(new ParamRow(address, pv.Info,
                        string.Join(", ", values.Select(pm => pm.Value).Distinct()),
                        pv.DefaultValue,
                        values.Any(pm => pm.DefaultValue != null && pm.Value != pm.DefaultValue),
                        values.Any(pm => pm.IsSelected)));
                }
                Params = rows;
            }

            /// <summary>
            /// Writes the page's choice back to every drive on it.
            /// </summary>
            internal void UpdateDriveMetadatas()
            {
                foreach (var row in _params)
                {
                    foreach (var dm in _driveMetadatas)
                    {
                        if (dm.HasValueForAddress(row.Address))
                        {
                            dm[row.Address].IsSelected = row.IsSelected;
                        }
                    }
                }
            }

            internal void Select(Func<ParamRow, bool> select)
            {
                foreach (var row in _params)
                {
                    row.IsSelected = select(row);
                }
            }
        }

        private MyContext _context;

        private PanasonicRTEXModifyStartupProgramSelectParamsControl(MyContext context)
        {
            DataContext = _context = context;
            InitializeComponent();
        }

        void SelectNonDefault_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => row.IsNonDefault);
        }

        void ClearAll_Click(object sender, RoutedEventArgs e)
        {
            _context.Select(row => false);
        }
    }
}
