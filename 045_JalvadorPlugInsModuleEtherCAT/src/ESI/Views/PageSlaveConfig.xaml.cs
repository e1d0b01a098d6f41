/*
 * Wizard page for the slave configuration, included only outside simple mode with a device loaded.
 * Mailbox protocol check boxes write their state back into the device's comma-separated
 * MboxProtocols string, each box naming its protocol in its Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary;
using Jalvador.EtherCATLib.Models;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageSlaveConfig.xaml
    /// </summary>
    public partial class PageSlaveConfig : PageBase
    {
        public PageSlaveConfig(WizardDialog parent) : base(Properties.Localizable.StrSlaveConfig, Properties.Localizable.StrSetupSlaveConfiguration, parent)
        {
            this.InitializeComponent();
            Context.PropertyChanged += OnContextPropertyChanged;

            // Call once by hand so inclusion reflects the state at construction.
            this.OnContextPropertyChanged(null, new PropertyChangedEventArgs(nameof(Context.IsSimpleMode)));
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.IsSimpleMode))
            {
                this.IsIncluded = (Context != null && Context.Device != null && !Context.IsSimpleMode);
            }
        }

        private void OnMboxProtocol_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Use the bound explicit writing-back model to prevent "CheckBox IsChecked" from being reset by the new DataContext when navigating through the wizard pages.

            CheckBox checkBox = sender as CheckBox;
            ESIImportContext context = (checkBox?.DataContext as ESIImportContext);
            Device dev = context?.Device;
            string protocolToken = checkBox.Tag as string;

            if (dev == null || String.IsNullOrEmpty(protocolToken))
            {
                return;
            }

            string csv = dev.MboxProtocols;
            // Case-insensitive set, so "coe" and "CoE" count as one protocol and duplicates in the
            // stored string collapse.
            HashSet<string> set = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (!String.IsNullOrEmpty(csv))
            {
                // Empty pieces are dropped, so an empty string or stray commas give an empty set.
                foreach (string s in csv.Split(EC_EXTENDContentModel.CommaSplitter, StringSplitOptions.RemoveEmptyEntries))
                {
                    set.Add(s);
                }
            }

            bool dirty = false;
            if (checkBox.IsChecked == true)
            {
                if (!set.Contains(protocolToken))
                {
                    set.Add(protocolToken);
                    dirty = true;
                }
            }
            else
            {
                if (set.Contains(protocolToken))
                {
                    set.Remove(protocolToken);
                    dirty = true;
                }
            }

            // The string is rewritten only when the set changed, e.g. "CoE,FoE" with FoE unchecked
            // becomes "CoE"; rechecking an already listed protocol leaves the stored text
            // untouched.
            if (dirty)
            {
                dev.MboxProtocols = String.Join(",", set);
            }
        }
    }
}
