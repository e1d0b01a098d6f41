/*
 * Code-behind for a WPF control that shows and edits an OffsetSinCurve's settings. Its constructor
 * registers named, typed channels on the inherited Proxy and only then loads the XAML.
 */
using System.Windows.Controls;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for Properties_OffsetSinCurve.xaml
    /// </summary>
    public partial class Properties_OffsetSinCurve : UserControlWithBindingProxy
    {
        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        public Properties_OffsetSinCurve()
        {
            // OutputType is read-only and keyed to the Curve type, while the other channels are
            // keyed to OffsetSinCurve, as uint for the table fields and double for the distances.
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>("OutputType", typeof(Curve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableStart", typeof(OffsetSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableLength", typeof(OffsetSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("ExcitationDistance", typeof(OffsetSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("LeadIn", typeof(OffsetSinCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("LeadOut", typeof(OffsetSinCurve)));
            InitializeComponent();
        }
    }
}
