/*
 * A control for entering a numeric lock code, with an optional second password box to confirm it.
 * CanStoreCode reports whether the needed boxes hold text, and bindings are told to re-read it on
 * each password change. StoreCode parses and checks the entries, shows an error tooltip under the
 * first box that fails, and publishes the code through LockCode only when all checks pass. A
 * single reusable ToolTip is replaced after each close and reopened when the window moves, so it
 * stays under its target.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Jalvador.MotionPerfect
    {
    /// <summary>
    /// Interaction logic for ControllerLock.xaml
    /// </summary>
    public partial class ControllerLock : UserControl, INotifyPropertyChanged
        {
        #region Constructor

        public ControllerLock()
            {
            // Setup data context        
            DataContext = this;

            // Initialize dialog
            InitializeComponent();
            }

        #endregion Constructor

        #region Dependency Properties

        /// <summary>
        /// Defaults to true until it is set.
        /// </summary>
        public static readonly DependencyProperty LockModeProperty = DependencyProperty.Register(
            nameof(LockMode), typeof(bool), typeof(ControllerLock), new PropertyMetadata(true));
        public bool LockMode
            {
            get { return (bool)GetValue(LockModeProperty); }
            set { SetValue(LockModeProperty, value); }
            }
        #endregion Dependency Properties

        #region Public Properties

        /// <summary>
        /// Only a successful StoreCode changes this, so it stays 0 until then.
        /// </summary>
        public int LockCode
            {
            get
                {
                return _lockCode;

                }
            private set
                {
                if (_lockCode != value)
                    {
                    _lockCode = value;
                    NotifyPropertyChanged();
                    }
                }
            }
        int _lockCode = 0;

        public string LockHint
            {
            get
                {
                return _lockHint;
                }
            set
                {
                if (_lockHint != value)
                    {
                    _lockHint = value;
                    NotifyPropertyChanged();
                    }
                }
            }
        string _lockHint = string.Empty;
        #endregion Public Properties

        #region Public Methods

        /// <summary>
        /// Determines if the codes have valid values
        /// </summary>
        public bool CanStoreCode
            {
            // This value is computed on each read and has no backing field, so bindings learn of
            // changes only through OnCodePasswordChanged.
            get
                {
                // If password boxes haven't been initialized
                if (__Code == null || __Code1 == null)
                    {
                    return false;
                    }

                // Validate
                bool result = true;
                if (string.IsNullOrEmpty(__Code.Password))
                    {
                    result = false;
                    }
                else if (__Code1.IsVisible)
                    {
                    if (string.IsNullOrEmpty(__Code1.Password))
                        {
                        result = false;
                        }
                    }

                return result;
                }
            }

        /// <summary>
        /// Clears the code from password boxes
        /// </summary>
        public void ClearCode()
            {
            __Code.Password = string.Empty;
            __Code1.Password = string.Empty;
            }

        /// <summary>
        /// Stores code into the control
        /// </summary>
        /// <returns></returns>
        public bool StoreCode()
            {
            // Check codes
            int lockCode;
            // The digit limit is checked on the parsed value's text, which drops leading zeros and
            // keeps the sign. For example, "0012345678" parses to 12345678, which has 8 digits and
            // is rejected. "-123456" has 7 characters and passes. Input too large for Int32 fails
            // TryParse.
            if (!Int32.TryParse(__Code.Password, out lockCode) || lockCode.ToString().Length > 7)
                {
                ShowErrorTooltip(LocalResources.StringTable.StrTheCodeShouldBeADecimalNumberOfMaximum7Digits, __Code);
                return false;
                }

            if (__Code1.IsVisible)
                {
                int lockCode1;
                // The parsed numbers are compared, not the raw text, so "007" and "7" count as
                // matching.
                if (!Int32.TryParse(__Code1.Password, out lockCode1) || lockCode1 != lockCode)
                    {
                    ShowErrorTooltip(LocalResources.StringTable.StrCodesDoNotMatch, __Code1);
                    return false;
                    }
                }

            // Assigned only after every check passes, and the setter raises a change event only
            // when the value differs.
            LockCode = lockCode;
            return true;
            }
        #endregion Public Methods

        #region Tooltips

        ToolTip _messageError = new ToolTip();

        /// <summary>
        /// Shows tooltip message with error
        /// </summary>
        /// <param name="target"> Object that will be related with the tooltip </param>
        /// <param name="text"> Text of the tooltip </param>
        private void ShowErrorTooltip(string text, UIElement target)
            {
            _messageError.Content = text;
            // If the tooltip is already open, only its text changes, and it stays on its first
            // target.
            if (!_messageError.IsOpen)
                {
                _messageError.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _messageError.PlacementTarget = target;
                // StaysOpen false lets the tooltip close on an outside click. The Closed handler
                // then swaps in a fresh ToolTip, which the next call configures and subscribes
                // again.
                _messageError.StaysOpen = false;
                _messageError.IsOpen = true;
                _messageError.Closed += ShowErrorTooltip_Closed;
                }
            }

        /// <summary>
        /// Recreate the tooltip object when it's closed
        /// </summary>
        void ShowErrorTooltip_Closed(Object sender, RoutedEventArgs e)
            {
            _messageError = new ToolTip();
            }

        /// <summary>
        /// Closing and reopening the tooltip makes it recompute its position after the window
        /// moves. Closed is detached during the toggle so that the brief close does not replace the
        /// tooltip being reopened.
        /// </summary>
        private void WindowLocationChanged(object sender, EventArgs e)
            {
            if (_messageError.IsOpen)
                {
                _messageError.Closed -= ShowErrorTooltip_Closed;
                _messageError.IsOpen = false;
                _messageError.IsOpen = true;
                _messageError.Closed += ShowErrorTooltip_Closed;
                }
            }
        #endregion Tooltips

        #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = null)
            {
            if (PropertyChanged != null)
                {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
                }
            }

        #endregion

        #region Events

        private void OnCodePasswordChanged(object sender, RoutedEventArgs e)
            {
            // Raises a change for the computed CanStoreCode, so bound controls re-check it after
            // each keystroke in either box.
            NotifyPropertyChanged("CanStoreCode");
            }

        #endregion Events
        } // class ControllerLock
    } // namespace Jalvador.MotionPerfect
