using System;
using Jalvador.Lib3D;
using Jalvador.PlugIns.OscilloscopeTool.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
    /// <summary>
    /// The oscilloscope's page of the options: whether the FIFO data-transfer warning shows and the
    /// plane the 3D view looks at from the front.
    /// </summary>
    public partial class PageSettingsScope : PageSettingsBase
    {
        public override string HelpKeyword => "MotionPerfect/Oscilloscope_Settings";

        public PageSettingsScope()
        {
            TreePath = Localizable.StrOscilloscope;
            DataContext = Settings.Default;
            InitializeComponent();
            __DisplayFIFOWarningMessage.Content = Localizable.StrDisplayFIFODataTransferWarningMessage;
            __FrontViewPlaneLabel.Text = Localizable.StrFrontViewIn3DModes_;
            __FrontViewPlane.ItemsSource = Enum.GetValues(typeof(CoordPlane));
        }

        public override void SaveValues()
        {
            Settings.Default.Save();
        }

        public override void ReloadValues()
        {
            Settings.Default.Reload();
        }

        public override void ResetValues()
        {
            Settings.Default.Reset();
        }
    }
}
