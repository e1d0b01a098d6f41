namespace Jalvador.PlugIns.RoboTool
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.ComponentModel;
    using Jalvador.SharedLibrary;

    using Pelrorix.Windows.Controls;
    using Jalvador.PlugIns.RoboTool.Properties;

    /// <summary>
    /// View-model for a robot settings dialog.
    /// </summary>
    internal class RobotVM : BaseVM
    {
        #region Model
        /// <summary>
        /// The Robot for which we manager the IO.
        /// </summary>
        public RobotDef Robot { get; private set; }
        #endregion

        /// <summary>
        /// Gets a collection representing the IO settings for each Axis in this Robot.
        /// </summary>
        public IEnumerable<AxisVM> Axes { get { return this.Children.OfType<AxisVM>(); } }

        /// <summary>
        /// Gets a collection representing the IO settings for the axes that link
        /// directly to physical IO.
        /// </summary>
        public IEnumerable<AxisVM> RealAxes { get { return this.Axes.Where(x => x.IsRealAxis); } }

        /// <summary>
        /// Gets the name of a calibration preset supported by this robot.
        /// </summary>
        public string SupportedCalibration { get; private set; }

        /// <summary>
        /// Gets the name of a drive setup preset supported by this robot.
        /// </summary>
        public string SupportedDriveSetup { get; private set; }

        #region Construction
        /// <summary>
        /// Initializes a new instance of the RobotVM class.
        /// </summary>
        /// <param name="r">The RobotDef to manager.</param>
        /// <param name="parent">The Parent view-model.</param>
        public RobotVM(RobotDef r, BaseVM parent)
            : base(parent)
        {
            this.Robot = r;
            // Without a matching preset, both supported names stay null, and no Drives page is
            // added below.
            var preset = parent.Root.GetRobotPreset(r.RefModelName);
            if (preset != null)
            {
                SupportedCalibration = preset.GetValue("Calibration");
                SupportedDriveSetup = preset.GetValue("DriveSetup");

            }
            //
            // Implement the children.
            //
            if (RobotStaticData.IsKnownRobotType(r.RobotType))
            {
                Children.Add(new MovementSettingsVM(r, this));
                foreach (var axis in r.Axes)
                {
                    Children.Add(new AxisVM(axis, this));
                }
                var physVMFactory = RobotStaticData.GetPhysicalSettingsVMFactory(r.RobotType);
                if (physVMFactory != null)
                {
                    // The physical settings page is inserted at the front, so it comes before the
                    // movement and axis pages.
                    Children.Insert(0, physVMFactory(this));
                }
                Children.Add(new RobotIO_VM(r, this));
                
                // The drives page appears only when the preset names a drive setup.
                if (this.SupportedDriveSetup != null)
                {
                    Children.Add(new Drives_VM(r, this));
                }
            }
            else
            {
                // When the robot can't be programmerd, all we can do is let
                // the user edit the name.
                Children.Add(r);
            }
        }
        #endregion

        public bool AskToCalibrate(UIElement placement)
        {
            bool recallRobot = false;
            Window my = Window.GetWindow(placement);
            // content is filled in inside the dialog's initialiser callback and is read after Show
            // returns.
            ActionAskCalibrate content = null;
            MPMessageBox.Show(my, init =>
            {
                init.button = TaskDialogButton.OK | TaskDialogButton.Cancel;
                init.defaultResult = TaskDialogResult.Cancel;
                init.header = Localizable.StrRobotCalibrationData;
                init.outlook = MPMessageBox.Outlook.Warning;
                content = new ActionAskCalibrate(init.dlg.TaskDialogWindow);
                init.content = content;
            });
            // Both Cancel and Skip mean "do not calibrate"; any other choice returns true.
            if (content.Action != ActionAskCalibrate.CalibrateAction.Cancel
                && content.Action != ActionAskCalibrate.CalibrateAction.Skip)
            {
                recallRobot = true;
            }
            return recallRobot;
        }

        public void CalibrateRobot(object cancelBtnContent = null)
        {

            var dlg = new CalibrationWindow(this);
            // A null argument leaves the dialog's own cancel button content in place.
            if (cancelBtnContent != null)
            {
                dlg.CancelBtnContent = cancelBtnContent;
            }
            MPSingletons.MainWindow.ShowChildDialog(null, dlg,
                true, Jalvador.Themes.WindowLocation.Center);
        }
    }
}
