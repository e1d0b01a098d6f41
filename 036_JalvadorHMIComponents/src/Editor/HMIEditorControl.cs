namespace Jalvador.HMIComponents.Editor
{
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// The page component of a design (TGDData's and PrivateTGT's PageClassName): PageHost creates one
    /// by name as the content it edits, and reads and writes its BackColor, Size, Bounds and
    /// BindingRefreshPeriod. The HMI client maps it to its own page class.
    /// </summary>
    public class HMIEditorControl : UserControl
    {
        /// <summary>
        /// How often, in milliseconds, the page's bindings are refreshed on the client.
        /// </summary>
        [DefaultValue(0)]
        public int BindingRefreshPeriod { get; set; }
    }
}
