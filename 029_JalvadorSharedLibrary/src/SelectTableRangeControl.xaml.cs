/*
 * Lets a user pick a contiguous block of RangeSize entries in a table of TableSize entries, either
 * placed automatically or starting at a manual StartAddress. The block is validated against the
 * shared TableRangeHeap singleton. The read-only properties AutoStartAddress, MaxStartAddress and
 * EndAddress get their values only from coerce callbacks, and OnPropertyChanged re-coerces them
 * whenever an input changes. Problems are reported through ErrorString. LastAllocatedStartAddress
 * and LastAllocatedRangeSize expose the last range that passed validation, or -1. Coercing
 * AutoStartAddress queries the heap as a side effect.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    public partial class SelectTableRangeControl
    {
        #region Dependency properties

        private static Type _myType = typeof(SelectTableRangeControl);

        /// <summary>
        /// Defaults to automatic allocation and binds two-way, so the selected mode flows back to
        /// the bound source.
        /// </summary>
        public static readonly DependencyProperty IsAutoRangeProperty = DependencyProperty.Register("IsAutoRange", typeof(bool), _myType,
            new FrameworkPropertyMetadata(BoxedBool.True, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty StartAddressProperty = DependencyProperty.Register("StartAddress", typeof(int), _myType,
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty RangeSizeProperty = DependencyProperty.Register("RangeSize", typeof(int), _myType);

        public static readonly DependencyProperty TableSizeProperty = DependencyProperty.Register("TableSize", typeof(int), _myType);

        /// <summary>
        /// These read-only values are recomputed only when CoerceValue is called on them, which
        /// OnPropertyChanged and CheckRange do.
        /// </summary>
        private static readonly DependencyPropertyKey AutoStartAddressPropertyKey = DependencyProperty.RegisterReadOnly("AutoStartAddress", typeof(int), _myType,
            new FrameworkPropertyMetadata(null, new CoerceValueCallback(AutoStartAddress_CoerceValueCallback)));
        public static readonly DependencyProperty AutoStartAddressProperty = AutoStartAddressPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey MaxStartAddressPropertyKey = DependencyProperty.RegisterReadOnly("MaxStartAddress", typeof(int), _myType,
            new FrameworkPropertyMetadata(null, new CoerceValueCallback(MaxStartAddress_CoerceValueCallback)));
        public static readonly DependencyProperty MaxStartAddressProperty = MaxStartAddressPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey EndAddressPropertyKey = DependencyProperty.RegisterReadOnly("EndAddress", typeof(int), _myType,
            new FrameworkPropertyMetadata(null, new CoerceValueCallback(EndAddress_CoerceValueCallback)));
        public static readonly DependencyProperty EndAddressProperty = EndAddressPropertyKey.DependencyProperty;

        private static readonly DependencyPropertyKey ErrorStringPropertyKey = DependencyProperty.RegisterReadOnly("ErrorString", typeof(string), _myType,
            new PropertyMetadata((PropertyChangedCallback)null));
        public static readonly DependencyProperty ErrorStringProperty = ErrorStringPropertyKey.DependencyProperty;

        public bool IsAutoRange
        {
            get { return (bool)GetValue(IsAutoRangeProperty); }
            set { SetValue(IsAutoRangeProperty, value); }
        }

        public int StartAddress
        {
            get { return (int)GetValue(StartAddressProperty); }
            set { SetValue(StartAddressProperty, value); }
        }

        public int RangeSize
        {
            get { return (int)GetValue(RangeSizeProperty); }
            set { SetValue(RangeSizeProperty, value); }
        }

        public int TableSize
        {
            get { return (int)GetValue(TableSizeProperty); }
            set { SetValue(TableSizeProperty, value); }
        }

        public int AutoStartAddress
        {
            get { return (int)GetValue(AutoStartAddressProperty); }
        }
        /// <summary>
        /// Each static coerce callback forwards to the instance method of the same name; objects
        /// that are not this control get baseValue unchanged.
        /// </summary>
        static object AutoStartAddress_CoerceValueCallback(DependencyObject d, object baseValue)
        {
            SelectTableRangeControl this_ = d as SelectTableRangeControl;
            return (this_ != null) ? this_.AutoStartAddress_CoerceValueCallback(baseValue) : baseValue;
        }
        /// <summary>
        /// Runs the heap check first and returns the start index it stored, which stays -1 until a
        /// check has run.
        /// </summary>
        object AutoStartAddress_CoerceValueCallback(object baseValue)
        {
            CheckRangeIsAvailable();
            return _lastAllocatedRangeStartAddress;
        }

        public int MaxStartAddress
        {
            get { return (int)GetValue(MaxStartAddressProperty); }
        }
        static object MaxStartAddress_CoerceValueCallback(DependencyObject d, object baseValue)
        {
            SelectTableRangeControl this_ = d as SelectTableRangeControl;
            return (this_ != null) ? this_.MaxStartAddress_CoerceValueCallback(baseValue) : baseValue;
        }
        object MaxStartAddress_CoerceValueCallback(object baseValue)
        {
            // Gives the last start at which the range still fits: a table of 256 with a range of
            // 16 gives 240. The result is negative when RangeSize exceeds TableSize.
            return TableSize - RangeSize;
        }

        public int EndAddress
        {
            get { return (int)GetValue(EndAddressProperty); }
        }
        static object EndAddress_CoerceValueCallback(DependencyObject d, object baseValue)
        {
            SelectTableRangeControl this_ = d as SelectTableRangeControl;
            return (this_ != null) ? this_.EndAddress_CoerceValueCallback(baseValue) : baseValue;
        }
        object EndAddress_CoerceValueCallback(object baseValue)
        {
            // The end address is inclusive: a start of 240 with size 16 gives 255. It reads
            // AutoStartAddress's current value, so callers coerce AutoStartAddress before this.
            return (IsAutoRange ? AutoStartAddress : StartAddress) + RangeSize - 1;
        }

        public int LastAllocatedStartAddress => _lastAllocatedRangeStartAddress;
        public int LastAllocatedRangeSize => _lastAllocatedRangeSize;

        #endregion

        #region Dependency property handling

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            // In auto mode StartAddress is ignored, so a change to it triggers nothing there.
            if (e.Property == StartAddressProperty)
            {
                if (!IsAutoRange)
                {
                    this.CoerceValue(EndAddressProperty);
                    CheckManualRange();
                }
            }

            else if (e.Property == IsAutoRangeProperty)
            {
                if (IsAutoRange)
                {
                    // AutoStartAddress must be coerced before EndAddress, because EndAddress reads
                    // it.
                    this.CoerceValue(AutoStartAddressProperty);
                    this.CoerceValue(EndAddressProperty);
                }
                else
                {
                    this.CoerceValue(EndAddressProperty);
                    CheckManualRange();
                }
            }

            else if (e.Property == TableSizeProperty || e.Property == RangeSizeProperty)
            {
                if (IsAutoRange)
                {
                    this.CoerceValue(AutoStartAddressProperty);
                    this.CoerceValue(EndAddressProperty);
                }
                else
                {
                    this.CoerceValue(EndAddressProperty);
                    CheckManualRange();
                }
                // The maximum start depends only on the two sizes, so it is recomputed in both
                // modes.
                this.CoerceValue(MaxStartAddressProperty);
            }
        }

        #endregion

        #region Error reporting

        public string ErrorString
        {
            get { return (string)GetValue(ErrorStringProperty); }
            private set { SetValue(ErrorStringPropertyKey, value); }
        }

        /// <summary>
        /// A value of -1 means no range has passed validation.
        /// </summary>
        int _lastAllocatedRangeStartAddress = -1;
        int _lastAllocatedRangeSize = -1;

        #endregion

        public SelectTableRangeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Acts only in auto mode. It takes the start index from the heap for RangeSize, then
        /// checks availability. On failure, the size is reset to -1 while the start index the heap
        /// returned is kept.
        /// </summary>
        void CheckRangeIsAvailable()
        {
            int rangeSize = RangeSize;

            if (IsAutoRange)
            {
                _lastAllocatedRangeStartAddress = Singleton<TableRangeHeap>.Instance.ProtectOrGetStartIndexOfRange(rangeSize, false);
                if (Singleton<TableRangeHeap>.Instance.CheckIfAvailable(rangeSize))
                {
                    ErrorString = null;
                    _lastAllocatedRangeSize = rangeSize;
                }
                else
                {
                    ErrorString = String.Format(Properties.Localizable.StrUnableToAutomaticallyAllocateNewRangeWithSize_0_, rangeSize);
                    _lastAllocatedRangeSize = -1;
                }
            }
        }

        /// <summary>
        /// Acts only in manual mode. With TableSize 256 and RangeSize 16, a start of 241 is
        /// rejected as invalid and leaves the last-allocated fields unchanged, while 240 goes on to
        /// the overlap check.
        /// </summary>
        void CheckManualRange()
        {
            int rangeSize = RangeSize;

            if (!IsAutoRange)
            {
                int startIndex = StartAddress;
                if (startIndex < 0 || startIndex > TableSize - RangeSize)
                {
                    ErrorString = Properties.Localizable.StrInvalidRangeSelected_;
                }
                else if (Singleton<TableRangeHeap>.Instance.CheckIfAvailable(startIndex, rangeSize, false))
                {
                    _lastAllocatedRangeStartAddress = startIndex;
                    _lastAllocatedRangeSize = rangeSize;
                    ErrorString = null;
                }
                else
                {
                    ErrorString = Properties.Localizable.StrSelectedRangeOverlapsWithOtherRangeDefinedElsewhere_;
                    // An overlapping range resets both last-allocated fields to -1.
                    _lastAllocatedRangeStartAddress = _lastAllocatedRangeSize = -1;
                }
            }
        }

        /// <summary>
        /// Re-runs validation on request, for example after other ranges in the heap have changed;
        /// in manual mode EndAddress is not re-coerced.
        /// </summary>
        public void CheckRange()
        {
            if (IsAutoRange)
            {
               this.CoerceValue(AutoStartAddressProperty);
               this.CoerceValue(EndAddressProperty);
            }
            else
            {
                CheckManualRange();
            }
        }
    }
}
