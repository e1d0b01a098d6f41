/*
 * Code-behind for a WPF control that edits a SinSpeedCurve's settings; the constructor registers
 * channels on the inherited Proxy and then loads the XAML, and the help keyword matches the other
 * sine-based controls.
 */
using System.Windows.Controls;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for Properties_SinSpeedCurve.xaml
    /// </summary>
    public partial class Properties_SinSpeedCurve : UserControlWithBindingProxy
    {
        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        public Properties_SinSpeedCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>("OutputType", typeof(Curve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableStart", typeof(SinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableLength", typeof(SinSpeedCurve)));
            // Both BaseDistance and ExcitationDistance are editable here, each as a double keyed
            // to SinSpeedCurve.
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("BaseDistance", typeof(SinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("ExcitationDistance", typeof(SinSpeedCurve)));

            InitializeComponent();
        }
    }
}
