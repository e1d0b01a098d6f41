/*
 * Holds the display state of one analogue I/O bank. Its descriptive values are copied from the
 * hardware Bank and the line array once, in the constructor, and are not changed afterwards.
 * IsVisible and IsMerged can change, and each raises a property-change notification only when its
 * value actually changes.
 */
using System;
using static Jalvador.SharedLibrary.IOConfigControl;
using Jalvador.BaseLib;
using static Jalvador.CommunicationsLibrary.IOSPACE;

namespace Jalvador.SharedLibrary
{
    public class AnalogueIOBankInfo : NotifyPropertyChangedBase, IBankWithVisibility
    {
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


        public AnalogIOContext IOContext { get; private set; }

        public Bank HwBank { get; private set; }
        public string HwDescription { get; private set; }
        public string DeviceName { get; private set; }
        public bool IsInput { get; private set; }
        public Direction Direction{ get; private set; }
        public bool IsVirtual { get; private set; }
        public AnalogueIOLine[] Lines { get; private set; }

        private bool _isVisible = true;
        public AnalogueIOBankInfo(AnalogIOContext context, Bank hwBank, bool isInput, AnalogueIOLine[] lines, string deviceName)
        {
            IOContext = context;
            HwBank = hwBank;
            HwDescription = hwBank.ToString(true);
            IsInput = isInput;
            Direction = hwBank.direction;
            // A bank with no hardware attached (Hardware.None) is flagged as virtual.
            IsVirtual = hwBank.hardware == Hardware.None;
            var hasLine = lines != null && lines.Length > 0;
            Lines = lines;
            // Index and StartLine both take the first line's Index, and EndLine takes the last
            // line's, so the range is only meaningful when the array is ordered by index. A null
            // or empty array gives 0 for all three.
            StartLine = Index = hasLine ? lines[0].Index : 0;
            EndLine = hasLine ? lines[lines.Length - 1].Index : 0;
            DeviceName = deviceName;
        }

        /// <summary>
        /// MemberwiseClone makes a shallow copy: the clone shares the same Lines array and
        /// IOContext, while its IsVisible and IsMerged can then be changed on their own.
        /// </summary>
        public AnalogueIOBankInfo Clone()
        {
            return (AnalogueIOBankInfo)this.MemberwiseClone();
        }
    }

}
