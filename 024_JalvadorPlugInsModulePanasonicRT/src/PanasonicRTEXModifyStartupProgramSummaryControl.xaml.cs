/*
 * Shows a summary of the parameters chosen for the startup program and lets the user customize a
 * drive from that list. MyContext owns the editor and the bindable state: selected parameters, VR
 * and error channel. It creates the control lazily, and the control's private constructor makes
 * the context its DataContext. Initialize must run before SelectedParams holds anything. A button
 * inside a group hands that group's drive back to the editor through the context.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Jalvador.BaseLib;
using Jalvador.PlugIns.ModulePanasonicRTEX.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModulePanasonicRTEX
{
    /// <summary>
    /// Interaction logic for PanasonicRTEXModifyStartupProgramSummaryControl.xaml
    /// </summary>
    public partial class PanasonicRTEXModifyStartupProgramSummaryControl
    {
        internal class MyContext : NotifyPropertyChangedBase
        {
            private STARTUPProgramEditor _startupProgramParser;

            private PanasonicRTEXModifyStartupProgramSummaryControl _view;
            public PanasonicRTEXModifyStartupProgramSummaryControl View
            {
                get { if (_view == null) _view = new PanasonicRTEXModifyStartupProgramSummaryControl(this); return _view; }
            }

            private IEnumerable<STARTUPProgramEditor.ParamMetadata> _selectedParams;
            public IEnumerable<STARTUPProgramEditor.ParamMetadata> SelectedParams
            {
                get { return _selectedParams; }
                set { if (_selectedParams != value) { _selectedParams = value; NotifyPropertyChanged("SelectedParams"); } }
            }

            private int _vr;
            public int VR
            {
                get { return _vr; }
                set { if (_vr != value) { _vr = value; NotifyPropertyChanged("VR"); } }
            }

            public int MaxVR
            {
                // One less than the controller's VR count; for example, 1024 VRs give a maximum of
                // 1023.
                get { return MPSingletons.Controller.StaticData.Memory.MaxVRs - 1; }
            }

            private int _errorChannel = 5;
            public int ErrorChannel
            {
                get { return _errorChannel; }
                set { if (_errorChannel != value) { _errorChannel = value; NotifyPropertyChanged(@"ErrorChannel"); } }
            }

            public MyContext(STARTUPProgramEditor startupProgramParser)
            {
                _startupProgramParser = startupProgramParser;
            }

            internal void Initialize()
            {
                // Entries without a Drive are skipped, and the rest are ordered by axis index.
                var axes = _startupProgramParser.DriveMetadatas.Where(dm => dm.Drive != null).OrderBy(dm => dm.AxisIndex);

                var selectedParams = new List<STARTUPProgramEditor.ParamMetadata>();

                foreach (var axis in axes)
                {
                    // Within each drive, the selected parameters are ordered by their dictionary
                    // key.
                    selectedParams.AddRange(axis.Select(pmi => new { pmi, pm = pmi.Value }).Where(a => a.pm.IsSelected).OrderBy(a => a.pmi.Key).Select(a => a.pm));
                    // A "Dummy" entry is appended after each drive's selections, so every drive
                    // adds at least one item, even with nothing selected.
                    selectedParams.Add(new STARTUPProgramEditor.ParamMetadata(axis, "Dummy", null));
                }

                SelectedParams = selectedParams;
            }

            internal void CustomizeDrive(STARTUPProgramEditor.DriveMetadata driveMetadata)
            {
                _startupProgramParser.CustomizeDrive(driveMetadata);
            }
        }

        private MyContext _context;

        internal MyContext Context
        {
            get { return _context; }

        }

        private PanasonicRTEXModifyStartupProgramSummaryControl(MyContext context)
        {
            DataContext = _context = context;
            InitializeComponent();
        }

        void CustomizeDrive_Click(object sender, RoutedEventArgs e)
        {
            // The sender's DataContext is expected to be a CollectionViewGroup whose Name is the
            // DriveMetadata. If any step is null or of another type, the click does nothing.
            var driveMetadata = ((sender as FrameworkElement)?.DataContext as CollectionViewGroup)?.Name as STARTUPProgramEditor.DriveMetadata;
            if (driveMetadata != null)
            {
                _context.CustomizeDrive(driveMetadata);
            }
        }
    }
}
