/*
 * Code-behind for the property panel of an OffsetSinSpeedConstCurve. Before the XAML is loaded, it
 * registers binding channels on the inherited Proxy: one read-only OutputType channel declared on
 * Curve, and eight editable table and distance channels declared on OffsetSinSpeedConstCurve.
 */
using Jalvador.ProfilesLib.Models;


namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// Interaktionslogik für "Properties_OffsetSinSpeedConstCurve.xaml"
    /// </summary>
    public partial class Properties_OffsetSinSpeedConstCurve : UserControlWithBindingProxy
    {

        #region Overridden

        /// <summary>
        /// Shares its help topic with Properties_OffsetSinSpeedCurve.
        /// </summary>
        public override string HelpKeyword => "CamGen/Profile_Types_Sine_Based";

        #endregion

        public Properties_OffsetSinSpeedConstCurve()
        {
            Proxy.AddChannel(new BindingTargetProxyReadOnlyChannel<OutputType>(@"OutputType", typeof(Curve)));

            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableStart", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<uint>(@"TableLength", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"BaseDistance", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"ExcitationDistance", typeof(OffsetSinSpeedConstCurve)));
            // IdleIn and IdleOut are the two channels this panel has beyond those of
            // Properties_OffsetSinSpeedCurve.
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"IdleIn", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"IdleOut", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"LeadIn", typeof(OffsetSinSpeedConstCurve)));
            Proxy.AddChannel(new BindingTargetProxyChannel<double>(@"LeadOut", typeof(OffsetSinSpeedConstCurve)));


            // InitializeComponent runs last, so every channel already exists when the XAML is
            // loaded.
            InitializeComponent();
        }
    }
}
