using System.ComponentModel;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Jalvador.HMIComponents
{
    /// <summary>
    /// The device a design is made for; a new page takes its size from ScreenSize.
    /// </summary>
    public class HMIDesign : INotifyPropertyChanged
    {
        public Size ScreenSize
        {
            get { return _screenSize; }
            set
            {
                if (_screenSize != value)
                {
                    _screenSize = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Whether text boxes on the design's pages behave as in older clients.
        /// </summary>
        public bool LegacyTextBoxMode
        {
            get { return _legacyTextBoxMode; }
            set
            {
                if (_legacyTextBoxMode != value)
                {
                    _legacyTextBoxMode = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Pages made for one screen size fit only a device of that same size.
        /// </summary>
        public bool IsCompatibleTo(Size screenSize)
        {
            return ScreenSize == screenSize;
        }

        public bool IsCompatibleTo(HMIDesign other)
        {
            return other != null && IsCompatibleTo(other.ScreenSize);
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        private Size _screenSize;
        private bool _legacyTextBoxMode;
    }
}
