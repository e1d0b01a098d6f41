using System;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One digital line of the view: its controller line and its last read state.
    /// </summary>
    public class DigitalIOLine : NotifyPropertyChangedBase
    {
        public DigitalIOContext IOContext { get; private set; }
        private bool _state;

        public int Index
        {
            get;
            private set;
        }

        public IIOLine IOLine
        {
            get;
            private set;
        }

        /// <summary>
        /// On (true) or off, as last read from the controller.
        /// </summary>
        public bool State
        {
            get { return _state; }
            set
            {
                if (_state == value) return;
                _state = value;
                NotifyPropertyChanged("State");
            }
        }

        public DigitalIOLine(DigitalIOContext context, IIOLine ioLine)
        {
            IOContext = context;
            IOLine = ioLine;
            Index = IOLine.Index;
        }
    }
}
