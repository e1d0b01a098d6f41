using System;
using System.Windows;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.HMIDesigner.Modbus
{
    /// <summary>
    /// View model for item info data member of object of class <see cref="HmiModbusModelVM"/>.
    /// </summary>
    public class InsertInfo : NotifyPropertyChangedBase
    {
        /// <summary>
        /// Index of device in <see cref="HmiModbusModelVM.Devices"/> were a new device can be inserted.
        /// </summary>
        public int InsertPos {
            get { return _insertPos; }
            set {
                if (_insertPos != value) {
                    _insertPos = value;
                    NotifyPropertyChanged(nameof(InsertPos));
                }
            }
        }
        /// <summary>
        /// -1 means there is no insert position yet.
        /// </summary>
        private int _insertPos = -1;

        /// <summary>
        /// Visibility of insert button.
        /// </summary>
        public Visibility InsertButtonVisibility {
            get { return _insertButtonVisibility; }
            set {
                if (_insertButtonVisibility != value) {
                    _insertButtonVisibility = value;
                    NotifyPropertyChanged(nameof(InsertButtonVisibility));
                }
            }
        }
        /// <summary>
        /// The insert button starts hidden until something sets this to visible.
        /// </summary>
        private Visibility _insertButtonVisibility = Visibility.Collapsed;
    }

}
