/*
 * Dialog for editing digital I/O bank configuration. The editor is bound to the context's bank
 * array and controller. On OK, the edits are pulled back into the source before the context stores
 * them, and the dialog closes with true.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using Jalvador.SharedLibrary;
using Jalvador.Themes;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// Interaction logic for DigitalIOConfigWindow.xaml
    /// </summary>
    public partial class DigitalIOConfigWindow : TWindow, IHelp
    {
        #region pivate data
        private DigitalIOContext _context;

        #region IHelp
        public string HelpKeyword => "MotionPerfect/" + Known.MotionPerfectTools_HelpKeywords.DigitalIOViewer;
        #endregion
        #endregion

        public DigitalIOConfigWindow(DigitalIOContext context)
        {
            _context = context;
            InitializeComponent();
            __config.BindToContext(context.GetBanksArray(), _context.Controller);
        }

        /// <summary>
        /// Order matters: StoreConfig runs after UpdateToSource, so the stored config includes the
        /// displayed edits.
        /// </summary>
        private void OK_Click(object sender, RoutedEventArgs e)
        {
            // Extract the bank configuration from the display
#pragma warning disable SA1312
            __config.UpdateToSource();
#pragma warning restore SA1312

            // Write it to the config
            if (_context != null)
            {
                _context.StoreConfig();
            }
            this.DialogResult = true;
        }
    }
}
