/*
 * Code-behind for the property panel of an OffsetSinSpeedCurve. It registers a read-only
 * OutputType channel from Curve and six editable channels declared on OffsetSinSpeedCurve on the
 * inherited Proxy, then loads the XAML.
 */
using Jalvador.ProfilesLib.Models;


namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaktionslogik für "Properties_OffsetSinSpeedCurve.xaml"
    /// </summary>
    public partial class Properties_OffsetSinSpeedCurve : UserControlWithBindingProxy
    {

        #region Overridden

        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        #endregion

        public Properties_OffsetSinSpeedCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>(@"OutputType", typeof(Curve)));

            // Table placement is given as an unsigned start and length, and the distances and lead
            // values as doubles. Unlike the constant-speed variant, this panel has no idle
            // channels.
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableStart", typeof(OffsetSinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableLength", typeof(OffsetSinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"BaseDistance", typeof(OffsetSinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"ExcitationDistance", typeof(OffsetSinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"LeadIn", typeof(OffsetSinSpeedCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"LeadOut", typeof(OffsetSinSpeedCurve)));


            InitializeComponent();
        }
    }
}
