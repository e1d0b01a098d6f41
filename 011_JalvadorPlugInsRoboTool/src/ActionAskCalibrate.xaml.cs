/*
 * Dialog content that records which calibration choice the user made and closes its parent
 * TaskDialogWindow with a true result for either button; Action keeps its default, Cancel, when
 * neither button is clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Pelrorix.Windows.Controls;

namespace Jalvador.PlugIns.RoboTool
{
    public partial class ActionAskCalibrate : UserControl
    {
        public enum CalibrateAction { Cancel, EnterData, Skip }

        public CalibrateAction Action { get; private set; }

        public ActionAskCalibrate(TaskDialogWindow parentWindow)
        {
            this.DataContext = this;
            InitializeComponent();
            __btnCalibrate.Click += (o, e) => { this.Action = CalibrateAction.EnterData; parentWindow.DialogResult = true; };
            __btnSkip.Click += (o, e) => { this.Action = CalibrateAction.Skip; parentWindow.DialogResult = true; };
        }

    }
}
