/*
 * Holds the state that the FPGA programming wizard's pages share, and each page reaches it through
 * the wizard's DataContext. It carries the controller, a separate ControllerConnection with its
 * ReconnectHelper, the main window, the chosen image, the list of images and the programming error
 * text. HasReconnected, FPGAProgramError and SelectedImage raise change notifications only when
 * the new value differs from the old one. FPGAProgrammed is derived from the error text.
 */
using System.Collections.Generic;

using Interops = Jalvador.CommunicationsLibrary.FPGA_PROGRAM;

using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    public class ProgramFPGAContext : NotifyPropertyChangedBase
    {
        private MainWindow _mw;
        private ControllerConnection _connection;
        private Controller _controller;
        private ReconnectHelper _rh;
        private bool _hasReconnected;
        private string _FPGAProgramError;
        private Interops.FPGAImage_t _selectedImage;
        private IEnumerable<Interops.FPGAImage_t> _versions;

        public MainWindow MainWindow { get { return _mw; } set { _mw = value; } }
        public ControllerConnection Connection { get { return _connection; } set { _connection = value; } }
        public Controller Controller { get { return _controller; } set { _controller = value; } }
        public ReconnectHelper ReconnectHelper { get { return _rh; } set { _rh = value; } }

        public bool HasReconnected
        {
            get { return _hasReconnected; }
            set
            {
                if (value != _hasReconnected)
                {
                    _hasReconnected = value;
                    NotifyPropertyChanged("HasReconnected");
                }
            }
        }

        /// <summary>
        /// No backing field: both null and "" count as success, so the Program page clearing the
        /// error to null makes this true until a failure message is stored.
        /// </summary>
        public bool FPGAProgrammed { get { return string.IsNullOrEmpty(_FPGAProgramError); } }
        public string FPGAProgramError
        {
            get { return _FPGAProgramError; }
            set 
            {
                // Raises FPGAProgrammed as well, because bindings on that property cannot see a
                // change any other way.
                if (_FPGAProgramError != value)
                {
                    _FPGAProgramError = value;
                    NotifyPropertyChanged("FPGAProgramError");
                    NotifyPropertyChanged("FPGAProgrammed");
                }
            }
        }

        public Interops.FPGAImage_t SelectedImage
        {
            get { return _selectedImage; }
            set
            {
                if (_selectedImage != value)
                {
                    _selectedImage = value;
                    NotifyPropertyChanged("SelectedImage");
                }
            }
        }

        public IEnumerable<Interops.FPGAImage_t> Versions
        {
            get { return _versions; }
            set
            {
                // Unlike the other setters, this notifies on every assignment, even when the same
                // sequence is assigned again.
                _versions = value;
                NotifyPropertyChanged("Versions");
            }
        }
    }
}
