/*
 * A footer control whose button opens the vendor and product information tool window; an exception
 * from opening is logged as an error rather than leaving the click handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATFooterButtons.xaml
    /// </summary>
    public partial class EtherCATFooterButtons : UserControl, IView
    {
        public EtherCATFooterButtons()
        {
            InitializeComponent();
        }

        private void BrowseDatabase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                MPSingletons.MainWindow.OpenToolWindow(EtherCATDisplayVendorAndProductInfoControl.Factory, true);
            }
            catch (Exception ex)
            {
                Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
            }
        }
    }
}
