/*
 * Handles the slave configs page. Add, duplicate and remove buttons work only in editing mode.
 * Hyperlinks jump to the profile, ESC config, SDO list or Rx/Tx PDO config that a slave config
 * refers to, and mailbox protocol check boxes rewrite the config's combined protocol string. The
 * jump handlers skip the editing check. Each records a navigation action titled with the target's
 * Title, or with a localized page name when the reference is null. That action switches the
 * editor's page and sets Selected on the matching root collection.
 */
#nullable enable
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using static Jalvador.PlugIns.ModuleEtherCAT.Properties.Localizable;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    public partial class EC_EXTENDGuidedEditor_PageControl_SlaveConfigs : EC_EXTENDGuidedEditor_PageControl_Base<EC_EXTENDGuidedEditor_PageModel_SlaveConfigs>
    {
        public EC_EXTENDGuidedEditor_PageControl_SlaveConfigs()
        {
            InitializeComponent();
        }


        private void OnAddSlaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditing) return;
            ((sender as Button)?.DataContext as EC_EXTENDContentModel.SlaveConfigCollection).AddNew();
        }

        private void OnDuplicateSlaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditing) return;
            if ((sender as Button)?.DataContext is EC_EXTENDContentModel.SlaveConfig slaveConfig)
            {
                EC_EXTENDGuidedEditorControl.DuplicateSlaveConfig(slaveConfig);
            }
        }

        private void OnRemoveSlaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (!IsEditing) return;
            if ((sender as Button)?.DataContext is EC_EXTENDContentModel.SlaveConfig slaveConfig)
            {
                EC_EXTENDGuidedEditorControl.RemoveSlaveConfig(slaveConfig);
            }
        }

        /// <summary>
        /// A null profile still navigates: the title falls back to StrProfiles, and
        /// Profiles.Selected is set to null.
        /// </summary>
        private void OnGoToProfile_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editor is not { } editor) return;
            // A non-null Editor means Page is set, so Model is read with the null-forgiving
            // operator; the lambda captures these locals rather than reading the properties when
            // it runs.
            EC_EXTENDContentModel model = this.Model!;

            EC_EXTENDContentModel.Profile? profile = (sender as Hyperlink)?.DataContext as EC_EXTENDContentModel.Profile;
            editor.AddAndExecuteNavigationAction(
                profile is null ? StrProfiles : profile.Title,
                () =>
                {
                    editor.CurrentPage = editor.PageVendorsAndProfiles;
                    model.Root.Profiles.Selected = profile;
                });
            // Marking the click handled stops the routed Click event from bubbling further up the
            // tree.
            e.Handled = true;
        }

        private void OnGoToEscConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editor is not { } editor) return;
            EC_EXTENDContentModel model = this.Model!;

            // The sender is an EC_EXTEND_Hyperlink bound to the SlaveConfig. The reference is read
            // at click time, so a slave config without an ESC config gets the StrESCConfigs title
            // and a null selection.
            EC_EXTENDContentModel.SlaveConfig? slaveCfg = (sender as EC_EXTEND_Hyperlink)?.DataContext as EC_EXTENDContentModel.SlaveConfig;
            EC_EXTENDContentModel.EscConfig? escConfig = slaveCfg?.EscConfig;
            editor.AddAndExecuteNavigationAction(
                escConfig is null ? StrESCConfigs : escConfig.Title,
                () =>
                {
                    editor.CurrentPage = editor.PageEscConfigs;
                    model.Root.EscConfigs.Selected = escConfig;
                });
            e.Handled = true;
        }

        private void OnGoToSdoList_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editor is not { } editor) return;
            EC_EXTENDContentModel model = this.Model!;

            EC_EXTENDContentModel.SlaveConfig? slaveCfg = (sender as EC_EXTEND_Hyperlink)?.DataContext as EC_EXTENDContentModel.SlaveConfig;
            EC_EXTENDContentModel.SdoInitCmdList? sdoList = slaveCfg?.SdoInitCmdList;
            editor.AddAndExecuteNavigationAction(
                sdoList is null ? StrSDOInitializationCommandLists : sdoList.Title,
                () =>
                {
                    editor.CurrentPage = editor.PageSdoLists;
                    model.Root.SdoInitCmdLists.Selected = sdoList;
                });
            e.Handled = true;
        }

        private void OnGoToRxPdoConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editor is not { } editor) return;
            EC_EXTENDContentModel model = this.Model!;

            EC_EXTENDContentModel.SlaveConfig? slaveCfg = (sender as EC_EXTEND_Hyperlink)?.DataContext as EC_EXTENDContentModel.SlaveConfig;
            // The Rx and Tx links both open PagePdoConfigs. They differ only in which reference is
            // read and whether RxPdoConfigs or TxPdoConfigs gets the selection.
            EC_EXTENDContentModel.PdoConfig? pdoConfig = slaveCfg?.RxPdoConfig;
            editor.AddAndExecuteNavigationAction(
                pdoConfig is null ? StrRxPDOConfigs : pdoConfig.Title,
                () =>
                {
                    editor.CurrentPage = editor.PagePdoConfigs;
                    model.Root.RxPdoConfigs.Selected = pdoConfig;
                });
            e.Handled = true;
        }

        private void OnGoToTxPdoConfig_Click(object sender, RoutedEventArgs e)
        {
            if (this.Editor is not { } editor) return;
            EC_EXTENDContentModel model = this.Model!;

            EC_EXTENDContentModel.SlaveConfig? slaveCfg = (sender as EC_EXTEND_Hyperlink)?.DataContext as EC_EXTENDContentModel.SlaveConfig;
            EC_EXTENDContentModel.PdoConfig? pdoConfig = slaveCfg?.TxPdoConfig;
            editor.AddAndExecuteNavigationAction(
                pdoConfig is null ? StrTxPDOConfigs : pdoConfig.Title,
                () =>
                {
                    editor.CurrentPage = editor.PagePdoConfigs;
                    model.Root.TxPdoConfigs.Selected = pdoConfig;
                });
            e.Handled = true;
        }

        private void OnMbxProtocol_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // Get data bound objects
            CheckBox? chk = sender as CheckBox;
            EC_EXTENDContentModel.SlaveConfig? slaveconfig = chk?.DataContext as EC_EXTENDContentModel.SlaveConfig;
            // Tag names the protocol this check box stands for. An empty tag, or a context that is
            // not a SlaveConfig, makes the handler do nothing.
            string? mbxProtocol = chk.Tag as string;
            if (slaveconfig is null || string.IsNullOrEmpty(mbxProtocol)) return;

            // Get current combined string
            string? combined = slaveconfig.MbxProtocolsCombined;

            // Parse tokens (blank => empty set)
            HashSet<string> set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

            // A blank stored string gives an empty set. Otherwise the string is split with
            // CommaSplitter, empty pieces are dropped, and each token is trimmed before it is
            // added to a set that ignores case.
            if (!string.IsNullOrEmpty(combined))
            {
                foreach (string tok in combined.Split(EC_EXTENDContentModel.CommaSplitter, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    set.Add(tok.Trim());
                }
            }

            // Add or remove based on checked state
            bool changed = false;
            // Checking adds the tag and unchecking removes it. If the set holds CoE and FoE and a
            // box tagged "coe" is checked, the tag is already present when case is ignored, so
            // changed stays false and nothing is written back.
            if (chk.IsChecked == true)
            {
                if (!set.Contains(mbxProtocol))
                {
                    set.Add(mbxProtocol);
                    changed = true;
                }
            }
            else
            {
                if (set.Contains(mbxProtocol))
                {
                    set.Remove(mbxProtocol);
                    changed = true;
                }
            }

            // Update the combined value
            if (changed)
            {
                // The setter runs only when a token was actually added or removed. The new string
                // is joined with commas in the HashSet's enumeration order, which need not match
                // the original order, and removing the last token yields an empty string.
                string newCombined = string.Join(",", set);
                slaveconfig.SetMbxProtocolsCombined(newCombined);
            }
        }

        private void DataGridRow_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            dg.SetFocusToRowDetails(sender, e);
        }        
    }
}
