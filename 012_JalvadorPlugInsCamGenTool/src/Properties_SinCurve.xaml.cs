/*
 * Code-behind for a WPF control that edits a SinCurve's settings; the constructor registers four
 * channels on the inherited Proxy, OutputType read-only, then loads the XAML.
 */
using System.Windows.Controls;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for Properties_SinCurve.xaml
    /// </summary>
    public partial class Properties_SinCurve : UserControlWithBindingProxy, IHelp
    {
        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        public Properties_SinCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>("OutputType", typeof(Curve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableStart", typeof(SinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableLength", typeof(SinCurve)));
            // Unlike the offset and constant variants, no LeadIn, LeadOut or BaseDistance channel
            // is registered here.
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("ExcitationDistance", typeof(SinCurve)));

            InitializeComponent();
        }
    }
}
