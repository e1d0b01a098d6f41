/*
 * Popup that lists a device's axes and lets the user add or remove them. Add and remove go
 * straight to the device's resource manager, so there is nothing left to commit when the popup
 * closes. The popup is its own binding source and exposes the device's axes. The XAML list
 * `__list` and an integer editor call the handlers below.
 */
using Jalvador.BaseLib;
using Jalvador.EtherCATLib.Models;
using Jalvador.EtherCATLib.Models.EniWrapper;
using Jalvador.PlugIns.ModuleEtherCAT.Properties;
using Jalvador.SharedLibrary;

using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Jalvador.PlugIns.ModuleEtherCAT.NewStack
{
    public partial class AxesConfigPopup : EditorPopup
    {
        Device _device;
        public AxesConfigPopup(Device device)
        {
            _device = device;

            Title = string.Format(Localizable.Str_0_Axes, device.ProductName);

            // DataContext is set before InitializeComponent, so the XAML bindings resolve against
            // this popup from the start.
            DataContext = this;
            SetDefaultLockedState(true, true);
            InitializeComponent();
        }

        /// <summary>
        /// Read from the device each time it is accessed; this class keeps no list of its own.
        /// </summary>
        public IEnumerable<Axis> Axes { get { return _device.Axes; } }

        public override void ApplyAndClose()
        {
            try
            {
                // There is no working copy to apply, so closing is all that remains. An exception
                // shows an error tooltip below the popup and leaves it open.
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
            // Marked handled so the Enter key goes no further once the popup has acted on it.
            e.Handled = true;
        }

        public override IInputElement FocusTarget
        {
            get { return null; }
        }

        private void OnRemoveClick(object sender, RoutedEventArgs e)
        {
            // The clicked element's DataContext is the Axis row it belongs to; a click on anything
            // else is ignored.
            var axis = (sender as FrameworkElement)?.DataContext as Axis;
            if(axis != null)
            {
                _device.ResourceManager.DeleteAxis(axis, _device);
            }
        }

        private void OnAddClick(object sender, RoutedEventArgs e)
        {
            var axis = _device.ResourceManager.AddAxis(-1, _device.ControlMode, _device);
            // The new axis is selected in the list so the user sees it at once.
            __list.SelectedItem = axis;
        }

        private bool InPlaceIntEditorControl_VerifyValue(object sender, int value, ref string errorString)
        {
            // Rejects negative axis numbers with a localized message; zero and positive values
            // pass.
            if (value < 0)
            {
                errorString = Localizable.StrNegativeAxisNumberIsNotAllowed_;
                return false;
            }
            return true;
        }
    }
}
