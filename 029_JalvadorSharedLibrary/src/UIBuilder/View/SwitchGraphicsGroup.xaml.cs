/*
 * Hosts a group of switch graphics under a header text, which bindings can follow through
 * PropertyChanged.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Jalvador.SharedLibrary.UIBuilder.View
{
    /// <summary>
    /// Interaction logic for SwitchGraphicsGroup.xaml
    /// </summary>
    public partial class SwitchGraphicsGroup
        : UserControl, INotifyPropertyChanged
    {
        #region Constructor(s)

        public SwitchGraphicsGroup()
        {
            InitializeComponent();
        }
        #endregion

        #region Public methods
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, here GraphicsHeader.
        /// </summary>
        protected virtual void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public string GraphicsHeader
        {
            get => _graphicsHeader;
            set
            {
                // Compares string values, so setting an equal string, or null over null, raises no
                // notification.
                if (_graphicsHeader != value)
                {
                    _graphicsHeader = value;
                    NotifyPropertyChanged();
                }
            }
        }
        #endregion

        #region Fields
        private string _graphicsHeader;
        #endregion
    }
}
