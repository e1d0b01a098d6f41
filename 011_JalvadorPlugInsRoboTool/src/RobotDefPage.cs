using System.ComponentModel;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.RoboTool
{
    /// <summary>
    /// Base of the robot settings, physical settings and calibration pages. The pages' styles name
    /// the error support handlers (ElementGotKeyboardFocus, ...) that PageWithErrorSupport has;
    /// the page shows one robot and tells bindings when its properties change.
    /// </summary>
    internal class RobotDefPage : PageWithErrorSupport, INotifyPropertyChanged
    {
        private RobotDef _robot;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The robot the page shows; null while none is set.
        /// </summary>
        public RobotDef Robot
        {
            get { return _robot; }
            set
            {
                if (_robot != value)
                {
                    _robot = value;
                    NotifyPropertyChanged("Robot");
                }
            }
        }

        protected void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
