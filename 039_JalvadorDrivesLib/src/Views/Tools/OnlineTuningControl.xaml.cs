/*
 * User control that hosts a tool made by a factory, which is given the control itself; the tool is
 * exposed through Tool and used as the DataContext.
 */
using System;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Tools
{
    /// <summary>
    /// Interaction logic for OnlineTuningControl.xaml
    /// </summary>
    public partial class OnlineTuningControl : System.Windows.Controls.UserControl, IToolControl, IHelp
    {
        private ITool _tool;
        public ITool Tool { get { return _tool; } }
        public System.Windows.IInputElement DefaultFocusedElement => __view;

        public string HelpKeyword
        {
            get
            {
                return "MotionPerfect/EtherCAT_Device_Info";
            }
        }

        public OnlineTuningControl(Func<OnlineTuningControl, ITool> toolCreator)
        {
            // Set before InitializeComponent, so bindings created from the XAML already see the
            // tool.
            DataContext = _tool = toolCreator(this);
            InitializeComponent();
        }
    }
}
