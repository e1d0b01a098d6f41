/*
 * Popup titled with the device's product name whose XAML binds directly to the device, with no
 * working copy to commit. ApplyAndClose therefore only closes, and reports any exception as a
 * tooltip below the popup. Pressing Enter takes the same path and is marked handled.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class ModulesEditorPopup : EditorPopup
    {
        public ModulesEditorPopup(Device device)
        {
            DataContext = device;
            Title = device.ProductName;

            SetDefaultLockedState(true, true);
            InitializeComponent();
        }

        public override void ApplyAndClose()
        {
            try
            {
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
