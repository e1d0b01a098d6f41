/*
 * Base user control for device list views. A click-style handler takes the device from the
 * sender's DataContext and lets a virtual hook veto the action. It then queues the opening of the
 * device's tool window on the dispatcher, wrapped in the main window's try/catch runner, so it
 * runs after the current selection handling. It also shows a prohibited-icon tooltip below an
 * element and exposes TransformToVisual through IView.
 */
using Jalvador.SharedLibrary.Themes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Jalvador.SharedLibrary
{
    public class IntelligentDevicesListViewBase : UserControl, IModuleListView, IView
    {
        public void OpenDeviceToolWindow(object sender, System.EventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;

            if (fe == null)
            {
                return;
            }

            var device = fe.DataContext as IIntelligentDevice;

            if (device == null)
            {
                return;
            }

            // Subclasses override BeforeOpenDeviceToolWindow and return false to cancel; the base
            // version allows every device.
            if (BeforeOpenDeviceToolWindow(device, fe) == true)
            {
                this.Dispatcher.BeginInvoke(new Action(
                    () =>
                    {
                        // Open the tool window after a 'possibly complicated' command
                        // during object selection has finished.
                        MPSingletons.MainWindow.RunTryCatchBlock(new Action(
                            () =>
                            {
                                device.OpenToolWindow(fe);
                            }));
                    }));
            }
        }

        public virtual bool BeforeOpenDeviceToolWindow(IIntelligentDevice device, FrameworkElement frameworkElement)
        {
            return true;
        }

        protected static void ShowTooltipMessage(UIElement target, object content)
        {
            TooltipPopup tooltip = new TooltipPopup();
            tooltip.Show(target, PlacementMode.Bottom, new IconAndMessage(IconSet.ProhibitedIcon24, content));
        }

        #region IView Members
        /// <summary>
        /// Explicit IView implementation that forwards to the TransformToVisual the control
        /// inherits from Visual.
        /// </summary>
        GeneralTransform IView.TransformToVisual(Visual visual)
        {
            return TransformToVisual(visual);
        }

        #endregion
    }
}
