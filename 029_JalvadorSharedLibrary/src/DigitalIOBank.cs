using System;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.IOSPACE;
using static Jalvador.SharedLibrary.IOConfigControl;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// A bank of digital lines as the view shows it, and whether the user shows or merges it.
    /// </summary>
    public class DigitalIOBank : NotifyPropertyChangedBase, IBankWithVisibility
    {
        private bool _isVisible = true;
        private bool _isMerged;

        public int Index { get; private set; }
        public int StartLine { get; private set; }
        public int EndLine { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyPropertyChanged("IsVisible");
                }
            }
        }

        public bool IsMerged
        {
            get { return _isMerged; }
            set
            {
                if (_isMerged != value)
                {
                    _isMerged = value;
                    NotifyPropertyChanged("IsMerged");
                }
            }
        }

        public DigitalIOContext IOContext { get; private set; }
        public Bank HwBank { get; private set; }
        public string HwDescription { get; private set; }
        public string DeviceName { get; private set; }
        public bool IsInput { get; private set; }
        public DigitalIOLine[] Lines { get; private set; }

        public DigitalIOBank(DigitalIOContext context, Bank hwBank, bool isInput, DigitalIOLine[] lines, string deviceName)
        {
            IOContext = context;
            HwBank = hwBank;
            HwDescription = hwBank.ToString(true);
            IsInput = isInput;
            // The bank is numbered by its first line; without lines all numbers are 0.
            var hasLine = lines != null && lines.Length > 0;
            Lines = lines;
            StartLine = Index = hasLine ? lines[0].Index : 0;
            EndLine = hasLine ? lines[lines.Length - 1].Index : 0;
            DeviceName = deviceName;
        }
    }
}
