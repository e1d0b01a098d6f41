/*
 * Code-behind for a WPF control that shows and edits a SinConstCurve's settings: the constructor
 * adds one read-only channel and five editable ones to the inherited Proxy, then loads the XAML.
 */
using System.Windows.Controls;
using Jalvador.ProfilesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaction logic for Properties_SinConstCurve.xaml
    /// </summary>
    public partial class Properties_SinConstCurve : UserControlWithBindingProxy
    {
        /// <summary>
        /// Shared with the other sine-based property controls, so they all open the same help
        /// topic.
        /// </summary>
        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        public Properties_SinConstCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>("OutputType", typeof(Curve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableStart", typeof(SinConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>("TableLength", typeof(SinConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("BaseDistance", typeof(SinConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("LeadIn", typeof(SinConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>("LeadOut", typeof(SinConstCurve)));

            // Runs after every AddChannel call, so all channels already exist when the markup is
            // loaded.
            InitializeComponent();
        }
    }
}
