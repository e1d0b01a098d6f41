/*
 * Splits a 32-bit Selection into a row of byte editors, one BitOctetControl per byte, each with a
 * button beneath it that shows or hides that byte's bits. ByteCount, clamped to 0–8, adds or
 * removes editors; higher bytes sit in lower grid columns, so the lowest byte is rightmost. A new
 * Selection is pushed to every editor, and each editor keeps only its own byte. Any editor change
 * is gathered back by OR-ing all editors into Selection. ByteUI owns one editor and its button,
 * their grid column, and their removal from the grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Jalvador.BaseLib;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for ByteSwitchControl.xaml
    /// </summary>
    public partial class ByteSwitchControl : UserControl
    {
        private static readonly Type Mytype = typeof(ByteSwitchControl);

        static ByteSwitchControl()
        {
            Border.BorderBrushProperty.AddOwner(Mytype, new FrameworkPropertyMetadata(SystemColors.InactiveCaptionBrush));
        }

        #region DependencyProperty Selection
        /// <summary>
        /// Two-way by default, so bits edited in the byte editors and gathered by ReadSelection
        /// flow back to a bound source.
        /// </summary>
        public static readonly DependencyProperty SelectionProperty =
            DependencyProperty.Register("Selection",
            typeof(uint),
            typeof(ByteSwitchControl),
            new FrameworkPropertyMetadata(0U, OnSelectedValue_Changed)
            { BindsTwoWayByDefault = true }
            );

        public uint Selection
        {
            get => (uint)GetValue(SelectionProperty);
            set => SetValue(SelectionProperty, value);
        }

        /// <summary>
        /// Each editor whose byte changes raises SelectionChanged, which rebuilds Selection from
        /// all editors mid-loop. Selection can therefore pass through partial values before
        /// settling on the bits the editors cover.
        /// </summary>
        private static void OnSelectedValue_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ByteSwitchControl b8sc = (ByteSwitchControl)d;
            uint newVal = (uint)e.NewValue;

            foreach (var b in b8sc._bytes)
            {
                b.BitOctetCtrl.Selection = newVal;
            }
        }
        #endregion

        #region DependencyProperty ByteCount
        public static readonly DependencyProperty ByteCountProperty =
            DependencyProperty.Register("ByteCount",
            typeof(int),
            Mytype,
            new PropertyMetadata(4, OnByteCountChanged, OnByteCountCoerseValue)
            );

        public int ByteCount
        {
            get => (int)GetValue(ByteCountProperty);
            set => SetValue(ByteCountProperty, value);
        }

        /// <summary>
        /// Clamps the count to 0 through 8; for example, 10 becomes 8 and -1 becomes 0.
        /// </summary>
        private static object OnByteCountCoerseValue(DependencyObject d, object baseValue)
        {
            int newCount = (int)baseValue;

            if (newCount < 0)
                return 0;
            if (newCount > 8)
                return 8;
            return baseValue;
        }

        /// <summary>
        /// Ordered from the highest byte to the lowest, so _bytes[k] sits in grid column k.
        /// </summary>
        private List<ByteUI> _bytes = new List<ByteUI>(8);

        /// <summary>
        /// Grows or shrinks the editor list to byteCount while keeping _bytes[k] in column k, then
        /// rebuilds Selection from the editors that remain.
        /// </summary>
        private void SetByteCount(int byteCount, bool autoExpand)
        {
            int currentCount = _bytes.Count;
            int deltaCount = byteCount - currentCount;

            if (deltaCount > 0)//add columns
            {
                for (int i = 0; i < deltaCount; i++)
                {
                    this.__gridHost.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
                }
                // Existing editors move right by the number of new columns, freeing the leftmost
                // columns for the new, higher bytes.
                foreach (var b in _bytes)//shift columns
                {
                    b.ShiftColumn(deltaCount);
                }
                var populated = false;
                // Creates the new bytes from highest to lowest at the front of the list. Growing
                // from 4 to 6 makes byte 5 in column 0 and byte 4 in column 1, while bytes 3 to 0
                // move to columns 2 to 5.
                for (int i = deltaCount - 1; i >= 0; i--)//create
                {
                    uint byteNum = (uint)(i + currentCount);
                    // populated is OR-accumulated, so once one new byte is expanded every lower
                    // new byte is too. The lowest new byte always is, and with autoExpand a byte
                    // also is when Selection has a bit in it. With Selection 0 and four bytes,
                    // only byte 0 starts expanded.
                    populated |= (i == 0) || (autoExpand && (Selection & (0xFF<<(int)(byteNum*8)) ) != 0);
                    var byte4 = new ByteUI(byteNum, Selection, this, deltaCount - i - 1, populated);
                    // Subscribed after the editor received its initial Selection, so that first
                    // assignment does not call ReadSelection.
                    byte4.BitOctetCtrl.SelectionChanged += OnByteSelectionChanged;
                    _bytes.Insert(deltaCount - i - 1, byte4);
                }
            }
            else if (deltaCount < 0)
            {
                // Removes the highest bytes, which sit at the front of the list, unhooking each
                // one before Dispose clears its editor reference.
                for (int i = 0; i < -deltaCount; i++)
                {
                    var b = _bytes[0];

                    _bytes.RemoveAt(0);
                    b.BitOctetCtrl.SelectionChanged -= OnByteSelectionChanged;
                    b.Dispose();
                }
                foreach (var b in _bytes)//shift columns
                {
                    b.ShiftColumn(deltaCount);
                }
                // The survivors have already shifted left, so the trailing column definitions are
                // the unused ones.
                __gridHost.ColumnDefinitions.RemoveRange(_bytes.Count, -deltaCount);
            }
            //collect values
            ReadSelection();
        }

        /// <summary>
        /// Runs with autoExpand off, so only the lowest newly added byte starts expanded.
        /// </summary>
        private static void OnByteCountChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ByteSwitchControl).SetByteCount((int)(e.NewValue), false);
        }

        #endregion

        private void OnByteSelectionChanged(object sender, EventArgs e)
        {
            ReadSelection();
        }
        /// <summary>
        /// Each editor's Selection is already masked to its byte, so OR-ing them gives the combined
        /// value. Bits in bytes without an editor drop out; for example, 0x00AB0012 becomes 0x12
        /// after shrinking to two bytes.
        /// </summary>
        private void ReadSelection()
        {
            uint val = 0;

            foreach (var b in _bytes)
            {
                val |= (b.BitOctetCtrl.Selection);
            }
            //write!
            Selection = val;
        }

        public ByteSwitchControl()
        {
            InitializeComponent();

            // The default count of 4 never fires the change callback, so the editors are built
            // here, with autoExpand on so that bytes holding set bits start expanded.
            SetByteCount(ByteCount, true);
        }

        /// <summary>
        /// Owns one editor and its show/hide button, both placed in the same column of the host
        /// grid, with the button in row 1.
        /// </summary>
        private class ByteUI : NotifyPropertyChangedBase, IDisposable
        {
            Grid _gridHost;
            public BitOctetControl BitOctetCtrl;
            Button ShowBtn;
            public readonly uint ByteNumber;
            private bool _isExpanded;


            /// <summary>
            /// StartRange puts the editor on bits byteNumber*8 through byteNumber*8+7, and the
            /// editor coerces the full selection down to that byte.
            /// </summary>
            public ByteUI(uint byteNumber, uint selection, ByteSwitchControl host, int hostColumn, bool expanded)
            {

                BitOctetCtrl = new BitOctetControl
                {
                    StartRange = byteNumber * 8,
                    Selection = selection,
                };
                BitOctetCtrl.SetBinding(BitOctetControl.IsExpandedProperty,
                        new Binding() { Path = new PropertyPath(nameof(IsExpanded)), Mode = BindingMode.OneWay, Source = this });

                // The editor's border follows the host's BorderBrush.
                BitOctetCtrl.SetBinding(Control.BorderBrushProperty,
                    new Binding() { Path = new PropertyPath(nameof(Border.BorderBrush)), Mode = BindingMode.OneWay, Source = host });
                ShowBtn = new Button();
                ShowBtn.Click += OnExpandCollapse_Click;

                // ByteNumber must be set before IsExpanded below, whose setter formats the button
                // text from it.
                ByteNumber = byteNumber;
                SetTableColumn(hostColumn);
                Grid.SetRow(ShowBtn, 1);

                // Starting _isExpanded at the opposite value makes the setter see a change, so the
                // button text, the tooltip and the editor's IsExpanded binding are all set on
                // creation.
                _isExpanded = !expanded;
                IsExpanded = expanded;

                host.__gridHost.Children.Add(BitOctetCtrl);
                host.__gridHost.Children.Add(ShowBtn);
                _gridHost = host.__gridHost;
            }

            /// <summary>
            /// The null checks let a disposed ByteUI ignore column changes.
            /// </summary>
            public void SetTableColumn(int column)
            {
                if (BitOctetCtrl != null)
                {
                    Grid.SetColumn(BitOctetCtrl, column);
                }
                if (ShowBtn != null)
                {
                    Grid.SetColumn(ShowBtn, column);
                }
            }
            /// <summary>
            /// returns -1 if the control was disposed
            /// </summary>
            /// <returns></returns>
            public int GetTableColumn()
            {
                if( BitOctetCtrl ==null)
                {
                    return -1;
                }

                return Grid.GetColumn(BitOctetCtrl);
            }

            /// <summary>
            /// On a disposed ByteUI the column is -1, and SetTableColumn then does nothing.
            /// </summary>
            public void ShiftColumn(int delta)
            {
                var col = GetTableColumn();

                SetTableColumn(col + delta);
            }

            public bool IsExpanded
            {
                get => _isExpanded;
                set
                {
                    if(_isExpanded != value)
                    { 
                        _isExpanded = value;
                    // Formats the localized text with ByteNumber, using one text while expanded
                    // and another while collapsed.
                    ShowBtn.Content = string.Format( _isExpanded?Properties.Localizable.StrHideX: Properties.Localizable.StrByteX,ByteNumber);
                        ShowBtn.ToolTip = _isExpanded ? Properties.Localizable.StrHideBits : Properties.Localizable.StrShowBits;
                        // Raises the change that the editor's one-way IsExpanded binding listens
                        // to.
                        NotifyPropertyChanged(nameof(IsExpanded));
                    }
                }
            }

            /// <summary>
            /// Skips removal when no host grid was stored. Otherwise it removes both elements from
            /// the grid and drops the references, so later column calls become no-ops.
            /// </summary>
            public void Dispose()
            {
                if (_gridHost == null)
                    return;
                this._gridHost.Children.Remove(BitOctetCtrl);
                this._gridHost.Children.Remove(ShowBtn);

                BitOctetCtrl = null;

                ShowBtn.Click -= OnExpandCollapse_Click;
                ShowBtn = null;
            }


            private void OnExpandCollapse_Click(object sender, RoutedEventArgs e)
            {
                IsExpanded = !IsExpanded;
            }
        }
    }


}
