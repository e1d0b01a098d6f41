/*
 * User control that shows a group of switch graphics under a header string, and raises
 * PropertyChanged when the header changes so bindings to it refresh.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Jalvador.DrivesLib.Views.BasicSetup
{
    public partial class SwitchGraphicsGroup : UserControl, INotifyPropertyChanged
    {
        private string _graphicsHeader;

        public SwitchGraphicsGroup()
        {
            InitializeComponent();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string GraphicsHeader
        {
            get => _graphicsHeader;
            set
            {
                // Assigning the same header again changes nothing and raises no notification.
                if (_graphicsHeader != value)
                {
                    _graphicsHeader = value;
                    NotifyPropertyChanged();
                }
            }
        }
    }
}
