/*
 * Lets the user choose the device to import from the ESI devices held by the shared context, load
 * more ESI files through an open-file dialog, and remove a group of devices. SelectedDevice writes
 * every change through to Context.Device, and moving on replaces that with a Clone of the
 * selection. The sort choice and the last chosen device, stored as a "VendorID:ProductCode"
 * string, are kept in the shared settings. They are restored on the next activation, where the
 * device is matched again against the loaded list.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;
using Window = System.Windows.Window;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageBrowse.xaml
    /// </summary>
    public partial class PageBrowse
    {
        /// <summary>
        /// Backing field for SelectedDevice; it is assigned only through the property, which keeps
        /// the context and the next button in step.
        /// </summary>
        private Device _selectedDevice;

        public PageBrowse(WizardDialog parent)
            : base(Properties.Localizable.StrSelectDevice, Properties.Localizable.StrSelectDeviceToImport, parent)
        {
            InitializeComponent();
        }

        #region Overrides

        
        /// <summary>
        /// Extra button is not used.
        /// </summary>
        public override bool HasExtraButton
        {
            get
            {
                // Always hidden on this page whatever was set; the setter still forwards to the
                // base so the base keeps its value.
                return false;
            }
            set
            {
                base.HasExtraButton = value;
            }
        }

        /// <summary>
        /// Activates this page
        /// </summary>
        public override void OnActivatePage()
        {
            // The prompt is cleared when this is the wizard's last page.
            if (Wizard.Pages.Last() == this)
                PromptText = string.Empty;

            UpdateSelectedDevice();

            base.OnActivatePage();

            // With nothing selected and no devices loaded yet, the open-file dialog comes up
            // straight away.
            if (SelectedDevice == null && Context.Devices.Any() == false)
                GetFileName();

            // Restores the sort toggle; any stored value other than Vendor or Location selects
            // Group.
            if (SharedLib_SettingsProxy.Default.SortEsiDevicesBy == SortEsiDevicesBy.Vendor)
                __btnVendor.IsChecked = true;
            else if (SharedLib_SettingsProxy.Default.SortEsiDevicesBy == SortEsiDevicesBy.Location)
                __btnLocation.IsChecked = true;
            else __btnGroup.IsChecked = true;

            if (SelectedDevice != null)
                __devices.ScrollIntoView(SelectedDevice);
        }

        /// <summary>
        /// Deactivates this page
        /// </summary>
        public override void OnDeactivatePage()
        {
            // Saves the sort toggle in the same three-way form it is restored from.
            if (__btnVendor.IsChecked == true)
                SharedLib_SettingsProxy.Default.SortEsiDevicesBy = SortEsiDevicesBy.Vendor;
            else if (__btnLocation.IsChecked == true)
                SharedLib_SettingsProxy.Default.SortEsiDevicesBy = SortEsiDevicesBy.Location;
            else SharedLib_SettingsProxy.Default.SortEsiDevicesBy = SortEsiDevicesBy.Group;

            if (Context?.Device != null)
                SharedLib_SettingsProxy.Default.LastSelectedDevice = $"{Context.Device.VendorID}:{Context.Device.ProductCode}";

            base.OnDeactivatePage();
        }

        /// <summary>
        /// Denotes whether it's possible to move to next page
        /// </summary>
        public override bool CanMoveToNextPage
        {
            get { return Context != null && SelectedDevice != null; }
        }

        public override void OnResetPage()
        {
            base.OnResetPage();
        }


        #endregion

        #region EventHandlers

        /// <summary>
        /// Browse button click event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBrowseClick(object sender, RoutedEventArgs e)
        {
            GetFileName();
        }

        #endregion

        
        /// <summary>
        /// Updates selected device based on context data.
        /// </summary>
        private void UpdateSelectedDevice()
        {
            if (Context?.Device is Device device)
            {
                // An existing context device is matched on VendorID, ProductCode and Revision
                // exactly as stored. With no match, or no device list, the selection becomes null,
                // and through the setter that also clears Context.Device when the selection
                // changed.
                SelectedDevice = Context.Devices?.FirstOrDefault(item => item.VendorID == device.VendorID && item.ProductCode == device.ProductCode && item.Revision == device.Revision);
            }
            else if (!string.IsNullOrEmpty(SharedLib_SettingsProxy.Default.LastSelectedDevice))
            {
                uint? vendorID;
                uint? productID;

                var split = SharedLib_SettingsProxy.Default.LastSelectedDevice.Split(':');

                vendorID = default(uint?);
                productID = default(uint?);

                // Both parts must parse to a value; a stored string without ':' leaves the product
                // code null, and nothing is restored.
                if(split.Length > 0)
                    vendorID = Device.ParseHexDecValue(split[0]);
                if (split.Length > 1)
                    productID = Device.ParseHexDecValue(split[1]);

                if (vendorID != null && productID != null)
                {
                    // Here both sides are compared after Device.ParseHexDecValue and Revision is
                    // ignored, so the first loaded device with the same vendor and product code
                    // wins; with no match the current selection is kept.
                    var lastSelectedDevice = Context.Devices.FirstOrDefault(d => Device.ParseHexDecValue(d.VendorID) == vendorID && Device.ParseHexDecValue(d.ProductCode) == productID);

                    if (lastSelectedDevice != null)
                    {
                        SelectedDevice = lastSelectedDevice;
                    }
                }
            }
        }


        public void UpdateContextDevice()
        {
            // Context.Device is replaced by the result of Clone without the product name suffix,
            // or by null when nothing is selected.
            Context.Device = SelectedDevice?.Clone(includeProductNameSuffix: false);

            //Update last selected device in settings
            if (Context.Device != null)
                SharedLib_SettingsProxy.Default.LastSelectedDevice = $"{Context.Device.VendorID}:{Context.Device.ProductCode}";
        }

        /// <summary>
        /// Browse for a file
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public static bool Browse(Window parent, out string fileName)
        {
            // The out name stays empty unless the dialog returns true.
            fileName = string.Empty;
            var openFileDialog = new FileOpenDialog("esi")
            {
                Title = Properties.Localizable.StrSelectFile,
                Filter = ESIImportContext.FileNameFilter,
                FilterIndex = 0,
                DefaultExt = "xml"
            };

            if (openFileDialog.ShowDialog(parent) != true)
                return false;

            fileName = openFileDialog.FileName;
            return true;
        }

        /// <summary>
        /// Gets file name and imports dictionary data
        /// </summary>
        private void GetFileName()
        {
            try
            {
                var fileName = string.Empty;

                if (Browse(Wizard, out fileName) == false)
                    return;

                // The chosen file is handed to the context's Import; any exception from browsing
                // or importing is reported, and the page stays where it is.
                Context.Import(Wizard, fileName);
            }
            catch (Exception ex)
            {
                MPErrorReport.ReportError(this, SharedLibrary.Properties.Localizable.StrError, ex);
            }
            finally
            {
                // Runs after success, cancel or failure. The selection is re-resolved against the
                // device list, the prompt shows the default text only while a device is selected,
                // and the next button is re-evaluated.
                UpdateSelectedDevice();

                if (SelectedDevice != null)
                    PromptText = DefaultPromptText;
                else PromptText = string.Empty;

                NotifyPropertyChanged(nameof(CanMoveToNextPage));

                if (SelectedDevice != null)
                    __devices.ScrollIntoView(SelectedDevice);
            }
        }

        public Device SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                // Only a real change notifies and writes through to Context.Device, so assigning
                // the same device again does nothing.
                if (_selectedDevice != value)
                {
                    _selectedDevice = value;
                    NotifyPropertyChanged(nameof(SelectedDevice));
                    NotifyPropertyChanged(nameof(CanMoveToNextPage));
                    //Update context
                    Context.Device = _selectedDevice;
                }
            }
        }


        public override bool OnNextPage()
        {
            UpdateContextDevice();

            // In EC_EXTEND mode, when simple mode is supported, the wizard always moves on in
            // simple mode; the ESC and modules pages exclude themselves in that mode.
            if (Context.IsEC_EXTENDMode && Context.SimpleModeSupported && Context.IsSimpleMode == false)
                Context.IsSimpleMode = true;
            
            return base.OnNextPage();
        }

        private void OnDataGridMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Only elements whose data context is a Device react; double-clicks elsewhere in the
            // grid are left unhandled.
            if (e.OriginalSource is FrameworkElement caller && caller.DataContext is Device)
            {
                SelectedDevice = caller.DataContext as Device;
                UpdateContextDevice();
                // The context device is committed here before the wizard is advanced through its
                // behaviour object.
                Wizard.WizardBehaviour.OnNextPage();

                e.Handled = true;
            }
        }

        private void OnRemoveEsiFileClick(object sender, RoutedEventArgs e)
        {
            // The button sits in a group header, and the group's name is what gets passed to
            // Context.Delete.
            if (e.OriginalSource is FrameworkElement caller && caller.DataContext is System.Windows.Data.CollectionViewGroup collectionViewGroup)
            {
                var group = collectionViewGroup.Name?.ToString();

                if (!string.IsNullOrEmpty(group))
                {
                    // Verify with user!
                    if (MPMessageBox.Show(MPMessageBox.Outlook.Default, Wizard, Properties.Localizable.StrDeleteFile, string.Format(SharedLibrary.Properties.Localizable.StrAreYouSureYouWantToDelete_0_, group), Pelrorix.Windows.Controls.TaskDialogButton.YesNoCancel, Pelrorix.Windows.Controls.TaskDialogResult.Yes, true) != Pelrorix.Windows.Controls.TaskDialogResult.Yes)
                        return;

                    try
                    {
                        Context.Delete(group);
                    }
                    catch (Exception ex)
                    {
                        MPErrorReport.ReportError(sender, SharedLibrary.Properties.Localizable.StrError, ex);
                    }
                    finally
                    {
                        // The selection is re-resolved afterwards, since the selected device may
                        // belong to the removed group.
                        UpdateSelectedDevice();
                    }
                }
            }
        }
    }
}
