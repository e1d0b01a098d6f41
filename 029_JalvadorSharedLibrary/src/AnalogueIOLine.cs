/*
 * Models one analogue I/O line for display. It wraps an IIOLine, derives a full-scale range from
 * the bank's bit width, and exposes the current raw reading both as an integer and as a 0..1
 * fraction for gauges. RawValue is virtual so derived lines can hook into updates. Each change
 * raises notifications for the derived properties that depend on it.
 */
using System;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using static Jalvador.CommunicationsLibrary.SystemVariable;

namespace Jalvador.SharedLibrary
{
    public class AnalogueIOLine : NotifyPropertyChangedBase
    {
        public AnalogIOContext IOContext { get; private set; }
        private int _rawValue;
        private bool _isVisible = true;

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible == value) return;
                _isVisible = value;
                NotifyPropertyChanged("IsVisible");
            }
        }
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

        public bool IsBipolar
        {
            get;
            private set;
        }

        protected readonly int _maxValue;
        protected readonly int _halfMaxValue;

        public bool IsNegative
        {
            get
            {
                return _rawValue < 0;
            }
        }
 
        public double GradientValue
        {
            get
            {
                // Bipolar lines are shifted by half the range before dividing, then the result is
                // clamped to 0..1. With 12 bits (max 4095, half 2048): raw -2048 gives 0, raw 0
                // gives about 0.5 and raw 2047 gives 1. On a unipolar line, raw 1024 gives about
                // 0.25.
                return Math.Min(1, Math.Max(0, IsBipolar ? (double)(_rawValue + _halfMaxValue) / (double)_maxValue : _rawValue / (double)_maxValue));
            }
        }


        public virtual int RawValue
        {
            get { return _rawValue; }
            set
            {
                if (_rawValue != value)
                {
                    var prev = _rawValue;
                    _rawValue = value;
                    NotifyPropertyChanged("RawValue");
                    NotifyPropertyChanged("GradientValue");
                    // IsNegative is re-announced only for bipolar lines, and only when the old and
                    // new values multiply to zero or less, meaning one of them is zero or their
                    // signs differ.
                    if(IsBipolar && prev * value <=0) NotifyPropertyChanged("IsNegative");
                }
            }
        }

        public AnalogueIOLine(AnalogIOContext context, IIOLine ioLine)
        {
            IOContext = context;
            IOLine = ioLine;
            Index = IOLine.Index;

            var analogueInfo = IOLine.Bank.analogueInfo;
            IsBipolar = analogueInfo != null ? analogueInfo.isBipolar : false;
            // Without analogue info the line is treated as unipolar with 12 bits, giving _maxValue
            // 4095 and _halfMaxValue 2048.
            var bits = analogueInfo != null ? analogueInfo.numBits : 12;
            _maxValue = (1 << bits) - 1;
            _halfMaxValue = 1 << (bits-1);
            RawValue = 0;
        }
    }
}
