/*
 * Wizard page where the user picks devices and diagnostic sections, adds or removes custom
 * devices, and chooses a custom configuration file; advancing starts the wizard's info collection.
 * Each of the three "all" checkboxes reflects its list: GetCheckUncheckStatus gives a tri-state
 * value, which is recomputed on page activation, on item checkbox events and, for devices, on
 * DeviceInfos collection changes. Setting an "all" checkbox writes that value to every item in its
 * list. The wizard is exposed to the XAML as the resource "Wizard".
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT
{
    /// <summary>
    /// Interaction logic for EtherCATDiagnosticInfoWizard_ConfigPage.xaml
    /// </summary>
    public partial class EtherCATDiagnosticInfoWizard_ConfigPage : WizardPageBaseWithHelp
    {
        #region Constants
        /// <summary>
        /// Used both as the dialog's default extension and in the "*.xml" filter pattern.
        /// </summary>
        private const string _extConfig = "xml";
        #endregion

        #region Member Variables
        private EtherCATDiagnosticInfoWizard _wizard;
        #endregion

        public override string HelpKeyword
        {
            get { return "MotionPerfect/EtherCAT_Diagnostics"; }
        }

        #region Constructors
        internal EtherCATDiagnosticInfoWizard_ConfigPage(EtherCATDiagnosticInfoWizard wizard) : base(wizard.Dialog)
        {
            // The dictionary is merged before InitializeComponent so XAML that references the
            // "Wizard" resource can resolve it while loading.
            ResourceDictionary resources = new ResourceDictionary();
            resources["Wizard"] = _wizard = wizard;
            this.Resources.MergedDictionaries.Add(resources);
            this.InitializeComponent();
            this.PageName = Properties.Localizable.StrConfigure;
            this.Title = Properties.Localizable.StrConfigureDiagnosticInfoCollectionOptions;
            // Adding or removing custom devices changes DeviceInfos, so the all-devices checkbox
            // is recomputed here as well.
            _wizard.DeviceInfos.CollectionChanged += (o, e) =>
                {
                    this.UpdateCheckBoxAllDevices();
                };
        }
        #endregion

        public override bool OnNextPage()
        {
            // Collection is started before the base class moves on to the next page.
            _wizard.CollectInfoAsync();
            return base.OnNextPage();
        }

        #region Public Methods
        public override void OnActivatePage()
        {
            base.OnActivatePage();
            // Recomputed on each activation so the three header checkboxes match the current item
            // selections.
            this.UpdateCheckBoxAllDevices();
            this.UpdateCheckBoxAllSectionsPerSlot();
            this.UpdateCheckBoxAllSectionsPerSlave();
        }
        #endregion

        #region Member Functions

        /// <summary>
        /// The dialog opens preset to the current file name, which is replaced only when ShowDialog
        /// returns true; cancelling leaves it unchanged.
        /// </summary>
        private void OnBrowse_Click(object sender, RoutedEventArgs e)
        {
            FileOpenDialog dialog = new FileOpenDialog(_extConfig);
            dialog.Filter = Properties.Localizable.StrDiagnosticsConfigurationFiles + "|*." + _extConfig + "|" + SharedLibrary.Properties.Localizable.FilterAllFiles;
            dialog.DefaultExt = _extConfig;
            dialog.FileName = _wizard.CustomConfigFileName;
            if (dialog.ShowDialog() == true)
                _wizard.CustomConfigFileName = dialog.FileName;
        }

        /// <summary>
        /// True when every item is selected, false when none are or when the list is null or empty,
        /// and null (indeterminate) when mixed; e.g. three items with one selected fail both All
        /// checks and give null.
        /// </summary>
        private bool? GetCheckUncheckStatus(IEnumerable<ISelectable> items)
        {
            if (items != null && items.Any())
            {
                bool allSelected = items.All(s => s.IsSelected);
                if (!allSelected)
                {
                    bool allUnselected = items.All(s => !s.IsSelected);
                    if (!allUnselected)
                        return null;
                    else
                        return false;
                }
                else
                    return true;
            }
            return false;
        }

        private void UpdateCheckBoxAllDevices()
        {
            __cbAllDevices.IsChecked = GetCheckUncheckStatus(_wizard.DeviceInfos);
        }
        private void UpdateCheckBoxAllSectionsPerSlot()
        {
            __cbAllSectionsPerSlot.IsChecked = GetCheckUncheckStatus(_wizard.SectionsPerSlot);
        }
        private void UpdateCheckBoxAllSectionsPerSlave()
        {
            __cbAllSectionsPerSlave.IsChecked = GetCheckUncheckStatus(_wizard.SectionsPerSlave);
        }
        #endregion

        private void Device_CheckedUnchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateCheckBoxAllDevices();
        }

        private void AllDevices_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            // IsChecked == true treats an indeterminate (null) state like unchecked, so every item
            // is deselected.
            if (!(sender is CheckBox)) return;

            SelectUnselect(_wizard.DeviceInfos, (sender as CheckBox).IsChecked == true);
        }

        private void SectionPerSlave_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateCheckBoxAllSectionsPerSlave();
        }
        private void SectionPerSlot_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            UpdateCheckBoxAllSectionsPerSlot();
        }

        private void AllSectionsPerSlave_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) return;

            SelectUnselect(_wizard.SectionsPerSlave, (sender as CheckBox).IsChecked == true);
        }
        private void AllSectionsPerSlot_CheckedUnchecked(object sender, RoutedEventArgs e)
        {
            if (!(sender is CheckBox)) return;

            SelectUnselect(_wizard.SectionsPerSlot, (sender as CheckBox).IsChecked == true);
        }
        /// <summary>
        /// Assigns the same IsSelected value to every item in the list.
        /// </summary>
        private void SelectUnselect(IEnumerable<ISelectable> selectables, bool select)
        {
            foreach (ISelectable selectable in selectables)
                selectable.IsSelected = select;
        }



        /// <summary>
        /// Commands the page's XAML can bind to the Executed and CanExecute handlers below.
        /// </summary>
        public static readonly RoutedUICommand Cmd_AddCustomDevice =  new RoutedUICommand(Properties.Localizable.StrAddCustomDevice, "Cmd_AddCustomDevice", typeof(EtherCATDiagnosticInfoWizard_ConfigPage));
        public static readonly RoutedUICommand Cmd_RemoveCustomDevice =  new RoutedUICommand(Properties.Localizable.StrRemoveCustomDevice, "Cmd_RemoveCustomDevice", typeof(EtherCATDiagnosticInfoWizard_ConfigPage));

        private void Cmd_AddCustomDevice_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Each new custom device starts with the localized default name.
            _wizard.DeviceInfos.Add(new EtherCATDiagnosticInfoWizard.DeviceInfoCustom() { Name = Properties.Localizable.StrCustomDevice });
            e.Handled = true;
        }

        private void Cmd_AddCustomDevice_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // At most three custom devices: with three already present, 3 < 3 is false and adding
            // is disabled.
            e.CanExecute = _wizard.DeviceInfos.OfType<EtherCATDiagnosticInfoWizard.DeviceInfoCustom>().Count() < 3;
            e.Handled = true;
        }

        private void Cmd_RemoveCustomDevice_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // ToArray snapshots the selection first, because removing items from DeviceInfos
            // changes SelectedItems while it would still be enumerated; detected devices are
            // filtered out by OfType.
            foreach (var device in __dgDevices.SelectedItems.OfType<EtherCATDiagnosticInfoWizard.DeviceInfoCustom>().ToArray())
            {
                _wizard.DeviceInfos.Remove(device);
            }
        }

        private void Cmd_RemoveCustomDevice_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // The null check covers the case where the grid field has not been assigned yet.
            e.CanExecute = __dgDevices != null && __dgDevices.CanDeleteSelected;
        }
    }
}
