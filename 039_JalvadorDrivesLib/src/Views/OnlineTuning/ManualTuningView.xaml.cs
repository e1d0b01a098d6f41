/*
 * Handles manual-tuning settings and pushes their changes to the model in batches. Handlers for
 * tuning mode, gain switching, feedforward methods and vibration suppression each add a flag to a
 * pending mask. The first flag added to an empty mask schedules one save at ApplicationIdle
 * priority, so changes made in the same burst are written by a single SaveSettings call with their
 * combined flags. Other handlers start inertia detection, reset the drive after a confirmation,
 * and toggle diagram auto-shrinking. On load, a button from the view's resources is placed in the
 * adorner layer of the scroll viewer's content presenter, so it draws over the scrolled content.
 */
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public partial class ManualTuningView : TuningBaseView
    {
        /// <summary>
        /// Its enabled state comes from OnResetDriveCanExecute and its action from
        /// OnResetDriveExecute.
        /// </summary>
        public static readonly RoutedCommand Cmd_ResetDrive =
            new RoutedUICommand(Localizable.StrResetDrive, "Cmd_ResetDrive", typeof(ManualTuningView));

        /// <summary>
        /// Null when the DataContext is not a ManualTuning; OnResetDriveCanExecute is the only
        /// handler here that tests for that.
        /// </summary>
        private ManualTuning? Context => DataContext as ManualTuning;
        /// <summary>
        /// Holds the flags changed since the last save. It is non-None exactly while a
        /// DelayedWriteSetting call is queued and has not yet run.
        /// </summary>
        private ManualTuning.ManualTuneSetting _delayedSettingWriteMask = ManualTuning.ManualTuneSetting.None;

        public ManualTuningView()
        {
            InitializeComponent();
        }

        private void BtnInertiaDetect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Context.DetectInertia();
            }
            catch (Exception exp)
            {
                // A failure to start detection is reported to the user instead of propagating out
                // of the click handler.
                MPErrorReport.ReportError(this, Localizable.StrCanNotStartInertiaDetection, exp);
            }
        }

        private void OnManualTuningModeChanged(object sender, DataTransferEventArgs e)
        {
            // Marking the event handled stops this data-transfer notification from travelling
            // further up the tree.
            e.Handled = true;
            OnDataChanged(ManualTuning.ManualTuneSetting.TuneMode);
        }

        /// <summary>
        /// Two overloads share this name: this one takes RoutedEventArgs and marks the event
        /// handled, while the DataTransferEventArgs one below does not.
        /// </summary>
        private void OnGainSwitchModeChanged(object sender, RoutedEventArgs e)
        {
            e.Handled = true;
            OnDataChanged(ManualTuning.ManualTuneSetting.GainSwitchMode);
        }

        private void OnlineVibrationSuppressionChanged(object sender, DataTransferEventArgs e)
        {
            e.Handled = true;
            // Vibration-suppression changes queue every setting group rather than a single flag.
            OnDataChanged(ManualTuning.ManualTuneSetting.All);
        }

        /// <summary>
        /// All change handlers funnel through here into the batching in WriteSetting.
        /// </summary>
        private void OnDataChanged(ManualTuning.ManualTuneSetting settings)
        {
            WriteSetting(settings);
        }

        private void DelayedWriteSetting()
        {
            try
            {
                // The mask is cleared before the save, so later changes queue a new write even
                // after a failure.
                var mask = _delayedSettingWriteMask;
                _delayedSettingWriteMask = ManualTuning.ManualTuneSetting.None;
                Context.SaveSettings(mask);
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(this, Localizable.StrSetupOneParameterAutoTuningFailed, exp);
            }
        }

        /// <summary>
        /// Example: with the mask at None, a TuneMode change finds no pending save, sets the mask
        /// to TuneMode and queues one call. A GainSwitchMode change before idle finds one pending,
        /// so the mask becomes TuneMode|GainSwitchMode and nothing new is queued. The single queued
        /// save then writes both.
        /// </summary>
        private void WriteSetting(ManualTuning.ManualTuneSetting setting)
        {
            var existed = _delayedSettingWriteMask != ManualTuning.ManualTuneSetting.None;
            _delayedSettingWriteMask |= setting;
            if (!existed)
            {
                // ApplicationIdle lets pending input and layout work finish first, so several
                // quick edits coalesce into one write.
                Dispatcher.BeginInvoke(new Action(DelayedWriteSetting),
                    System.Windows.Threading.DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnTorqueFeedforwardMethodChanged(object sender, DataTransferEventArgs e)
        {
            // The restart state is updated at once, while the settings themselves are written
            // later, at idle.
            Context.UpdateNeedRestartState();
            OnDataChanged(ManualTuning.ManualTuneSetting.ApplicationFunctionSelections);
        }

        private void OnSpeedFeedforwardMethodsChanged(object sender, DataTransferEventArgs e)
        {
            // Same order as for torque feedforward: the restart state is updated first, then the
            // selection is queued for the idle-time save.
            Context.UpdateNeedRestartState();
            OnDataChanged(ManualTuning.ManualTuneSetting.ApplicationFunctionSelections);
        }

        private void OnGainSwitchChanged(object sender, DataTransferEventArgs e)
        {
            OnDataChanged(ManualTuning.ManualTuneSetting.GainSwitchMode);
        }

        private void OnGainSwitchModeChanged(object sender, DataTransferEventArgs e)
        {
            OnDataChanged(ManualTuning.ManualTuneSetting.GainSwitchMode);
        }

        private void OnResetDriveExecute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                // Only an explicit OK continues; Cancel or closing the dialog returns without
                // resetting.
                if (MPMessageBox.Show(MPMessageBox.Outlook.Outlook2007Blue,
                    Window.GetWindow(this),
                    Localizable.TitleResetDrive,
                    Localizable.StrSoftwareRestartWarning,
                    TaskDialogButton.Cancel | TaskDialogButton.OK,
                    TaskDialogResult.OK,
                    true) != TaskDialogResult.OK)
                {
                    return;
                }

                Context.ResetDrive();
            }
            catch (Exception exp)
            {
                // Exceptions that IsCancel recognises are dropped silently; every other failure is
                // reported.
                if (!exp.IsCancel())
                {
                    MPErrorReport.ReportError(sender, Localizable.StrResetDriveFailed, exp);
                }
            }
        }

        private void OnResetDriveCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Disabled when there is no context; marking the event handled keeps outer bindings
            // from deciding instead.
            e.CanExecute = Context != null && Context.CanResetDrive;
            e.Handled = true;
        }

        private void SizeButton_Clicked(object sender, RoutedEventArgs e)
        {
            var context = Context;
            // Flips the model's auto-shrink flag each time the button is clicked.
            context.AutoShrinkDiagrams = !context.AutoShrinkDiagrams;
        }

        private void TuningBaseView_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, for example after the view is re-parented, so
            // AddAdornerForAutoFixImage checks for an existing adorner before adding one.
            AddAdornerForAutoFixImage();
        }

        private void AddAdornerForAutoFixImage()
        {
            // The view's root content is used as a Grid, and the first ScrollViewer beneath it is
            // searched for.
            var grid = Content as Grid;

            var scrollViewer = grid.FindVisualChildByType<ScrollViewer>(false);
            if (scrollViewer == null)
            {
                return;
            }

            // PART_ScrollContentPresenter is the name ScrollViewer templates give their content
            // presenter.
            var scrollContentPresenter =
                scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer) as
                    ScrollContentPresenter;
            // AdornerLayer is null when no adorner decorator exists above the presenter, and then
            // nothing can be added.
            if (scrollContentPresenter == null || scrollContentPresenter.AdornerLayer == null)
            {
                return;
            }

            var existedAdorners = scrollContentPresenter.AdornerLayer.GetAdorners(scrollContentPresenter);
            // Any adorner already on the presenter means the button was added on an earlier load.
            if (existedAdorners != null && existedAdorners.Length > 0)
            {
                return;
            }

            // The same resource instance is reused each time, and an element can have only one
            // visual parent, which the check above protects.
            var button = Resources["fixedSizeButton"] as Button;
            scrollContentPresenter.AdornerLayer.Add(new AdornerContainer(scrollContentPresenter) {Child = button});
        }

        /// <summary>
        /// An adorner that hosts one arbitrary element and arranges it over the whole adorned area.
        /// </summary>
        internal class AdornerContainer : Adorner
        {
            private UIElement child;

            public AdornerContainer(UIElement adornedElement)
                : base(adornedElement) { }

            protected override int VisualChildrenCount
            {
                get { return 1; }
            }

            protected override Visual GetVisualChild(int index)
            {
                if (index == 0 && child != null)
                {
                    return child;
                }

                return base.GetVisualChild(index);
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                if (child != null)
                {
                    // The child is given the full adorned size, so its own alignment settings
                    // decide where it appears.
                    child.Arrange(new Rect(finalSize));
                }

                return finalSize;
            }

            public UIElement Child
            {
                get { return child; }
                set
                {
                    // AddVisualChild links the element into this adorner's visual tree so that it
                    // renders and receives input.
                    AddVisualChild(value);
                    child = value;
                }
            }
        }
    }
}
