/*
 * Dialog that asks for a name and lets the caller's checker delegate decide whether the name is
 * acceptable. The window is its own DataContext, so bindings read ItemName and get errors through
 * IDataErrorInfo, which asks NameError. NameError calls the checker only when the name differs
 * from the last one checked; otherwise it returns the cached result. Enter in the name box or the
 * OK button closes the dialog with a true result only when the checker returns null. Once loaded,
 * the window fixes its current size as the minimum, runs a first validation and focuses the name
 * box.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using ComponentModel = System.ComponentModel;

using Jalvador.Themes;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for NameDialog.xaml
    /// </summary>
    public partial class NameDialog : TWindow, ComponentModel.INotifyPropertyChanged, ComponentModel.IDataErrorInfo, IHelp
    {
        /// <summary>
        /// Returns an error message for the name, or null when the name is acceptable. Any non-null
        /// result, even an empty string, blocks OK.
        /// </summary>
        public delegate string NameCheckerDelegate(object sender, string name);
        private NameCheckerDelegate NameChecker;

        /// <summary>
        /// A fresh GUID string used as the "nothing checked yet" marker for _lastCheckedName, so
        /// the first NameError read calls the checker.
        /// </summary>
        private static string s_uniqueString = Guid.NewGuid().ToString();

        public static readonly DependencyProperty GrowOnlyProperty = DependencyProperty.Register("GrowOnly", typeof(bool), typeof(NameDialog));

        public NameDialog(NameCheckerDelegate nameChecker)
            : this(null, null, nameChecker)
        {
        }

        public NameDialog(object header, NameCheckerDelegate nameChecker)
            : this(header, null, nameChecker)
        {
        }

        private string _itemName = string.Empty;
        private object _itemTitle = Properties.Localizable.StrName;
        private object _header = null;
        private object _footer = null;
        private CharacterCasing _characterCasing = CharacterCasing.Upper;
        private bool _errorAsToolTip = false;

        /// <summary>
        /// Cache key and cached value for NameError.
        /// </summary>
        private string _lastCheckedName = s_uniqueString;
        private string _lastError;

        public NameDialog(object header, object footer, NameCheckerDelegate nameChecker)
        {
            DataContext = this;
            NameChecker = nameChecker;

            // With GrowOnly on, every resize raises the minimum to the new size, so the window can
            // grow but never shrink back; for example, resizing from 300 to 400 wide makes
            // MinWidth 400.
            SizeChanged += 
                (object s, SizeChangedEventArgs a) => {
                    if (GrowOnly)
                    {
                        if(a.NewSize.Height > MinHeight)
                            MinHeight = a.NewSize.Height;
                        if(a.NewSize.Width > MinWidth)
                            MinWidth = a.NewSize.Width;
                    }
                };
            Loaded +=  
                (object o, RoutedEventArgs e) => {
                    // Deferred through the dispatcher so it runs after the first layout, when
                    // ActualWidth and ActualHeight hold the real size that becomes the minimum.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        HideMinimizeButton();
                        MinWidth = ActualWidth;
                        MinHeight = ActualHeight;
                        ValidateName();
                        __nameTextBox.SelectAll();
                        __nameTextBox.Focus();
                    }));
                };

            // Must come before the Header and Footer assignments, because their setters use the
            // named containers created here.
            InitializeComponent();

            Header = header;
            Footer = footer;
        }

        /// <summary>
        /// Only re-raises PropertyChanged so that bindings query IDataErrorInfo again. For an
        /// unchanged name, the cached error comes back unless InvalidateErrorCheck was called
        /// first.
        /// </summary>
        public void ValidateName()
        {
            NotifyPropertyChanged("ItemName");
        }

        public string HelpKeyword{ get; set; }

        #region Public Properties

        public string ItemName
        {
            get
            {
                return _itemName;
            }
            set
            {
                if (_itemName != value)
                {
                    _itemName = value;
                    // Notify to update UI.
                    NotifyPropertyChanged("ItemName");
                }
            }
        }

        public object ItemTitle
        {
            get
            {
                return _itemTitle;
            }
            set
            {
                // Reference comparison on object, so an equal but different instance still counts
                // as a change.
                if (_itemTitle != value)
                {
                    _itemTitle = value;
                    // Notify to update UI.
                    NotifyPropertyChanged("ItemTitle");
                }
            }
        }

        public object Header
        {
            get
            {
                return _header;
            }
            set
            {
                if (_header != value)
                {
                    _header = value;
                    NotifyPropertyChanged("Header");

                    // A string header gets a margin of 6; any other content clears the local
                    // margin so the style's value applies. Setting null when the header is already
                    // null changes nothing.
                    if (value is string)
                        __headerContainer.Margin = new Thickness(6);
                    else
                        __headerContainer.ClearValue(FrameworkElement.MarginProperty);
                }
            }
        }

        public object Footer
        {
            get
            {
                return _footer;
            }
            set
            {
                if (_footer != value)
                {
                    _footer = value;
                    NotifyPropertyChanged("Footer");

                    if (value is string)
                        __footerContainer.Margin = new Thickness(6);
                    else
                        __footerContainer.ClearValue(FrameworkElement.MarginProperty);
                }
            }
        }

        public CharacterCasing CharacterCasing
        {
            get
            {
                return _characterCasing;
            }
            set
            {
                if (_characterCasing != value)
                {
                    _characterCasing = value;
                    NotifyPropertyChanged("CharacterCasing");
                }
            }
        }

        public bool ErrorAsToolTip
        {
            get
            {
                return _errorAsToolTip;
            }
            set
            {
                if (_errorAsToolTip != value)
                {
                    _errorAsToolTip = value;
                    NotifyPropertyChanged("ErrorAsToolTip");
                }
            }
        }

        /// <summary>
        /// Resets the cache to the marker, so the next NameError read runs the checker again even
        /// if the name is the same.
        /// </summary>
        public void InvalidateErrorCheck()
        {
            _lastCheckedName = s_uniqueString;
        }

        #endregion

        #region Name Check

        /// <summary>
        /// Without a checker, every name is accepted. Names are compared ordinally: checking "Abc"
        /// and then "abc" calls the checker twice, while "Abc" twice calls it once.
        /// </summary>
        private string NameError
        {
            get
            {
                var checker = NameChecker;
                if (checker != null)
                {
                    var name = ItemName;
                    if (string.CompareOrdinal(_lastCheckedName, name) != 0)
                    {
                        _lastError = checker(this, name);
                        _lastCheckedName = name;
                    }

                    return _lastError;
                }

                return null;
            }
        }

        private bool IsNameOK { get { return NameError == null; } }

        #endregion

        #region UI Events

        /// <summary>
        /// Enter in the name box closes the dialog with a true result only for an accepted name;
        /// otherwise the dialog stays open.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (sender == __nameTextBox && e.Key == Key.Enter)
            {
                if (IsNameOK)
                    DialogResult = true;
            }
        }

        private void OnClickOk(object sender, RoutedEventArgs e)
        {
            if (IsNameOK)
                DialogResult = true;
        }
        #endregion

        public void EnableNameEdit(bool enabled)
        {
            __nameTextBox.IsEnabled = enabled;
        }

        #region IDataErrorInfo Members

        string ComponentModel.IDataErrorInfo.Error
        {
            get { return NameError ?? string.Empty; }
        }

        /// <summary>
        /// Only ItemName carries errors; a null error maps to an empty string, which WPF treats as
        /// valid.
        /// </summary>
        string ComponentModel.IDataErrorInfo.this[string columnName]
        {
            get
            {
                return columnName == "ItemName" ? (NameError ?? string.Empty) : string.Empty;
            }
        }
        #endregion // IDataErrorInfo Members

        #region PropertyChanged
        public event ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local before the null check, so an unsubscribe cannot null it
        /// between the check and the call.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName]string propertyName = null)
        {
            var h = PropertyChanged;
            if (h != null)
                h(this, new ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion

        public bool GrowOnly
        {
            get { return (bool)GetValue(GrowOnlyProperty); }
            set { SetValue(GrowOnlyProperty, value); }
        }

        public void FocusNameEdit()
        {
            if (__nameTextBox != null)
            {
                __nameTextBox.Focus();
            }
        }

        public class NameTextKeyEventArgs : EventArgs
        {
            internal NameTextKeyEventArgs(Key key)
            {
                this.Key = key;
            }

            public Key Key { get; }
        }

        public delegate void NameTextKeyDownEventHandler(object sender, NameTextKeyEventArgs e);
        public event NameTextKeyDownEventHandler NameTextKeyDown;

        /// <summary>
        /// Forwards only the pressed key, with the dialog rather than the text box as sender.
        /// </summary>
        internal void OnNameTextKeyDown(object sender, KeyEventArgs e)
        {
            NameTextKeyDown?.Invoke(this, new NameTextKeyEventArgs(e.Key));
        }
    }
}
