/*
 * Runs a one-parameter auto-tuning panel whose servo rigidity is stepped up or down by a routed
 * command with an integer parameter. On each data context change it unsubscribes from the old
 * model, builds a colour interpolator from the new model's rigidity ranges, sets the slider
 * background from it, and listens for ServoRigidity changes to re-announce ServoRigidityColor.
 * Setting changes use a pending-mask scheme: flags are ORed into _delayedSettingWriteMask, and the
 * first flag schedules one SaveSettings at ApplicationIdle priority. Inertia detection saves all
 * settings first, then starts detection even if that save failed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Jalvador.DrivesLib.Models.Tuning;
using Jalvador.DrivesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.OnlineTuning
{
    public partial class OneParameterAutoTuningView : TuningBaseView
    {
        /// <summary>
        /// The parameter is an integer step given as text. A positive step raises rigidity; zero or
        /// a negative step is treated as a decrease.
        /// </summary>
        public static RoutedUICommand Cmd_ChangeServoRigidity = new RoutedUICommand("Cmd_ChangeServoRigidity", "Cmd_ChangeServoRigidity", typeof(OneParameterAutoTuningView));

        /// <summary>
        /// Built in PrepareServoRigidityWarninigColors and read by ServoRigidityColor.
        /// </summary>
        private ColorInterpolator _servoRigidityWarninigColors;
        private OneParameterAutoTuning.AutoTuneSetting _delayedSettingWriteMask = OneParameterAutoTuning.AutoTuneSetting.None;

        private OneParameterAutoTuning Context => DataContext as OneParameterAutoTuning;

        public OneParameterAutoTuningView()
        {
            InitializeComponent();

            DataContextChanged += OneParameterAutoTuningView_DataContextChanged;
        }

        private void OneParameterAutoTuningView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // remove old context property changed handle
            var oldContext = e.OldValue as OneParameterAutoTuning;
            if (oldContext != null)
            {
                // Detaching from the replaced model stops its rigidity changes from driving this
                // view.
                oldContext.PropertyChanged -= OnContextPropertyChanged;
            }

            // dynamically create servoRigidity slider background
            var context = Context;
            if (context != null)
            {
                // The colours are prepared before subscribing, so a rigidity notification always
                // finds an interpolator for the current model.
                PrepareServoRigidityWarninigColors();
                context.PropertyChanged += OnContextPropertyChanged;
            }
        }

        private void PrepareServoRigidityWarninigColors()
        {
            var warningColors = new Dictionary<double, Color>();
            var context = Context;
            // Each range contributes its lower bound. Example: ranges 0–10 green and 10–20 red
            // give the keys 0 green and 10 red, and the last range then adds 20 red.
            // Dictionary.Add throws if two ranges share a start or the last end equals a start.
            foreach (var item in context.ServoRigidityRanges)
            {
                warningColors.Add(item.From, item.RangeColor);
            }

            // set the last range color
            var lastItem = context.ServoRigidityRanges.Last();
            warningColors.Add(lastItem.To, lastItem.RangeColor);

            _servoRigidityWarninigColors = new ColorInterpolator(warningColors);

            // update background of the slider
            SliderBackground = _servoRigidityWarninigColors.CreateBrush();
        }

        private void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only ServoRigidity changes re-raise ServoRigidityColor; other properties are
            // ignored.
            if (e.PropertyName == nameof(OneParameterAutoTuning.ServoRigidity))
            {
                NotifyPropertyChanged(nameof(ServoRigidityColor));
            }
        }

        public Brush ServoRigidityColor
        {
            get
            {
                var context = Context;
                // Each read creates a new brush coloured by interpolating at the current rigidity.
                return (new SolidColorBrush(_servoRigidityWarninigColors.GetColor(context.ServoRigidity)));
            }
        }

        public Brush SliderBackground { get; private set; }

        private void BtnInertiaDetect_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // All settings are saved immediately, outside the delayed mask, so detection runs
                // with current values. A failed save is reported, and detection is still
                // attempted.
                Context?.SaveSettings(OneParameterAutoTuning.AutoTuneSetting.All);
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(this, Localizable.StrSetupOneParameterAutoTuningFailed, exp);
            }
            
            try
            {
                Context.DetectInertia();
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(this, Localizable.StrCanNotStartInertiaDetection, exp);
            }
        }

        private void Cmd_ChangeServoRigidity_CanExecute(object source, CanExecuteRoutedEventArgs e)
        {
            // Without a parameter the direction is unknown, so the command is disabled.
            if (e.Parameter == null)
            {
                e.CanExecute = false;
                return;
            }

            // Example: "1" is enabled only while rigidity is below ServoRigidityMax, and "-1" only
            // while it is above ServoRigidityMin. Text that is not an integer makes Int32.Parse
            // throw.
            if (Int32.Parse(e.Parameter.ToString()!) > 0) // increment servoRigidity
            {
                e.CanExecute = Context != null && Context.ServoRigidity < Context.ServoRigidityMax;
            }
            else // decrement servoRigidity
            {
                e.CanExecute = Context != null && Context.ServoRigidityMin < Context.ServoRigidity;
            }

        }

        private void Cmd_ChangeServoRigidity_Executed(object source, ExecutedRoutedEventArgs e)
        {
            var context = Context;
            var parameter = Int32.Parse(e.Parameter.ToString()!);
            // Example: rigidity 12 with parameter "-1" becomes 11. The min/max limits are enforced
            // only by the CanExecute check.
            context.ServoRigidity += parameter;

            WriteSetting(OneParameterAutoTuning.AutoTuneSetting.ServoRigidity);
        }

        private void OnSettingChanged(object sender, DataTransferEventArgs e)
        {
            // A generic setting change queues every setting group for the next idle save.
            WriteSetting(OneParameterAutoTuning.AutoTuneSetting.All);
        }

        private void OnResponseTypeChanged(object sender, DataTransferEventArgs e)
        {
            WriteSetting(OneParameterAutoTuning.AutoTuneSetting.ResponseType);
        }

        private void DelayedWriteSetting()
        {
            try
            {
                // The mask is cleared before SaveSettings runs, so a failed save does not keep
                // later changes from queuing a new write.
                var mask = _delayedSettingWriteMask;
                _delayedSettingWriteMask = OneParameterAutoTuning.AutoTuneSetting.None;
                // The mask is cleared even when no context is present, so a later change can still
                // schedule a new write.
                Context?.SaveSettings(mask);
            }
            catch (Exception exp)
            {
                MPErrorReport.ReportError(this, Localizable.StrSetupOneParameterAutoTuningFailed, exp);
            }
        }

        private void WriteSetting(OneParameterAutoTuning.AutoTuneSetting setting)
        {
            // This follows the same batching as the manual view: only the change that finds the
            // mask at None queues the idle-time save.
            var existed = _delayedSettingWriteMask != OneParameterAutoTuning.AutoTuneSetting.None;
            _delayedSettingWriteMask |= setting;
            if (!existed)
            {
                Dispatcher.BeginInvoke(new Action(DelayedWriteSetting), DispatcherPriority.ApplicationIdle);
            }
        }

        private void OnRigidityChanged(object sender, DataTransferEventArgs e)
        {
            // Marking the event handled keeps this rigidity transfer from bubbling to outer
            // handlers.
            e.Handled = true;
            WriteSetting(OneParameterAutoTuning.AutoTuneSetting.ServoRigidity);
        }
    }
}
