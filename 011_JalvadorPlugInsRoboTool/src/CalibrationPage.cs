/*
 * Calibration editing page for a robot. When its DataContext becomes a robot view model, a
 * subclass-supplied calibration model is built, holding one editable copy per real axis. Edits
 * stay in these copies until the Apply command pushes them back into the axis view models, model
 * first and then each axis. A second command reads each axis's ENCODER value from the controller
 * in a worker operation and writes it into the home-position copies, which marks them modified and
 * so lets Apply run.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    internal partial class CalibrationPage : RobotDefPage
    {
        #region Submodels
        internal abstract class CalibrationVM_Base : BaseVM
        {
            private bool _isModified;

            public override bool IsModified
            {
                get { return _isModified; }
                set
                {
                    if (_isModified != value)
                    {
                        _isModified = value;
                        NotifyPropertyChanged("IsModified");
                    }
                }
            }

            internal abstract void ApplyData();

            public RobotVM TargetRobotVM { get; private set; }
            public CalibrationVM_Base(RobotVM r)
                : base(null)
            {
                this.TargetRobotVM = r;
                // Axes is left null when the robot view model has no Robot.
                if (r.Robot != null)
                {
                    var axes = new System.Collections.Generic.List<AxisCalibrationVM>(6);
                    foreach (var item in r.Axes)
                    {
                        // Only real axes get a calibration copy, so Axes can be shorter than the
                        // robot's axis list.
                        if (item.IsRealAxis)
                        {
                            axes.Add(new AxisCalibrationVM(item, this));
                        }
                    }
                    Axes = axes;
                }
            }

            public System.Collections.Generic.List<AxisCalibrationVM> Axes { get; private set; }

            internal override string getError(string columnName)
            {
                var errVal = base.getError(columnName);
                // The first non-empty message wins: the model's own error, else the first axis in
                // list order that reports one for the same column name.
                if (string.IsNullOrEmpty(errVal))
                {
                    foreach (var axis in Axes)
                    {
                        errVal = axis.getError(columnName);
                        if (!string.IsNullOrEmpty(errVal)) { break; }
                    }
                }
                return errVal;
            }



        }

        public class AxisCalibrationVM : BaseVM
        {
            private ValueField_L _gearRatioMultiplier;
            private ValueField_L_NonZero _gearRatioDivider;
            private ValueField_L _homePosition;

            public int Index { get; private set; }

            /// <summary>
            /// Each setter acts only when the text differs, then marks this copy modified and
            /// notifies; the string goes into the field object, which holds the value ApplyData
            /// later sends.
            /// </summary>
            public string GearRatioMultiplier { get { return _gearRatioMultiplier.ValueAsString; } set { if (value != _gearRatioMultiplier.ValueAsString) { _gearRatioMultiplier.ValueAsString = value; IsModified = true; NotifyPropertyChanged("GearRatioMultiplier"); } } }
            public string GearRatioDivider { get { return _gearRatioDivider.ValueAsString; } set { if (value != _gearRatioDivider.ValueAsString) { _gearRatioDivider.ValueAsString = value; IsModified = true; NotifyPropertyChanged("GearRatioDivider"); } } }
            public string HomePosition { get { return _homePosition.ValueAsString; } set { if (value != _homePosition.ValueAsString) { _homePosition.ValueAsString = value; IsModified = true; NotifyPropertyChanged("HomePosition"); } } }
            public AxisVM TargetAxisVM { get; private set; }

            public AxisCalibrationVM(AxisVM taregtAxis, BaseVM parent)
                : base(parent)
            {
                this.TargetAxisVM = taregtAxis;
                // The home position is cloned and the gear ratio parts are placed in freshly
                // created fields, so edits here leave the axis untouched until ApplyData.
                _homePosition = (taregtAxis.Axis.HomePosition.Clone()) as ValueField_L;
                _gearRatioMultiplier = AxisVM.CreateGearRatioMultiplierField(); _gearRatioMultiplier.Value = taregtAxis.Axis.GearRatio.Multiplier;
                _gearRatioDivider = AxisVM.CreateGearRatioDividerField(); _gearRatioDivider.Value = taregtAxis.Axis.GearRatio.Divider;

                // Each field is stored under the name of the property that exposes it.
                _nameMap["HomePosition"] = _homePosition;
                _nameMap["GearRatioDivider"] = _gearRatioDivider;
                _nameMap["GearRatioMultiplier"] = _gearRatioMultiplier;

            }

            public void ApplyData()
            {
                // Values are passed as strings through the axis view model's own setters.
                TargetAxisVM.HomePosition = _homePosition.ValueAsString;
                TargetAxisVM.GearRatioMultiplier = _gearRatioMultiplier.ValueAsString;
                TargetAxisVM.GearRatioDivider = _gearRatioDivider.ValueAsString;
            }


        }

        #endregion

        private CalibrationVM_Base _model;

        public CalibrationVM_Base Model
        {
            get { return _model; }
            set { this._model = value; NotifyPropertyChanged("Model"); }
        }
        /// <summary>
        /// Each calibration page supplies the view model for the robot type it handles (the
        /// markup's base page itself has none).
        /// </summary>
        protected virtual CalibrationVM_Base CalibrationVMFactory(RobotVM r)
        {
            return null;
        }

        public CalibrationPage()
        {
            this.DataContextChanged += (s, e) =>
            {
                // Any other DataContext type is ignored; a RobotVM without a Robot sets Robot to
                // null but leaves Model as it was.
                var x = this.DataContext as RobotVM;
                if (x != null)
                {
                    var r = x.Robot;
                    if (r != null)
                    {
                        Model = CalibrationVMFactory(x);
                    }
                    Robot = r;
                }


            };

            this.CommandBindings.Add(new CommandBinding(StaticCommands.Cmd_Apply, Cmd_Apply_Execute, Cmd_Apply_CanExecute));
            this.CommandBindings.Add(new CommandBinding(StaticCommands.Cmd_CalibrationHomeposFromEncoders, Cmd_CalibrationHomeposFromEncoders_Execute, Cmd_CalibrationHomeposFromEncoders_CanExecute));
        }

        public void Cmd_Apply_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Handled with routing stopped, so Apply is enabled only when a model exists, has no
            // error and has changes; no outer binding is consulted.
            e.CanExecute = this.Model != null && !this.Model.HasError && this.Model.IsModified;
            e.ContinueRouting = false;
            e.Handled = true;
        }
        public void Cmd_Apply_Execute(object sender, ExecutedRoutedEventArgs e)
        {

            if (this.Robot != null)
            {
                // The model-level data is applied before the per-axis values.
                Model.ApplyData();
                foreach (var axis in Model.Axes)
                {
                    axis.ApplyData();
                }
            }
        }

        #region HOMEPOS from encoders
        private void Cmd_CalibrationHomeposFromEncoders_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = this.Robot != null;
            e.ContinueRouting = false;
            e.Handled = true;
        }

        private void Cmd_CalibrationHomeposFromEncoders_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            if (this.Robot == null)
            { return; }
            // One slot per axis copy, filled in Axes order; slots for axes not reached stay null.
            var homepos = new Tuple<AxisCalibrationVM, string>[Model.Axes.Count];

            try
            {
                Jalvador.SharedLibrary.CancelableOperation.ExecuteInThread(oc =>
                {
                    var c = MPSingletons.Controller.CommandQueue;
                    string value;
                    int index = 0;

                    foreach (var item in Model.Axes)
                    {
                        // A failed read ends the loop by throwing the operation context's error
                        // text, so later axes are not read.
                        if (!AxisManipulate.ExecuteGet(c, "ENCODER", item.TargetAxisVM.MCAxis, out value, oc))
                        {
                            throw new ApplicationException(oc.Error.ErrorString);
                        }
                        homepos[index++] = new Tuple<AxisCalibrationVM, string>(item, value);
                    }

                }, new SimpleCommunicationsContext(), 500);
            }
            catch (Exception ex)
            {
                // A cancel returns without touching any home position; any other failure is caught
                // here, and the values read before it are still applied below.
                if (ex.IsCancel())
                { return; }
            }

            for (int i = 0; i < homepos.Length; i++)
            {
                if (homepos[i] == null)
                { continue; }
                // Going through the HomePosition setter marks the copy modified and notifies the
                // view.
                homepos[i].Item1.HomePosition = homepos[i].Item2;
            }

        }
        #endregion

    }
}
