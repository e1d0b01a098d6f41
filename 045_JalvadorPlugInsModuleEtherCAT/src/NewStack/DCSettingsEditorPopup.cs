/*
 * Popup that edits a clone of a device's distributed-clock settings, so the device is untouched
 * until apply. ApplyAndClose writes the reference-clock flag and the chosen mode back to the
 * device, then closes. An exception shows a tooltip instead.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class DCSettingsEditorPopup : EditorPopup
    {
        private Device _device;
        public DCSettingsEditorPopup(Device device)
        {
            _device = device;
            // With a null device or null DC settings, DataContext is null and apply only closes.
            DataContext = device?.DCSettings?.Clone();
            Title = Localizable.StrDCConfiguration;
            SetDefaultLockedState(true, true);
            InitializeComponent();
        }

        public override void ApplyAndClose()
        {
            try
            {
                var dcSettings = DataContext as DCSettings;
                if (dcSettings != null && _device.DCSettings != null)
                {
                    _device.DCSettings.IsReferenceClock = dcSettings.IsReferenceClock;
                    // The mode is found by Name in the device's own Modes rather than taken from
                    // the clone, so the device keeps referring to its own mode objects. An unknown
                    // name gives null.
                    _device.DCSettings.SelectedMode = dcSettings.SelectedMode != null ?
                        _device.DCSettings.Modes.FirstOrDefault(m => m.Name == dcSettings.SelectedMode.Name) : null;
                }
                ForceClose(false);
            }
            catch (System.Exception ex)
            {
                ShowErrorTooltipFor(this, ex.Message, PlacementMode.Bottom);
            }
        }

        protected override void OnEnterPressed(KeyEventArgs e)
        {
            ApplyAndClose();
            e.Handled = true;
        }

        public override IInputElement FocusTarget
        {
            get { return null; }
        }
    }
}
